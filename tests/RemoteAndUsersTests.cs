using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Messaging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS;
using VirtualController;

namespace Robotics.Tests
{
    /// <summary>
    /// Every class in this collection shares one VirtualControllerFixture, and xUnit runs them one
    /// after another, so any controller state a test changes (language, mastership, privileges) is
    /// seen by later tests unless it is restored.
    /// </summary>
    [Collection("VirtualController")]
    public class RemoteAndUsersTests
    {
        /// <summary>
        /// Status code that every successful call is compared against; failures are checked only as
        /// "not this value".
        /// </summary>
        private const uint S_OK = 0x00048000;
        private readonly VirtualControllerFixture _vc;

        public RemoteAndUsersTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        /// <summary>A second client, logged on remotely as Operator.</summary>
        private Controller ConnectRemote()
        {
            // Each call opens a fresh client. Logging it on as Operator is what lets the privilege
            // and mastership tests tell it apart from a plain local client.
            Controller remote = _vc.Connect();
            Assert.Equal(S_OK, remote.UAS.LogonAsRemote("Operator", "paint42"));
            return remote;
        }

        /// <summary>
        /// The request travels across two clients: it reaches the local one through both
        /// OnRemoteRequest and the RMMPRequest subscription, and only the local one can grant it.
        /// </summary>
        [Fact]
        public void RemoteClientGetsManualModePrivilegesThatTheOtherGrants()
        {
            Controller local = _vc.Connect();
            Controller remote = ConnectRemote();
            RemoteRequest asked = null;
            Privileges changed = Privileges.None, state = Privileges.None;
            local.OnRemoteRequest += (c, r) => asked = r;
            local.OnRemoteState += (c, r) => state = r.Privileges;
            remote.ManualModePrivilegesChanged += (c, p) => changed = p;
            ConcurrentQueue<string> pushed = new ConcurrentQueue<string>();
            // Subscribed before the request is sent so the pushed event cannot be missed.
            local.RCP.Subscribe(new RobEventSubscription(local.Url, "RMMPRequest", "", d => pushed.Enqueue(d.Data)));

            Assert.Equal(S_OK, remote.RequestManualModePrivileges(Privileges.Execute));
            // Both notifications arrive on other threads, so the test polls instead of asserting
            // at once.
            Assert.True(VirtualControllerFixture.WaitFor(() => asked != null && !pushed.IsEmpty));
            Assert.Equal(Privileges.Execute, asked.Privileges);
            // The request carries the requesting client's CID as its user id, which is how the
            // granting side tells clients apart.
            Assert.Equal((int)remote.RCP.CID, asked.UserID);
            Assert.Equal("Operator", asked.User);
            Assert.StartsWith("-Uid", pushed.First());
            // A client cannot grant its own request, and the failed attempt leaves it with no
            // privileges.
            Assert.NotEqual(S_OK, remote.GrantRequest(asked));
            Assert.Equal(Privileges.None, remote.GetManualModePrivileges());

            Assert.Equal(S_OK, local.GrantRequest(asked));
            Assert.Equal(Privileges.Execute, remote.GetManualModePrivileges());
            // The grant is visible at once through GetManualModePrivileges, but the change events
            // on both sides arrive later.
            Assert.True(VirtualControllerFixture.WaitFor(() => changed == Privileges.Execute && state == Privileges.Execute));

            // Cancelling returns both sides to None, so later tests in the collection start
            // without privileges.
            Assert.Equal(S_OK, remote.CancelManualModePrivileges());
            Assert.Equal(Privileges.None, remote.GetManualModePrivileges());
            Assert.True(VirtualControllerFixture.WaitFor(() => changed == Privileges.None && state == Privileges.None));
        }

