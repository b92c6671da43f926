using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.SystemProperties;
using VirtualController;

namespace Robotics.Tests
{
    [Collection("VirtualController")]
    public class ControllerJobsTests
    {
        private const uint S_OK = 0x00048000;
        private readonly VirtualControllerFixture _vc;

        public ControllerJobsTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        private bool Logged(int domain, int number, string type, string param)
        {
            // Entries is read under Device.Sync, the lock the device pulses on. Params[0] is
            // evaluated only once the domain, number and type match, so a matching entry without
            // parameters would throw.
            lock (_vc.Device.Sync)
                return _vc.Device.Part<ElogPart>().Entries.Exists(e => e.Domain == domain && e.Number == number && e.Type == type && e.Params[0] == param);
        }

        [Fact]
        public void SystemInfoComesFromTheSystemsVersionInfo()
        {
            Controller controller = _vc.Connect();
            Assert.Equal("6.15.03.00", controller.Version);
            Assert.Contains(controller.Options, o => o.Description == "Axis 7 drive");
            Assert.Equal("Axis 7 drive", controller.Options.Single(o => o.Description == "Drive System IRB 5500").Children.Single().Description);
            Assert.Equal("Axis 7 drive", controller.OptionsDriveModule.Single().Children.Single().Description);
            Assert.Equal("PaintWare 6.15", controller.OptionsAdditional.Single().Description);
            Assert.True(Controller.HasOption(controller.Options, "paintware"));
            Assert.True(controller.IsOptionPresent("Paint Process"));
            Assert.False(controller.IsOptionPresent("Arc Welding"));

            SystemProperties properties = controller.GetSystemProperties();
            Assert.Equal("PaintSys", properties.SystemName);
            Assert.Equal("6.15.03.00", properties.UsedMedia.Single().Version);
            Assert.Contains(properties.ControlModule.Options, o => o.Description == "English");
            DriveModule drive = properties.DriveModules.Single();
            Assert.Equal("DriveModule1", drive.Name);
            Assert.Equal("IRB 5500-22", drive.Categories.Single(c => c.Description == "Manipulators").Value);

            Assert.Equal(new List<string> { "PaintSys" }, controller.GetSystemNameList());
            string ip, mask, gateway, mac;
            controller.GetLANAdapterInfo(out ip, out mask, out gateway, out mac);
            Assert.Equal(_vc.Host, ip);
            Assert.Equal(_vc.Device.Part<SystemPart>().Mac, mac);
        }

        [Fact]
        public void StateAndEnergyStateArePushedToSubscribers()
        {
            Controller controller = _vc.Connect();
            ConcurrentQueue<ControllerState> states = new ConcurrentQueue<ControllerState>();
            ConcurrentQueue<RobSysEnergyState> energy = new ConcurrentQueue<RobSysEnergyState>();
            ManualResetEventSlim held = new ManualResetEventSlim();
            // This callback blocks until held is set, so the assertion below runs before any State
            // event is handled.
            controller.RCP.Subscribe(new RobEventSubscription(controller.Url, "State", "", d => held.Wait()));
            controller.StateChanged += (c, s) => states.Enqueue(s);
            Assert.Equal(ControllerState.MotorsOff, controller.State); // no event handled yet
            held.Set();
            controller.EnergyStateChanged += s => energy.Enqueue(s);
            // The device pushes the current state right after a subscription is made, so MotorsOff
            // arrives without any change.
            Assert.True(VirtualControllerFixture.WaitFor(() => states.Contains(ControllerState.MotorsOff)));
            Assert.True(VirtualControllerFixture.WaitFor(() => energy.Contains(RobSysEnergyState.RobSysEnergyStateNotPaused)));
            Assert.Equal(RobSysEnergyState.RobSysEnergyStateNotPaused, controller.GetSysEnergyState());

            Assert.Equal(S_OK, controller.Safety.SetMotorsOnStateUsingKeyLess());
            Assert.True(VirtualControllerFixture.WaitFor(() => states.Contains(ControllerState.MotorsOn)));
            Assert.Equal(ControllerState.MotorsOn, controller.State);
            Assert.True(Logged(ElogPart.System, 10, "State Change", "RUN"));
            // The warm start returns the shared device to MotorsOff, the state the other tests
            // start from.
            controller.ResetController(RestartMode.WarmStart);
            Assert.True(VirtualControllerFixture.WaitFor(() => controller.State == ControllerState.MotorsOff));
        }

