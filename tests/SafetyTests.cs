using System.Security.Cryptography;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety;
using VirtualController;

namespace Robotics.Tests
{
    /// <summary>
    /// Shares the fixture with the other classes in this collection; tests that change the safety
    /// configuration reload or restore it for the tests that follow.
    /// </summary>
    [Collection("VirtualController")]
    public class SafetyTests
    {
        private const uint S_OK = 0x00048000;
        private readonly VirtualControllerFixture _vc;

        public SafetyTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        /// <summary>
        /// Read on each use so assertions compare against the device's current safety state.
        /// </summary>
        private SafetyPart Part
        {
            get { return _vc.Device.Part<SafetyPart>(); }
        }

        /// <summary>Loads the paint cell's configuration from the controller's disk and returns its path there.</summary>
        private static string LoadPaintCell(Controller controller)
        {
            // The controller translates %HOME%, so the path is in the controller's terms;
            // Device.Disk maps it when a test reads the file back.
            string path = controller.TranslatePath("%HOME%/Safety/PaintCell.xml");
            // Unlocks first, since an earlier test in the shared fixture may leave the
            // configuration locked.
            controller.Safety.SetSafetyConfigurationUnLocked();
            Assert.Equal(S_OK, controller.Safety.LoadSafetyConfigurationFile(path));
            return path;
        }

        private static void Upload(Controller controller, string path, string text)
        {
            // Writes through the controller's file services rather than the device disk, so the
            // controller sees the change and reports a mismatch.
            using (Stream stream = controller.FileServices.CreateFile(path).GetWriteStream())
            using (StreamWriter writer = new StreamWriter(stream))
                writer.Write(text);
        }

        [Fact]
        public void PinCodeLocksAndUnlocksTheModeSelector()
        {
            Safety safety = _vc.Connect().Safety;
            Assert.Equal(S_OK, safety.SetLockOPModePinCode(Part.PinCode));
            Assert.Equal(RobOPModeLockState.OPModeLockStateLocked, safety.GetOPModePinCodeLockState());
            Assert.Equal(S_OK, safety.SetUnlockOPModePinCode(Part.PinCode));
            Assert.Equal(RobOPModeLockState.OPModeLockStateUnlocked, safety.GetOPModePinCodeLockState());
        }

        [Fact]
        public void PinCodeLockStateChangeIsRaised()
        {
            Safety safety = _vc.Connect().Safety;
            List<RobOPModeLockState> states = new List<RobOPModeLockState>();
            // Events arrive on another thread, so the list is locked both when it is added to and
            // when it is polled.
            Handler<Controller, RobOPModeLockState> handler = (c, s) => { lock (states) states.Add(s); };
            safety.OPModePinCodeLockStateChanged += handler;
            safety.SetLockOPModePinCode(Part.PinCode);
            Assert.True(VirtualControllerFixture.WaitFor(() => { lock (states) return states.Contains(RobOPModeLockState.OPModeLockStateLocked); }));
            safety.SetUnlockOPModePinCode(Part.PinCode);
            Assert.True(VirtualControllerFixture.WaitFor(() => safety.GetOPModePinCodeLockState() == RobOPModeLockState.OPModeLockStateUnlocked));
            safety.OPModePinCodeLockStateChanged -= handler;
        }

        [Fact]
        public void WrongPinCodeIsRefused()
        {
            Safety safety = _vc.Connect().Safety;
            // A wrong PIN is refused and leaves the selector unlocked.
            Assert.NotEqual(S_OK, safety.SetLockOPModePinCode(Part.PinCode + 1));
            Assert.Equal(RobOPModeLockState.OPModeLockStateUnlocked, safety.GetOPModePinCodeLockState());
        }

        [Fact]
        public void SafetyModeIsSetAndRead()
        {
            Safety safety = _vc.Connect().Safety;
            Assert.Equal(S_OK, safety.SetSafetyMode(RobScorchSafetyMode.ScorchSafetyModeCommissioningMode));
            Assert.Equal(RobScorchSafetyMode.ScorchSafetyModeCommissioningMode, safety.GetSafetyModeStatus());
            // Ends in active mode, which SafetyModeChangeIsRaised also returns to.
            Assert.Equal(S_OK, safety.SetSafetyMode(RobScorchSafetyMode.ScorchSafetyModeActiveMode));
            Assert.Equal(RobScorchSafetyMode.ScorchSafetyModeActiveMode, safety.GetSafetyModeStatus());
        }