        [Fact]
        public void DeniedRequestLeavesNoPrivileges()
        {
            Controller local = _vc.Connect();
            Controller remote = ConnectRemote();
            RemoteRequest asked = null;
            local.OnRemoteRequest += (c, r) => asked = r;

            Assert.Equal(S_OK, remote.RequestManualModePrivileges(Privileges.Modify));
            Assert.True(VirtualControllerFixture.WaitFor(() => asked != null));
            Assert.Equal(Privileges.Modify, asked.Privileges);
            Assert.Equal(S_OK, local.DenyRequest(asked));
            Assert.Equal(Privileges.None, remote.GetManualModePrivileges());
            // After a denial the device's RemotePart is back to "none", so no request stays
            // pending.
            Assert.Equal("none", _vc.Device.Part<RemotePart>().State);
        }

        [Fact]
        public void ConfigurationMastershipIsHeldByOneClientAtATime()
        {
            Controller first = ConnectRemote();
            Controller second = _vc.Connect();
            Mastership seen = Mastership.Local;
            second.Configuration.MasterChanged += (c, m) => seen = m;
            // Local is only a starting value; waiting for None shows the subscription reports the
            // current mastership while nobody holds it.
            Assert.True(VirtualControllerFixture.WaitFor(() => seen == Mastership.None));

            Assert.True(first.Configuration.RequestMaster());
            Assert.True(first.Configuration.IsMaster);
            Assert.True(VirtualControllerFixture.WaitFor(() => seen == Mastership.Remote));
            // Mastership is exclusive: a second request fails while the first holder keeps it.
            Assert.False(second.Configuration.RequestMaster());
            Assert.False(second.Configuration.IsMaster);
            bool remote;
            int uid;
            string application, location, alias;
            // Static query; any client's RCP can ask who holds the CFG domain.
            Controller.GetCurrentMaster(second.RCP, "CFG", out remote, out uid, out application, out location, out alias);
            // The holder is identified by the remote client's location and its logon user as
            // alias.
            Assert.Equal(new[] { "FlexPaintPendant", "Operator" }, new[] { location, alias });

            Assert.Equal(S_OK, first.Configuration.ReleaseMaster());
            Assert.False(first.Configuration.IsMaster);
            Assert.True(VirtualControllerFixture.WaitFor(() => seen == Mastership.None));
        }

        [Fact]
        public void UsersAndGrantsAreTheControllers()
        {
            Controller controller = _vc.Connect();
            // Controller.Users omits Service, which UasUsers does list, as a disabled user.
            Assert.Equal(new[] { "Default User", "Operator" }, controller.Users);
            Assert.Equal(new[] { "Default User", "Operator", "Service" }, controller.UAS.UasUsers.Select(u => u.Name));
            Assert.False(controller.UAS.GetUser("Service").Enabled);
            Assert.Contains(controller.UAS.UasGrants, g => g.Name == "UAS_ADMINISTRATE");
            Assert.True(controller.UAS.CheckUserGrant("UAS_RAPID_EXECUTE"));
            Assert.False(controller.UAS.CheckUserGrant("UAS_CFG_WRITE"));
            Assert.Equal(S_OK, controller.UAS.LogoffUser());
            // After logoff there is no user to check grants against, so the check throws instead
            // of returning false.
            Assert.Throws<Exception>(() => controller.UAS.CheckUserGrant("UAS_RAPID_EXECUTE"));
        }

        [Fact]
        public void LogonAsAnotherUserChangesUserAndGrants()
        {
            Controller controller = _vc.Connect();
            User changed = null;
            controller.UAS.UserChanged += (c, u) => changed = u;

            // changed is read without waiting, so UserChanged must already have been raised when
            // LogonAsRemote returns.
            Assert.Equal(S_OK, controller.UAS.LogonAsRemote("Operator", "paint42"));
            Assert.Equal("Operator", changed.Name);
            Assert.True(controller.UAS.CheckUserGrant("UAS_CFG_WRITE"));
            Assert.True(controller.UAS.CheckUserApplicationGrant("PaintAdmin"));
            // The logon writes an event log entry in the user domain with number 1 and the user
            // name as its only parameter.
            ElogEntry entry = _vc.Device.Part<ElogPart>().Entries.Last(e => e.Domain == ElogPart.User);
            Assert.Equal(1, entry.Number);
            Assert.Equal(new[] { "Operator" }, entry.Params);
        }