        [Fact]
        public void ModeChangeToAutoAsksForTheAutoConditionsUntilAcknowledged()
        {
            Controller controller = _vc.Connect();
            ConcurrentQueue<AutoConditionRequest[]> changes = new ConcurrentQueue<AutoConditionRequest[]>();
            ControllerMode before = controller.Mode;
            ManualResetEventSlim held = new ManualResetEventSlim();
            controller.RCP.Subscribe(new RobEventSubscription(controller.Url, "Mode", "", d => held.Wait()));
            controller.ModeChanged += (c, mode, conditions) => changes.Enqueue(conditions);
            Assert.Equal(before, controller.Mode); // no event handled yet
            held.Set();
            // A ratio below 100 makes the switch to Automatic raise a SpeedOverride auto
            // condition. Resetting that condition sets the ratio back to 100.
            controller.SpeedRatio = 50;
            Assert.Equal(S_OK, controller.Safety.SetOPMode("Automatic"));
            Assert.True(VirtualControllerFixture.WaitFor(() => changes.Any(a => a != null && a.Length > 0)));
            // NotAcknowledged stays set until AcknowledgeModeChange succeeds.
            Assert.Equal(ControllerMode.Automatic | ControllerMode.NotAcknowledged, controller.Mode);
            Assert.True(Logged(ElogPart.Operational, 17, "State Change", "AUTO"));
            AutoConditionRequest speed = changes.Last(a => a != null && a.Length > 0).Single();
            Assert.Equal(AutoCondition.SpeedOverride, speed.AutoCondition);

            Assert.Equal(S_OK, controller.AcknowledgeAutoCondition(speed, AutoConditionAcknowledge.Reset));
            // An empty condition array means that no condition is still pending.
            Assert.True(VirtualControllerFixture.WaitFor(() => changes.Last() != null && changes.Last().Length == 0));
            Assert.Equal(100, controller.SpeedRatio);
            Assert.Equal(S_OK, controller.AcknowledgeModeChange());
            Assert.True(VirtualControllerFixture.WaitFor(() => controller.Mode == ControllerMode.Automatic));

            // The mode goes back to Manual so later tests find the device as they expect.
            Assert.Equal(S_OK, controller.Safety.SetOPMode("Manual"));
            Assert.True(VirtualControllerFixture.WaitFor(() => controller.Mode == ControllerMode.Manual));
        }

        [Fact]
        public void SpeedRatioIsSetAndPushed()
        {
            Controller controller = _vc.Connect();
            ConcurrentQueue<int> ratios = new ConcurrentQueue<int>();
            controller.SpeedRatioChanged += (c, r) => ratios.Enqueue(r);
            controller.SpeedRatio = 40;
            Assert.True(VirtualControllerFixture.WaitFor(() => ratios.Contains(40)));
            Assert.Equal(40, controller.SpeedRatio);
            controller.SpeedRatio = 100;
            Assert.Equal(100, controller.SpeedRatio);
        }

        [Fact]
        public void SpeedRatioOutsideZeroToHundredIsRefused()
        {
            Controller controller = _vc.Connect();
            int before = controller.SpeedRatio;
            // Values outside 0..100 are dropped without an exception, and the ratio keeps its old
            // value.
            controller.SpeedRatio = 101;
            controller.SpeedRatio = -1;
            Assert.Equal(before, controller.SpeedRatio);
        }