        [Fact]
        public void SafetyModeChangeIsRaised()
        {
            Safety safety = _vc.Connect().Safety;
            List<RobScorchSafetyMode> modes = new List<RobScorchSafetyMode>();
            Handler<Controller, RobScorchSafetyMode> handler = (c, m) => { lock (modes) modes.Add(m); };
            safety.SafetyModeStatusChanged += handler;
            safety.SetSafetyMode(RobScorchSafetyMode.ScorchSafetyModeServiceMode);
            Assert.True(VirtualControllerFixture.WaitFor(() => { lock (modes) return modes.Contains(RobScorchSafetyMode.ScorchSafetyModeServiceMode); }));
            safety.SetSafetyMode(RobScorchSafetyMode.ScorchSafetyModeActiveMode);
            Assert.True(VirtualControllerFixture.WaitFor(() => safety.GetSafetyModeStatus() == RobScorchSafetyMode.ScorchSafetyModeActiveMode));
            safety.SafetyModeStatusChanged -= handler;
        }

        [Fact]
        public void ConfigurationIsLoadedFromTheControllersDisk()
        {
            Controller controller = _vc.Connect();
            string path = LoadPaintCell(controller);
            // A freshly loaded configuration is Loaded, neither validated nor locked.
            Assert.Equal(RobScorchLoadConfigStatus.ScorchLoadConfigPermitted, controller.Safety.GetLoadOperationStatus());
            Assert.Equal(RobScorchConfigStatus.ScorchConfigLoaded, controller.Safety.GetConfigStatus());
            RobScorchConfigInfo info = controller.Safety.GetSafetyConfigurationInfo();
            Assert.Equal("PaintCell", info.CreationInfo.ConfigurationName);
            Assert.Equal("integrator", info.CreationInfo.CreatedBy);
            Assert.Equal(new DateTime(2024, 3, 11, 9, 30, 0), info.CreationInfo.CreationDate);
            Assert.Equal(2, info.ConfigVersion.MajorVersion);
            Assert.Equal(1, info.ConfigVersion.MinorVersion);
            Assert.False(info.LockInfo.IsLocked);
            // The checksum is the upper-case hex SHA-256 of the file's bytes as stored on the
            // device disk.
            Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(_vc.Device.Disk(path)))), info.Checksum.csum);
        }

        [Fact]
        public void LoadingAMissingFileIsRefused()
        {
            Controller controller = _vc.Connect();
            string name = controller.Safety.GetSafetyConfigurationInfo().CreationInfo.ConfigurationName;
            Assert.NotEqual(S_OK, controller.Safety.LoadSafetyConfigurationFile(controller.TranslatePath("%HOME%/Safety/Missing.xml")));
            Assert.Equal(RobScorchLoadConfigStatus.ScorchLoadConfigError, controller.Safety.GetLoadOperationStatus());
            // A failed load reports Error but keeps the previously loaded configuration.
            Assert.Equal(name, controller.Safety.GetSafetyConfigurationInfo().CreationInfo.ConfigurationName);
        }

        [Fact]
        public void ConfigurationIsValidatedLockedAndUnlocked()
        {
            Controller controller = _vc.Connect();
            Safety safety = controller.Safety;
            LoadPaintCell(controller);
            // Validated first, then locked; unlocking and then unvalidating brings the status back
            // to Loaded.
            Assert.Equal(S_OK, safety.SetSafetyConfigurationValidated("tester"));
            Assert.Equal(RobScorchConfigStatus.ScorchConfigValidated, safety.GetConfigStatus());
            Assert.Equal(S_OK, safety.SetSafetyConfigurationLocked("safetyuser"));
            Assert.Equal(RobScorchConfigStatus.ScorchConfigLocked, safety.GetConfigStatus());
            RobScorchConfigInfo info = safety.GetSafetyConfigurationInfo();
            Assert.True(info.LockInfo.IsLocked);
            Assert.Equal("safetyuser", info.LockInfo.LockedBy);
            Assert.True(info.ValidationInfo.isValidated);
            Assert.Equal("tester", info.ValidationInfo.validatedBy);
            Assert.Equal(S_OK, safety.SetSafetyConfigurationUnLocked());
            Assert.Equal(S_OK, safety.SetSafetyConfigurationNotValidated());
            Assert.Equal(RobScorchConfigStatus.ScorchConfigLoaded, safety.GetConfigStatus());
            Assert.False(safety.GetSafetyConfigurationInfo().ValidationInfo.isValidated);
        }

        [Fact]
        public void ReconfigureReloadsAChangedConfigurationFile()
        {
            Controller controller = _vc.Connect();
            string path = LoadPaintCell(controller);
            string text = File.ReadAllText(_vc.Device.Disk(path));
            // Only maxSpeed changes, so the file no longer matches what was loaded and the status
            // stays Mismatch until Reconfigure.
            Upload(controller, path, text.Replace("maxSpeed=\"1500\"", "maxSpeed=\"1200\""));
            Assert.Equal(RobScorchConfigStatus.ScorchConfigMismatch, controller.Safety.GetConfigStatus());
            Assert.Equal(S_OK, controller.Safety.Reconfigure());
            Assert.Equal(RobScorchConfigStatus.ScorchConfigLoaded, controller.Safety.GetConfigStatus());
            // The original text is written back and reloaded so later tests see the unchanged
            // file; this result is not asserted.
            Upload(controller, path, text);
            controller.Safety.Reconfigure();
        }

        [Fact]
        public void SyncSoftwareSynchronizesTheDriveModule()
        {
            Controller controller = _vc.Connect();
            LoadPaintCell(controller);
            // A freshly loaded configuration leaves drive module 1 unsynchronized until
            // SyncSoftware is called.
            Assert.False(controller.Safety.GetSafetyViolationStatus(1, false).IsSynchronized);
            Assert.Equal(S_OK, controller.Safety.SyncSoftware(1));
            Assert.True(controller.Safety.GetSafetyViolationStatus(1, false).IsSynchronized);
        }

        [Fact]
        public void ResetToFactoryDefaultLoadsTheFactoryConfiguration()
        {
            Controller controller = _vc.Connect();
            LoadPaintCell(controller);
            controller.Safety.SetSafetyConfigurationValidated("tester");
            controller.Safety.SetSafetyConfigurationLocked("safetyuser");
            // Reset succeeds even from a validated, locked configuration and ends with the factory
            // configuration loaded.
            Assert.Equal(S_OK, controller.Safety.ResetSafetyControllerToFactoryDefault());
            Assert.Equal(RobScorchConfigStatus.ScorchConfigLoaded, controller.Safety.GetConfigStatus());
            Assert.Equal("FactoryDefault", controller.Safety.GetSafetyConfigurationInfo().CreationInfo.ConfigurationName);
        }

        [Fact]
        public void LastViolationIsTheDriveModules()
        {
            Controller controller = _vc.Connect();
            SafetyViolation last = Part.Drives[1].Last;
            // true asks for the last violation and false for the current one, matching
            // Drives[1].Last and Current.
            SupervisionStatus status = controller.Safety.GetSafetyViolationStatus(1, true);
            Assert.Equal(1, status.Drive);
            Assert.Equal(RobScorchViolationType.RobScorchViolationTypeSTS, status.ViolationType);
            Assert.Equal(last.Tool, status.Tool);
            Assert.Equal(last.Number, status.InstanceId);
            Assert.Equal(Part.Drives[1].Current.Tool, controller.Safety.GetSafetyViolationStatus(1, false).Tool);
            Assert.Equal(last.AxisSpeeds, status.SpeedLimits);
            Assert.Equal(last.TcpSpeeds, status.ControllerTCPSpeed);
            Assert.Equal(new[] { false, true, false }, status.Stops);
            Assert.Equal(new[] { true, false }, status.IsToolPositionWarning);
            Assert.Equal(new[] { true }, status.IsToolSpeedViolated);
            // An unknown drive number throws rather than returning an empty status.
            Assert.Throws<Exception>(() => controller.Safety.GetSafetyViolationStatus(9, true));
        }
    }
}
