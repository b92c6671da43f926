// Stand-in for an IRC5 paint robot controller: the safety controller (mode selector pin code, safety mode, configuration, violations).
using System.Globalization;
using System.Security.Cryptography;
using System.Xml;

namespace VirtualController
{
    /// <summary>
    /// A supervision status of a drive module, in the fields of its ScorchViolationInfo reply.
    /// </summary>
    public class SafetyViolation
    {
        public double[] AxisSpeeds = new double[0];
        public double[] Speeds = new double[0];
        public double[] TcpSpeeds = new double[0];
        public double[] FtPositionSpeeds = new double[0];
        public double[] FtOrientationSpeeds = new double[0];
        public int Number;
        public string Type = "none";
        public int InstanceId;
        public int Tool = -1; // -1: no tool
        public string Stops = "";
        public string ToolPositionViolated = "";
        public string ToolPositionWarning = "";
        public string JointsViolated = "";
        public string ToolSpeedViolated = "";
        public string ToolSpeedWarning = "";
        public string AxisRangeViolated = "";
        public string AxisRangeWarning = "";

        public string Format(int drive, bool synchronized)
        {
            return string.Format("-axes {0} -speed {1} -tcp {2} -fpos {3} -forient {4} -vnumber {5} -violationtype {6} -instanceid {7} "
                + "-isunsync {8} -tool {9} -drive {10} -ssv {11} -toolposvs {12} -toolposas {13} -uarmvs {14} -toolspeedvs {15} "
                + "-toolspeedas {16} -axisrangevs {17} -axisrangeas {18}",
                Numbers(AxisSpeeds), Numbers(Speeds), Numbers(TcpSpeeds), Numbers(FtPositionSpeeds), Numbers(FtOrientationSpeeds),
                Number, Type, InstanceId, synchronized ? 0 : 1, Tool, drive, Bits(Stops), Bits(ToolPositionViolated),
                Bits(ToolPositionWarning), Bits(JointsViolated), Bits(ToolSpeedViolated), Bits(ToolSpeedWarning),
                Bits(AxisRangeViolated), Bits(AxisRangeWarning));
        }