        [Fact]
        public void TimeZoneAndTimeServerAreTheControllers()
        {
            Controller controller = _vc.Connect();
            DateTime time = new DateTime(2024, 6, 10, 6, 13, 20);
            controller.Time = time;
            // The controller clock keeps running after it is set, so up to 5 seconds of drift is
            // allowed. The clock is then set back to the current time for the other tests.
            Assert.InRange((controller.Time - time).TotalSeconds, 0, 5);
            controller.Time = DateTime.UtcNow;
            // a time server of the test's own on a loopback address beside VC_HOST's
            string ntp = "127.0.0." + (IPAddress.Parse(_vc.Host).GetAddressBytes()[3] + 100);
            DateTime served = new DateTime(2031, 2, 3, 4, 5, 6, DateTimeKind.Utc), tested = DateTime.MinValue;
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Parse(ntp), 123)))
            {
                Task.Run(() =>
                {
                    IPEndPoint client = null;
                    // The server answers one request only. Once the using block disposes it,
                    // nothing listens there, so the call after the block must fail.
                    server.Receive(ref client);
                    byte[] answer = new byte[48];
                    // The transmit timestamp holds whole seconds since 1900-01-01 UTC, big-endian,
                    // at byte 40, with the fraction left zero. A uint holds these seconds only
                    // until early 2036, so 2031 fits.
                    BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(40), (uint)(served - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
                    server.Send(answer, answer.Length, client);
                });
                Assert.True(controller.TestTimeServer(ntp, ref tested));
                Assert.Equal(served, tested);
            }
            Assert.False(controller.TestTimeServer(ntp, ref tested));
            // The .invalid domain is reserved and never resolves.
            Assert.False(controller.TestTimeServer("ntp.invalid", ref tested));

            Assert.Equal(S_OK, controller.SetTimeZone("Europe/Berlin"));
            Assert.Equal("Europe/Berlin", controller.GetTimeZone());
            Assert.Equal(S_OK, controller.SetTimeServer("ntp.example.org"));
            Assert.Equal("ntp.example.org", controller.GetTimeServer());
        }

        [Fact]
        public void UnknownTimeZoneIsRefused()
        {
            Controller controller = _vc.Connect();
            string zone = controller.GetTimeZone();
            // An unknown zone throws and leaves the current zone unchanged.
            Assert.ThrowsAny<Exception>(() => controller.SetTimeZone("Mars/Olympus_Mons"));
            Assert.Equal(zone, controller.GetTimeZone());
        }

        [Fact]
        public void EachRestartPassesThroughInit()
        {
            Controller controller = _vc.Connect();
            ConcurrentQueue<ControllerState> states = new ConcurrentQueue<ControllerState>();
            controller.StateChanged += (c, s) => states.Enqueue(s);
            // This waits for the initial push first, so it cannot land in the queue after Clear
            // and spoil the count of 2.
            Assert.True(VirtualControllerFixture.WaitFor(() => states.Count > 0));
            foreach (RestartMode mode in Enum.GetValues<RestartMode>())
            {
                states.Clear();
                Assert.Equal(S_OK, controller.ResetController(mode));
                // Every restart mode must produce exactly Init and then MotorsOff.
                Assert.True(VirtualControllerFixture.WaitFor(() => states.Count == 2));
                Assert.Equal(new[] { ControllerState.Init, ControllerState.MotorsOff }, states.ToArray());
            }
            Assert.True(Logged(ElogPart.System, 1, "State Change", "X_START"));
        }

        [Fact]
        public void RestartIsRefusedWhileABackupRuns()
        {
            Controller controller = _vc.Connect();
            // Backup returns while the backup is still running, so the restart made during it must
            // be refused.
            controller.Backup("/hd0a/BACKUP/during_restart");
            Assert.NotEqual(S_OK, controller.ResetController(RestartMode.WarmStart));
            // Waits until the backup ends so that the next restart is allowed.
            Assert.True(VirtualControllerFixture.WaitFor(() => controller.GetBackupState() == BackupState.None));
            Assert.Equal(S_OK, controller.ResetController(RestartMode.WarmStart));
        }

        [Fact]
        public void BackupAndRestoreBringBackTheHomeFolderAndTheProgram()
        {
            Controller controller = _vc.Connect();
            ConcurrentQueue<BackupResult> results = new ConcurrentQueue<BackupResult>();
            controller.BackupEvent += (c, r) => results.Enqueue(r);
            string readme = controller.TranslatePath("%HOME%/readme.txt");
            byte[] original = controller.FileServices.GetBytes(readme);
            // layerCount is 4 when the backup is taken and 9 when the restore starts. The restore
            // must bring back 4 and reset counter from 7 to 0.
            Assert.Equal(S_OK, controller.Rapid.SetValue("RAPID/T_ROB1/user/layerCount", "4"));

            controller.Backup("/hd0a/BACKUP/b1");
            // The backup runs on after Backup returns, and only the BackupEvent reports its end.
            Assert.Equal(BackupState.InProgress, controller.GetBackupState());
            Assert.True(VirtualControllerFixture.WaitFor(() => results.Contains(BackupResult.Finished)));
            Assert.Equal(BackupState.None, controller.GetBackupState());
            Assert.True(Logged(ElogPart.System, 31, "State Change", "/hd0a/BACKUP/b1"));
            Assert.True(controller.FileServices.FileExists("/hd0a/BACKUP/b1/SYSPAR/EIO.cfg"));

            using (Stream stream = controller.FileServices.CreateFile(readme).GetWriteStream())
                stream.Write(Encoding.ASCII.GetBytes("changed"));
            controller.Rapid.SetValue("RAPID/T_ROB1/user/layerCount", "9");
            controller.Rapid.SetValue("RAPID/T_ROB1/MainModule/counter", "7");
            Assert.Equal(S_OK, controller.Restore("/hd0a/BACKUP/b1", RestoreInclude.Modules, RestoreIgnoreMismatch.None, true));
            Assert.Equal(original, controller.FileServices.GetBytes(readme));
            Assert.Equal("4", controller.Rapid.GetValue("RAPID/T_ROB1/user/layerCount"));
            Assert.Equal("0", controller.Rapid.GetValue("RAPID/T_ROB1/MainModule/counter"));
            controller.Rapid.SetValue("RAPID/T_ROB1/user/layerCount", "3");
            // With its last argument true, the restore is expected to remove the backup folder
            // afterwards.
            Assert.False(controller.FileServices.DirectoryExists("/hd0a/BACKUP/b1"));
        }

        [Fact]
        public void BackupToAPathThatCannotBeWrittenReportsError()
        {
            Controller controller = _vc.Connect();
            ConcurrentQueue<BackupResult> results = new ConcurrentQueue<BackupResult>();
            controller.BackupEvent += (c, r) => results.Enqueue(r);
            controller.Backup("/usb9/BACKUP/b1");
            Assert.True(VirtualControllerFixture.WaitFor(() => results.Contains(BackupResult.Error)));
            Assert.True(Logged(ElogPart.System, 32, "Error", "/usb9/BACKUP/b1"));
        }

        [Fact]
        public void RestoreOfAFolderThatIsNoBackupIsRefused()
        {
            Controller controller = _vc.Connect();
            string home = controller.TranslatePath("%HOME%");
            // A folder that is not a backup is refused, and the same flag must then leave that
            // folder in place.
            Assert.NotEqual(S_OK, controller.Restore(home, RestoreInclude.All, RestoreIgnoreMismatch.All, true));
            Assert.True(controller.FileServices.DirectoryExists(home));
        }

        [Fact]
        public void SystemDiagnosticsAreWrittenToTheGivenPath()
        {
            Controller controller = _vc.Connect();
            string path = controller.TranslatePath("%TEMP%/diagnostics.txt");
            Assert.True(controller.SaveSystemDiagnostics(path));
            // Writing the diagnostics runs on after the call returns, so the status reads false at
            // first and turns true later.
            Assert.False(controller.GetDiagnosticsInfoStatusFinished());
            Assert.True(VirtualControllerFixture.WaitFor(() => controller.GetDiagnosticsInfoStatusFinished()));
            Assert.Contains("PaintSys", Encoding.UTF8.GetString(controller.FileServices.GetBytes(path)));
            controller.FileServices.DeleteFile(path);
        }
    }
}