        [Fact]
        public void LogonWithUnknownUserIsRefused()
        {
            Controller controller = _vc.Connect();
            uint cid = controller.RCP.CID;
            Assert.NotEqual(S_OK, controller.UAS.LogonAsRemote("Nobody", "nothing"));
            // A refused logon must not replace the client's CID.
            Assert.Equal(cid, controller.RCP.CID);
        }

        [Fact]
        public void ApplicationGrantTextsComeFromTheLanguageFiles()
        {
            Controller controller = _vc.Connect();
            Assert.Contains("key=\"PaintAdmin\"", controller.UAS.Configuration.ReadUASConfig(RobUASConfigPart.ApplicationGrants));

            SystemPart system = _vc.Device.Part<SystemPart>();
            XmlDocument texts = new XmlDocument();
            // The expected texts are read from the device disk under the current release and
            // language, so the test follows whatever language the system uses.
            texts.Load(_vc.Device.Disk(system.Release + "/language/" + system.Language + "/uas/uas_texts.xml"));
            Assert.Equal(texts.SelectSingleNode("//Text[@resourceID='UAS_PAINT_ADMIN']").InnerText,
                controller.UAS.GetApplicationGrantDescription("PaintAdmin"));
            Assert.Equal(texts.SelectSingleNode("//Text[@resourceID='UAS_PAINT_ADMIN_HELP']").InnerText,
                controller.UAS.GetApplicationGrantHelpText("PaintAdmin"));

            // Language is set per client and restored in finally because the fixture is shared.
            Language language = controller.GetLanguage();
            try
            {
                controller.SetLanguage(controller.Languages.Single(l => l.Name == "en"));
                Assert.Equal("Paint tables", controller.UAS.GetApplicationGrantDescription("PaintTables"));
                controller.SetLanguage(controller.Languages.Single(l => l.Name == "de"));
                Assert.Equal("Lacktabellen", controller.UAS.GetApplicationGrantDescription("PaintTables"));
                Controller other = _vc.Connect();
                other.SetLanguage(other.Languages.Single(l => l.Name == "en"));
                Assert.Equal("Paint tables", other.UAS.GetApplicationGrantDescription("PaintTables"));
                // Switching another client to English leaves this client's German texts unchanged.
                Assert.Equal("Lacktabellen", controller.UAS.GetApplicationGrantDescription("PaintTables"));
                // An unknown resource id yields an empty string rather than an exception.
                Assert.Equal(string.Empty, new DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS.Internal.Registry(controller.FileSystem).GetText("UAS_NO_SUCH_TEXT"));
            }
            finally
            {
                controller.SetLanguage(language);
            }
        }

        [Fact]
        public void EveryUasConfigPartIsRead()
        {
            Controller controller = _vc.Connect();
            var config = controller.UAS.Configuration;
            string users = config.ReadUASConfig(RobUASConfigPart.Users);
            // Every user and grant the API reports must appear in the raw configuration by its
            // name attribute.
            Assert.All(controller.UAS.UasUsers, u => Assert.Contains("name=\"" + u.Name + "\"", users));
            string grants = config.ReadUASConfig(RobUASConfigPart.Grants);
            Assert.All(controller.UAS.UasGrants, g => Assert.Contains("name=\"" + g.Name + "\"", grants));
            Assert.StartsWith("<Groups", config.ReadUASConfig(RobUASConfigPart.Groups));
            Assert.StartsWith("<Groups", config.ReadUASConfig(RobUASConfigPart.Groups_Template));
        }