        private static string Numbers(double[] values)
        {
            return values.Length + "[" + string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture))) + "]";
        }

        private static string Bits(string bits)
        {
            return bits.Length + "[" + bits + "]";
        }
    }

    /// <summary>
    /// A drive module as the safety controller sees it: synchronized or not, its current supervision status
    /// and that of its last violation.
    /// </summary>
    public class SafetyDrive
    {
        public bool Synchronized;
        public SafetyViolation Current = new SafetyViolation();
        public SafetyViolation Last = new SafetyViolation();
    }

    /// <summary>
    /// The safety controller: the pin code of the operating-mode selector and its lock, the safety mode, the
    /// configuration loaded from a file on the disk (with its lock and validation) and the drive modules.
    /// </summary>
    public class SafetyPart : Part
    {
        public const uint E_REJECT = 0xC0048407;
        public const uint E_FILE_NOT_FOUND = 0xC004A00C;

        /// <summary>The pin code of the operating-mode selector.</summary>
        public uint PinCode = 4711;
        public bool ModeSelectorLocked;

        /// <summary>active, commissioning or service.</summary>
        public string SafetyMode = "active";

        /// <summary>ok, error or declined: how the last load went.</summary>
        public string LoadStatus = "ok";

        public string FactoryFile = "/hd0a/PaintSys/INTERNAL/safety_factory.xml";

        /// <summary>The loaded configuration: its file, what the file says and its checksum.</summary>
        public string ConfigFile;
        public string ConfigName;
        public string CreatedBy;
        public string CreationDate;
        public string MajorVersion;
        public string MinorVersion;
        public string Checksum;
        public bool Locked;
        public string LockDate = "";
        public string LockedBy = "";
        public bool Validated;
        public string ValidationDate = "";
        public string ValidatedBy = "";

        public readonly Dictionary<int, SafetyDrive> Drives = new Dictionary<int, SafetyDrive>();

        public SafetyPart(Device device) : base(device)
        {
            // Only drive 1 exists, and its last violation is a fixed sample that no supervision
            // ever changes, whereas a real controller reports the violation it actually recorded
            // on each of its drive modules.
            Drives[1] = new SafetyDrive
            {
                Last = new SafetyViolation
                {
                    AxisSpeeds = new[] { 250.0, 180.5 }, Speeds = new[] { 1500.0 }, TcpSpeeds = new[] { 1623.4 },
                    FtPositionSpeeds = new[] { 0.0 }, FtOrientationSpeeds = new[] { 0.0 }, Number = 12, Type = "sts",
                    InstanceId = 2, Tool = 1, Stops = "010", ToolPositionViolated = "00", ToolPositionWarning = "10",
                    JointsViolated = "000000", ToolSpeedViolated = "1", ToolSpeedWarning = "1",
                    AxisRangeViolated = "000000", AxisRangeWarning = "000000"
                }
            };
        }

        public override void Start()
        {
            Load(FactoryFile);
        }

        public string ConfigStatus
        {
            get
            {
                if (Hash(ConfigFile) != Checksum)
                    return "mismatch";
                return Locked ? "locked" : Validated ? "validated" : "loaded";
            }
        }

        private string Hash(string file)
        {
            string path = Device.Disk(file);
            if (!File.Exists(path))
                return null;
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(path)));
        }

        /// <summary>Loads a configuration file of the disk into the safety controller; a locked configuration stays.</summary>
        private uint Load(string file)
        {
            string checksum = Hash(file);
            if (checksum == null)
            {
                LoadStatus = "error";
                return E_FILE_NOT_FOUND;
            }
            if (Locked)
            {
                LoadStatus = "declined";
                return E_REJECT;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(Device.Disk(file));
            XmlElement config = doc.DocumentElement;
            ConfigFile = file;
            ConfigName = config.GetAttribute("name");
            CreatedBy = config.GetAttribute("createdBy");
            CreationDate = config.GetAttribute("creationDate");
            MajorVersion = config.GetAttribute("majorVersion");
            MinorVersion = config.GetAttribute("minorVersion");
            Checksum = checksum;
            Validated = false;
            ValidationDate = ValidatedBy = "";
            foreach (SafetyDrive drive in Drives.Values)
                drive.Synchronized = false;
            LoadStatus = "ok";
            return Reply.S_OK;
        }

        private static string Now()
        {
            return DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
        }

        private string Info()
        {
            return string.Join("\t", "-majv " + MajorVersion, "-minv " + MinorVersion, "-islocked " + (Locked ? 1 : 0),
                "-lockdt " + LockDate, "-lockby " + LockedBy, "-valid " + (Validated ? 1 : 0), "-vdate " + ValidationDate,
                "-vby " + ValidatedBy, "-crdate " + CreationDate, "-crby " + CreatedBy, "-cnfnm " + ConfigName, "-csum " + Checksum);
        }

        private Reply PinCodeLock(Request r, bool locked)
        {
            if (r.Arg("pincode") != PinCode.ToString())
                return Reply.Error(E_REJECT);
            if (ModeSelectorLocked != locked)
            {
                ModeSelectorLocked = locked;
                Device.Publish("", "OPModePinCodeLockState", LockState());
            }
            return Reply.Ok();
        }

        private string LockState()
        {
            return "-lockstate " + (ModeSelectorLocked ? "locked" : "unlocked");
        }

        private void SetSafetyMode(string mode)
        {
            if (mode == SafetyMode)
                return;
            SafetyMode = mode;
            Device.Publish("", "SafetyModeStatus", "-modestat " + mode);
        }

        private static Reply Code(uint hr)
        {
            return new Reply(hr, "");
        }

        public override Reply Handle(Request r)
        {
            if (r.Url != "")
                return null;
            SafetyDrive drive;
            switch (r.Op + " " + r.Property)
            {
                case "SET LockOPModePinCode": return PinCodeLock(r, true);
                case "SET UnlockOPModePinCode": return PinCodeLock(r, false);
                case "GET OPModePinCodeLockState":
                case "SUB OPModePinCodeLockState": return Reply.Ok(LockState());
                case "GET SafetyModeStatus":
                case "SUB SafetyModeStatus": return Reply.Ok("-modestat " + SafetyMode);
                case "SET ScorchSafetyMode":
                    string mode = r.Arg("Mode");
                    if (mode != "active" && mode != "commissioning" && mode != "service")
                        return Reply.Error();
                    SetSafetyMode(mode);
                    return Reply.Ok();
                case "GET ScorchConfigStatus": return Reply.Ok("-confstatus " + ConfigStatus);
                case "GET ScorchLoadOperationStatus": return Reply.Ok("-loadstatus " + LoadStatus);
                case "SET ScorchLoadSupervConfig": return Code(Load(r.Arg("File") ?? ""));
                case "SET ScorchReconfigure": return Code(Hash(ConfigFile) == Checksum ? Reply.S_OK : Load(ConfigFile));
                case "SET ResetSafetyController":
                    Locked = false;
                    LockDate = LockedBy = "";
                    SetSafetyMode("active");
                    return Code(Load(FactoryFile));
                case "SET LockSupervConfig":
                    Locked = true;
                    LockDate = Now();
                    LockedBy = r.Arg("Name") ?? "";
                    return Reply.Ok();
                case "SET ScorchUnlockSuperv":
                    Locked = false;
                    LockDate = LockedBy = "";
                    return Reply.Ok();
                case "SET SafetyConfValidated":
                    Validated = true;
                    ValidationDate = Now();
                    ValidatedBy = r.Arg("Name") ?? "";
                    return Reply.Ok();
                case "SET ScorchNotValidated":
                    Validated = false;
                    ValidationDate = ValidatedBy = "";
                    return Reply.Ok();
                case "GET SafetyConf": return Reply.Ok(Info());
                case "SET ScorchSyncSoftware":
                    if (!Drives.TryGetValue(int.Parse(r.Arg("driver_module") ?? "0"), out drive))
                        return Reply.Error();
                    drive.Synchronized = true;
                    return Reply.Ok();
                case "GET ScorchViolationInfo":
                    int index = int.Parse(r.Arg("driver_module") ?? "0");
                    if (!Drives.TryGetValue(index, out drive))
                        return Reply.Error();
                    return Reply.Ok((r.Arg("last_violation") == "1" ? drive.Last : drive.Current).Format(index, drive.Synchronized));
            }
            return null;
        }
    }
}
