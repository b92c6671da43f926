using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem;
using VirtualController;

namespace Robotics.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, and they change shared controller
    /// state such as operating mode and language, so each test puts that state back.
    /// </summary>
    [Collection("VirtualController")]
    public class EventLogTests
    {
        private readonly VirtualControllerFixture _vc;

        public EventLogTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        /// <summary>
        /// The domain name is translated with the controller language, so this lookup matches the
        /// English or the German name.
        /// </summary>
        private static Domain Operational(Controller controller)
        {
            return controller.EventLog.Domains.Single(d => d.Name == "Operational" || d.Name == "Betrieb");
        }

        [Fact]
        public void MessagesAreReadWithTitlesTextsAndParameters()
        {
            Controller controller = _vc.Connect();
            for (int i = 0; i < 6; i++)
            {
                controller.Safety.SetOPMode("Automatic");
                controller.Safety.SetOPMode("Manual");
            }
            List<ElogEntry> written = _vc.Device.Part<ElogPart>().Entries.FindAll(e => e.Domain == ElogPart.Operational);
            // Each loop pass ends with the change to Manual, so the second-to-last operational
            // entry is the final change to AUTO.
            ElogEntry auto = written[written.Count - 2];

            Assert.Contains(controller.EventLog.Domains, d => d.Name == "IO & Communication");
            Domain common = controller.EventLog.Domains.Single(d => d.Name == "Common");
            // Common holds the entries of every domain, newest first, which is why the device
            // order is reversed.
            Assert.Equal(_vc.Device.Part<ElogPart>().Entries.Select(e => e.Sequence).Reverse(), common.Messages.Select(m => m.SequenceNumber));
            Domain domain = Operational(controller);
            Assert.Equal(written.Count, domain.MessageCount);
            Assert.Equal(written.Select(e => e.Sequence).Reverse(), domain.Messages.Select(m => m.SequenceNumber));

            Message last = domain.LastMessage;
            Assert.Equal(written[written.Count - 1].Sequence, last.SequenceNumber);
            Assert.Equal(10017, last.ID);
            Assert.Equal(EventType.Information, last.Type);
            Assert.Equal("Operating mode changed to MANR", last.Title);
            Assert.Equal("The operating mode of the controller was changed to MANR.", last.Description);
            Assert.Equal("None, informational only.", last.Actions);
            Assert.InRange(last.Time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

            // Reading forward from the AUTO entry with a count of 2 gives AUTO and then MANR,
            // oldest first, unlike Messages.
            Message[] fromAuto = domain.GetMessages(auto.Sequence, 2, false);
            Assert.Equal(new[] { "Operating mode changed to AUTO", "Operating mode changed to MANR" }, fromAuto.Select(m => m.Title));
            // a count below 1 gets all, oldest first, over as many answers as the log needs
            Assert.Equal(written.Select(e => e.Sequence), domain.GetMessages(written[0].Sequence, -1, false).Select(m => m.SequenceNumber));
            // For this domain and number the registry gives an empty string rather than throwing.
            Assert.Equal("", controller.EventLog.Registry.GetDescription(new MessageData { Domain = 1, Number = 18 }));
        }

        [Fact]
        public void NewMessageDeliversEachNewMessageOnce()
        {
            Controller controller = _vc.Connect();
            Unit unit = controller.IOSystem.GetBus("DeviceNet1").GetUnit("d652");
            List<Message> received = new List<Message>();
            Handler<EventLog, Message> handler = (log, message) => { lock (received) received.Add(message); };
            controller.EventLog.NewMessage += handler;
            // The controller's events are handled one after another: a state handler that waits holds the log's
            // events back until both causes are logged; the first state of a new subscription comes after them.
            ManualResetEventSlim logged = new ManualResetEventSlim(), handled = new ManualResetEventSlim();
            // This blocks the controller's event handling until both actions below are logged.
            Handler<Controller, ControllerState> hold = (c, s) => logged.Wait();
            controller.StateChanged += hold;
            try
            {
                controller.Safety.SetOPMode("ManualFullSpeed");
                Assert.True(unit.SetLogicalState(RobIOUnitLogicalState.Disabled));
                logged.Set();
                controller.StateChanged -= hold;
                controller.StateChanged += (c, s) => handled.Set();
                Assert.True(handled.Wait(5000));
                Assert.Equal(new[] { "Operating mode changed to MANF", "I/O unit d652 disabled" }, received.Select(m => m.Title));
                // Exactly two messages arrive: each new entry is delivered once, and nothing
                // written before the subscription is replayed.
                Assert.Equal(_vc.Device.Part<ElogPart>().Entries.TakeLast(2).Select(e => e.Sequence), received.Select(m => m.SequenceNumber));
                Assert.Equal("The operating mode of the controller was changed to MANF.", received[0].Description);
            }
            finally
            {
                controller.EventLog.NewMessage -= handler;
                // Re-enabling d652 and returning to Manual keeps other tests in the collection
                // starting from the fixture's usual state.
                unit.SetLogicalState(RobIOUnitLogicalState.Enabled);
                controller.Safety.SetOPMode("Manual");
            }
        }

        [Fact]
        public void ClearEmptiesOneDomainThenAll()
        {
            Controller controller = _vc.Connect();
            ElogPart elog = _vc.Device.Part<ElogPart>();
            controller.Safety.SetOPMode("Automatic");
            controller.Safety.SetOPMode("Manual");
            // Entries outside Operational are counted before clearing, to show that clearing one
            // domain leaves them in place.
            int others = elog.Entries.Count(e => e.Domain != ElogPart.Operational);

            Domain domain = Operational(controller);
            domain.ClearMessages();
            Assert.Equal(0, domain.MessageCount);
            // An empty domain gives a null LastMessage, not an exception.
            Assert.Null(domain.LastMessage);
            Assert.Equal(others, elog.Entries.Count);

            controller.Safety.SetOPMode("Automatic");
            controller.Safety.SetOPMode("Manual");
            // Clearing on EventLog empties the device log, including entries in domains this test
            // never wrote to.
            controller.EventLog.ClearMessages();
            Assert.Empty(elog.Entries);
            Assert.All(controller.EventLog.Domains, d => Assert.Equal(0, d.MessageCount));
        }

        [Fact]
        public void TextsComeFromTheSetLanguage()
        {
            Controller controller = _vc.Connect();
            controller.Safety.SetOPMode("Automatic");
            Assert.Equal("Operating mode changed to AUTO", Operational(controller).LastMessage.Title);
            try
            {
                controller.SetLanguage(controller.Languages.Single(l => l.Name == "de"));
                // The domain is looked up again after the switch because the test expects its name
                // to be translated as well.
                Domain domain = Operational(controller);
                Assert.Equal("Betrieb", domain.Name);
                Message last = domain.LastMessage;
                Assert.Equal("Betriebsart auf AUTO geändert", last.Title);
                Assert.Equal("Die Betriebsart der Steuerung wurde auf AUTO geändert.", last.Description);
                Assert.Equal("Keine, nur zur Information.", last.Actions);
            }
            finally
            {
                // Other tests compare English texts, so English is set again even when an
                // assertion above fails.
                controller.SetLanguage(controller.Languages.Single(l => l.Name == "en"));
                controller.Safety.SetOPMode("Manual");
            }
        }
    }
}
