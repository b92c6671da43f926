using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem.Internal;
using DRAVEVIO.Robotics.Paint;
using System.Globalization;
using VirtualController;

namespace Robotics.Tests
{
    [Collection("VirtualController")]
    public class IOSystemTests
    {
        private readonly VirtualControllerFixture _vc;

        public IOSystemTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        /// <summary>
        /// Names are sorted with an ordinal comparison, so the expected arrays depend neither on
        /// the order the controller lists signals in nor on the current culture.
        /// </summary>
        private static string[] Names(IEnumerable<IOSignal> signals)
        {
            return signals.Select(s => s.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void SignalsAreListedAndSearched()
        {
            IOSystem io = _vc.Connect().IOSystem;
            IList<IOSignal> all = io.Signals;
            Assert.Equal(new[] { "aiPressure", "aoFlow", "diStart", "doLamp", "giRecipe", "goColor" }, Names(all));
            IOSignal lamp = io.GetSignal("doLamp");
            Assert.Equal(IOSignalType.Digital | IOSignalType.Output, lamp.Type);
            Assert.Equal("d651", lamp.Unit);
            Assert.Equal(RobIOSignalValueQuality.Good, lamp.Quality);
            Assert.Equal((IOAccessLevel)31, lamp.AccessLevel);
            Assert.Equal(new[] { "doLamp" }, Names(io.GetSignals(IOFilterType.Digital | IOFilterType.Output)));
            Assert.Equal(new[] { "aoFlow" }, Names(io.GetSignals(IOFilterType.None, "ao*", "", true)));
            Assert.Equal(new[] { "goColor" }, Names(io.GetSignals(IOFilterType.None, "", "Paint", true)));
            Assert.Equal(new[] { "aiPressure", "aoFlow" }, Names(IOSystem.FilterSignals(all, IOSignalType.Analog)));
            // Both analog signals are on unit d652. The test that disables d652 relies on this
            // when it writes aoFlow.
            Assert.Equal(new[] { "aiPressure", "aoFlow" }, Names(IOSystem.FilterSignals(all, "d652")));

            // With both flags set, only blocked signals are returned: none before doLamp is
            // blocked, and none again after UnblockAllSignals.
            Assert.Empty(io.GetSignals(IOFilterType.None, true, true));
            lamp.Blocked = true;
            Assert.Equal(new[] { "doLamp" }, Names(io.GetSignals(IOFilterType.Output, true, true)));
            // This also unblocks doLamp for the other tests, which write it.
            io.UnblockAllSignals();
            Assert.Empty(io.GetSignals(IOFilterType.None, true, true));
        }

        [Fact]
        public void CommonSignalsAreTheMostCommonOfMmc()
        {
            Controller controller = _vc.Connect();
            IOSystem io = controller.IOSystem;
            Assert.Equal(new[] { "diStart", "doLamp" }, Names(io.GetSignals(IOFilterType.Common)));
            // The Common filter of GetSignals and FilterSignalsCommon must give the same pair.
            Assert.Equal(new[] { "diStart", "doLamp" }, Names(IOSystem.FilterSignalsCommon(controller, io.Signals)));
        }

        [Fact]
        public void DigitalAnalogAndGroupSignalsAreWrittenAndRead()
        {
            IOSystem io = _vc.Connect().IOSystem;
            IOSignal lamp = io.GetSignal("doLamp"), flow = io.GetSignal("aoFlow"), color = io.GetSignal("goColor");
            lamp.Value = 1;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes a comma as the decimal separator. Writing 12.5 under that culture and
            // reading back 12.5 shows the value is not sent in the current culture's format.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            flow.Value = 12.5;
            CultureInfo.CurrentCulture = culture;
            color.Value = 200;
            Assert.Equal(1, lamp.Value);
            Assert.Equal(12.5, flow.Value);
            Assert.Equal(200, color.Value);
            // The signals are reset to 0 because other tests expect that starting value.
            lamp.Value = 0;
            flow.Value = 0;
            color.Value = 0;
            Assert.Equal(0, lamp.Value);
        }

        [Fact]
        public void AWriteByAnotherClientReachesTheSubscriber()
        {
            IOSignal writer = _vc.Connect().IOSystem.GetSignal("doLamp");
            // The second connection is a separate client, so the event must come from the
            // controller and not from the writer's own object.
            IOSignal watcher = _vc.Connect().IOSystem.GetSignal("doLamp");
            List<double> seen = new List<double>();
            // The handler runs on another thread, so the list is locked both here and where
            // WaitFor polls it.
            Handler<IOSignal, double> handler = (s, v) => { lock (seen) seen.Add(v); };
            watcher.ValueChanged += handler;
            try
            {
                writer.Value = 1;
                Assert.True(VirtualControllerFixture.WaitFor(() => { lock (seen) return seen.Contains(1); }));
                Assert.Equal(1, watcher.Value);
            }
            finally
            {
                watcher.ValueChanged -= handler;
                writer.Value = 0;
            }
        }

        [Fact]
        public void MaxAndMinValuesComeFromTheConfiguration()
        {
            IOSystem io = _vc.Connect().IOSystem;
            Assert.Equal(500, io.GetSignal("aoFlow").ReadSignalMaxValue());
            Assert.Equal(-500, io.GetSignal("aoFlow").ReadSignalMinValue());
            Assert.Equal(255, io.GetSignal("goColor").ReadSignalMaxValue());
        }

        [Fact]
        public void WritingABlockedOrInputSignalIsRefused()
        {
            IOSystem io = _vc.Connect().IOSystem;
            IOSignal start = io.GetSignal("diStart");
            // A write to an input is ignored without an exception, so the value stays 0.
            start.Value = 1;
            Assert.Equal(0, start.Value);

            IOSignal lamp = io.GetSignal("doLamp");
            lamp.Blocked = true;
            try
            {
                Assert.True(lamp.Blocked);
                // A fresh connection sees the block, so the state is kept on the controller and
                // not in this client object.
                Assert.True(_vc.Connect().IOSystem.GetSignal("doLamp").Blocked);
                lamp.Value = 1;
                Assert.Equal(0, lamp.Value);
            }
            finally
            {
                // The block is shared by all connections. Leaving it set would make later writes
                // to doLamp fail silently.
                lamp.Blocked = false;
            }
            Assert.False(_vc.Connect().IOSystem.GetSignal("doLamp").Blocked);
        }

        [Fact]
        public void BusesAndUnitsShowTheirStates()
        {
            IOSystem io = _vc.Connect().IOSystem;
            // Buses keep their configuration order, so this list is not sorted before the
            // comparison.
            Assert.Equal(new[] { "Virtual1", "DeviceNet1" }, io.Buses.Select(b => b.Name));
            Bus bus = io.GetBus("Virtual1");
            Assert.Equal(RobIOBusLogicalState.Started, bus.LogicalState);
            Assert.Equal(RobIOBusPhysicalState.Running, bus.PhysicalState);
            Unit unit = bus.GetUnit("d651");
            Assert.Equal(new[] { "d651" }, bus.Units.Select(u => u.Name));
            Assert.Equal(RobIOUnitLogicalState.Enabled, unit.LogicalState);
            Assert.Equal(RobIOUnitPhysicalState.Running, unit.PhysicalState);
            Assert.Contains("<Bus>Virtual1</Bus>", unit.GetConfiguration(RobIOConfigurationType.RobIOConfigurationGeneral));

            int changed = 0;
            // Changed fires after a subscription even though nothing about the bus changes here.
            // It is raised on another thread, hence Interlocked.
            Handler<Bus> handler = b => Interlocked.Increment(ref changed);
            bus.Changed += handler;
            Assert.True(VirtualControllerFixture.WaitFor(() => changed > 0));
            Assert.Equal(RobIOBusPhysicalState.Running, bus.PhysicalState);
            bus.Changed -= handler;
        }

        [Fact]
        public void ADisabledUnitsSignalsReadBadAndCannotBeWritten()
        {
            Controller controller = _vc.Connect();
            Unit unit = controller.IOSystem.GetBus("DeviceNet1").GetUnit("d652");
            // The unit is watched from a second connection, so the change must reach other
            // clients.
            Unit watched = _vc.Connect().IOSystem.GetBus("DeviceNet1").GetUnit("d652");
            List<RobIOUnitLogicalState> seen = new List<RobIOUnitLogicalState>();
            Handler<Unit> handler = u => { lock (seen) seen.Add(u.LogicalState); };
            watched.Changed += handler;
            IOSignal flow = controller.IOSystem.GetSignal("aoFlow");
            try
            {
                Assert.True(unit.SetLogicalState(RobIOUnitLogicalState.Disabled));
                Assert.True(VirtualControllerFixture.WaitFor(() => { lock (seen) return seen.Contains(RobIOUnitLogicalState.Disabled); }));
                Assert.Equal(RobIOUnitPhysicalState.Deactivated, unit.PhysicalState);
                flow.Value = 7;
                // While d652 is disabled, the write of 7 does not take effect and the signal reads
                // Bad.
                Assert.Equal(0, flow.Value);
                Assert.Equal(RobIOSignalValueQuality.Bad, flow.Quality);
                // The device's entry list is searched under Device.Sync.
                lock (_vc.Device.Sync)
                    Assert.Contains(_vc.Device.Part<ElogPart>().Entries, e => e.Domain == 7 && e.Number == 20 && e.Params.Contains("d652"));
            }
            finally
            {
                // The unit is re-enabled in finally, so the other tests that use d652 still find
                // it enabled if a check above fails.
                Assert.True(unit.SetLogicalState(RobIOUnitLogicalState.Enabled));
                watched.Changed -= handler;
            }
            // After re-enabling, the refused write still has not landed: the value is 0 and the
            // quality is Good again.
            Assert.Equal(0, flow.Value);
            Assert.Equal(RobIOSignalValueQuality.Good, flow.Quality);
            lock (_vc.Device.Sync)
                Assert.Contains(_vc.Device.Part<ElogPart>().Entries, e => e.Domain == 7 && e.Number == 21 && e.Params.Contains("d652"));
        }
    }
}