        [Fact]
        public void QueueMessageIsKeptInTheTasksQueue()
        {
            Controller controller = _vc.Connect();
            Queue queue = controller.IPC.GetQueue("RMQ_T_ROB1");
            Assert.NotNull(queue);
            IpcPart ipc = _vc.Device.Part<IpcPart>();
            // The device stores messages by slot, so the slot is found from the queue's name.
            uint slot = ipc.Slots.Single(s => s.Value == "RMQ_T_ROB1").Key;
            int count = ipc.Messages(slot).Count;

            queue.Send("hello");
            Assert.Equal(count + 1, ipc.Messages(slot).Count);
            byte[] message = ipc.Messages(slot).Last();
            // A five-character string yields 472 bytes, so the message is not sized to its text.
            Assert.Equal(472, message.Length);
            // The payload is the type name, a semicolon and the quoted value.
            Assert.Equal("string;\"hello\"", IpcPart.Text(message));
            queue.Send("say \"hi\"");
            // Embedded quotes are doubled: say "hi" becomes "say ""hi""" inside the outer quotes.
            Assert.Equal("string;\"say \"\"hi\"\"\"", IpcPart.Text(ipc.Messages(slot).Last()));
            // 440 characters is too long and is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => queue.Send(new string('x', 440)));
        }

        [Fact]
        public void UnknownQueueIsNull()
        {
            Controller controller = _vc.Connect();
            Assert.Null(controller.IPC.GetQueue("RMQ_NO_SUCH_TASK"));
        }

        [Fact]
        public void FlexPendantCommandIsReceived()
        {
            string received = null;
            // FpCommand.Instance receives the datagram and passes its text to the handler.
            FpCommand.Instance.OnFpCommand += s => received = s;
            // Sends to the host's first IPv4 address rather than to loopback, so the listener has
            // to accept datagrams on that address.
            IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork);
            using (UdpClient udp = new UdpClient())
            {
                // Encoded in code page 1252; the umlaut and ß come back unchanged only if the
                // receiver decodes with the same code page.
                byte[] datagram = Encoding.GetEncoding(1252).GetBytes("ShowView;Paint;Größe");
                udp.Send(datagram, datagram.Length, new IPEndPoint(address, 9997));
            }
            Assert.True(VirtualControllerFixture.WaitFor(() => received != null));
            Assert.Equal("ShowView;Paint;Größe", received);

            // Counts this process's open descriptors through /proc, which is Linux-only. Disposing
            // a second FpCommand has to release what it opened, bringing the count back to at most
            // this value.
            int handles = Directory.GetFiles("/proc/self/fd").Length;
            ((IDisposable)new FpCommand()).Dispose();
            Assert.True(VirtualControllerFixture.WaitFor(() => Directory.GetFiles("/proc/self/fd").Length <= handles));
        }

        [Fact]
        public void EpsUnitIsActivatedWithItsCode()
        {
            Controller controller = _vc.Connect();
            EpsUnit unit = _vc.Device.Part<EpsPart>().Units.First();
            // Activation takes the unit's own code, and the resulting status is exactly running
            // plus init OK, with no other flag.
            Assert.Equal(S_OK, controller.EPS.Activate(unit.Id, unit.Code));
            DRAVEVIO.Robotics.Paint.Controller.IRC5.EPS.Status status = controller.EPS.GetStatus().Single(u => u.ID == unit.Id).Status;
            Assert.Equal(DRAVEVIO.Robotics.Paint.Controller.IRC5.EPS.Status.IOMaskUnitRunning | DRAVEVIO.Robotics.Paint.Controller.IRC5.EPS.Status.IOMaskInitOK, status);
            // GetStatus returns one entry per unit on the device.
            Assert.Equal(_vc.Device.Part<EpsPart>().Units.Count, controller.EPS.GetStatus().Length);
        }

        [Fact]
        public void EpsActivationWithWrongCodeIsRefused()
        {
            Controller controller = _vc.Connect();
            EpsUnit unit = _vc.Device.Part<EpsPart>().Units.First();
            // Any other code is refused and marks the unit with a pin error.
            Assert.NotEqual(S_OK, controller.EPS.Activate(unit.Id, unit.Code + 1));
            Assert.True(controller.EPS.GetStatus().Single(u => u.ID == unit.Id).Status.HasFlag(DRAVEVIO.Robotics.Paint.Controller.IRC5.EPS.Status.IOMaskPinError));
        }
    }
}
