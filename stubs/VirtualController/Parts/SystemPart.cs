// Stand-in for an IRC5 paint robot controller: identity, system info, environment, storage devices, state, mode, speed, restart.
using System.Xml.Linq;

namespace VirtualController
{
    /// <summary>
    /// The controller itself: who it is, its environment variables, its storage devices, its state and its mode.
    /// </summary>
    public class SystemPart : Part
    {
        public string ControllerName = "PaintCtrl";
        public string ControllerId = "14-12345";
        public string SystemName = "PaintSys";
        public string Guid = "{6A7E3C52-1B2D-4F8A-9C11-2E0B5D7A4F01}";
        public string ReleaseName = "RobotWare_6.15.03.00";
        public int Major = 6;
        public int Minor = 15;
        public string Mac = "00:0c:29:ab:cd:ef";
        public string FtpUser = "rapi";
        public string FtpPassword = "robapi123";
        public string Language = "en";

        /// <summary>The controller state as RCP names it: STAND_BY (motors off), RUN (motors on), INIT, ...</summary>
        public string State = "STAND_BY";

        /// <summary>The operating mode as RCP names it: AUTO, MANR, MANF, AUTO_CH, MANF_CH, INIT.</summary>
        public string Mode = "MANR";

        /// <summary>The speed override in percent (0..100).</summary>
        public int SpeedRatio = 100;

        /// <summary>The energy state as RCP names it: notpaused, paused, blocked, resuming, pausing.</summary>
        public string EnergyState = "notpaused";

        public string Submask = "255.0.0.0";
        public string Gateway = "0.0.0.0";

        /// <summary>The auto conditions ("SpeedOvr;1;17": name, acknowledgeable, id) not yet acknowledged.</summary>
        public readonly List<string> AutoConditions = new List<string>();
        private int _nextCondition;

        public SystemPart(Device device) : base(device)
        {
        }

        public string Release
        {
            get { return "/hd0a/" + ReleaseName; }
        }

        public string SystemFolder
        {
            get { return "/hd0a/" + SystemName; }
        }

        public string NetscanLine()
        {
            return string.Format("Netscan;{0};{1};1:{0};2:{1};3:{2};4:{3};5:{4};7:{5};8:{6};9:{7};b:{8}",
                ControllerName, ControllerId, SystemName, Guid, Release, Major, Minor, Mac, Device.RcpPort);
        }

        /// <summary>The value of an environment variable, or null.</summary>
        public string Environment(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HOME": return SystemFolder + "/HOME";
                case "TEMP": return SystemFolder + "/TEMP";
                case "SYSTEM": return SystemFolder;
                case "RELEASE": return Release;
                case "LANGUAGE": return Language;
                default: return null;
            }
        }

        /// <summary>Sets the state and pushes it to the State subscribers.</summary>
        public void SetState(string state)
        {
            if (state != State)
                Device.Part<ElogPart>().Write(ElogPart.System, 10, "State Change", null, state);
            State = state;
            Device.Publish("", "State", state);
        }

        /// <summary>Sets the mode (with its "\0-auto_ch ..." part, if any) and pushes it to the Mode subscribers.</summary>
        public void SetMode(string mode)
        {
            Mode = mode;
            Device.Publish("", "Mode", mode);
        }

        public bool MotorsOn
        {
            get { return State == "RUN" || State == "POWER_ON"; }
        }

        /// <summary>The mode token without its conditions: AUTO, AUTO_CH, MANR, ...</summary>
        public string ModeToken
        {
            get { return Mode.Split('\0')[0]; }
        }

        /// <summary>
        /// The key switch turns to AUTO, MANR or MANF. AUTO and MANF wait for an acknowledgement (AUTO_CH, MANF_CH);
        /// AUTO asks for the auto conditions that the controller's state gives.
        /// </summary>
        public void ChangeMode(string mode)
        {
            if (ModeToken.Replace("_CH", "") == mode)
                return;
            Device.Part<ElogPart>().Write(ElogPart.Operational, 17, "State Change", null, mode);
            AutoConditions.Clear();
            if (mode == "AUTO" && SpeedRatio < 100)
                AutoConditions.Add("SpeedOvr;1;" + ++_nextCondition);
            if (mode == "MANR")
                SetMode(mode);
            else if (mode == "MANF")
                SetMode("MANF_CH");
            else
                PublishAutoChange();
        }

        private void PublishAutoChange()
        {
            string conditions = "";
            foreach (string c in AutoConditions)
                conditions += "\t" + c;
            SetMode("AUTO_CH\0-auto_ch 1 -noelts " + AutoConditions.Count + conditions);
        }

        /// <summary>Resets (SpeedOvr: the speed goes to 100 %) or keeps the condition with this id.</summary>
        private bool AcknowledgeCondition(string ack, string id)
        {
            string condition = AutoConditions.Find(c => c.EndsWith(";" + id));
            if (condition == null || ModeToken != "AUTO_CH" || (ack != "Reset" && ack != "Keep"))
                return false;
            AutoConditions.Remove(condition);
            if (ack == "Reset" && condition.StartsWith("SpeedOvr;"))
                SetSpeedRatio(100);
            PublishAutoChange();
            return true;
        }

        public void SetSpeedRatio(int ratio)
        {
            SpeedRatio = ratio;
            Device.Publish("", "SpeedAdjust", ratio.ToString());
        }

        /// <summary>Restarts the controller (mode WARM, COLD, P_START, ...): the state passes through INIT to motors off.</summary>
        public void Restart(string mode)
        {
            Device.Part<ElogPart>().Write(ElogPart.System, 1, "State Change", null, mode);
            // The state passes through INIT to STAND_BY at once and sessions stay connected,
            // unlike a real controller, which reboots on a restart and drops its connections
            // meanwhile.
            SetState("INIT");
            SetState("STAND_BY");
        }

        /// <summary>The VersionInfo XML of the system (INTERNAL/system.xml) or of the release (release.xml).</summary>
        public string VersionInfo(string type)
        {
            string path = type == "Release" ? Release + "/release.xml" : SystemFolder + "/INTERNAL/system.xml";
            return File.ReadAllText(Device.Disk(path));
        }

        /// <summary>Whether an option (or sub-option) of the system has this description.</summary>
        public bool IsOptionPresent(string option)
        {
            foreach (XElement e in XDocument.Parse(VersionInfo("System")).Descendants())
                if ((e.Name == "Option" || e.Name == "SubOption") && string.Equals((string)e.Attribute("descr"), option, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>The systems on the disk: the folders of /hd0a that hold INTERNAL/system.xml.</summary>
        private List<string> Systems()
        {
            List<string> systems = new List<string>();
            foreach (string dir in Directory.GetDirectories(Device.Disk("/hd0a")))
                if (File.Exists(Path.Combine(dir, "INTERNAL", "system.xml")))
                    systems.Add(Path.GetFileName(dir));
            systems.Sort(StringComparer.Ordinal);
            return systems;
        }

        public override Reply Handle(Request r)
        {
            if (r.Url == "DHROOT" && r.Property == "EnvironmentVar")
            {
                string value = Environment(r.Args);
                return value == null ? Reply.Error(Reply.E_INVALIDARG) : Reply.Ok(value);
            }
            if (r.Url != "")
                return null;
            switch (r.Op + " " + r.Property)
            {
                case "GET VersionName": return Reply.Ok("-Name " + ReleaseName.Substring(ReleaseName.IndexOf('_') + 1));
                case "GET SystemName": return Reply.Ok("-Name " + SystemName);
                case "GET CtrlID": return Reply.Ok("-ID \"" + ControllerId + "\"");
                case "GET CtrlName": return Reply.Ok("-Name \"" + ControllerName + "\"");
                case "GET RobAPIPwd": return Reply.Ok(string.Format("-name {0} -pwd {1} -msgl 1024 -psup 1 -msgm 64", FtpUser, FtpPassword));
                case "GET StorageDevice": return Reply.Ok(StorageDevices());
                case "GET State":
                case "SUB State": return Reply.Ok(State);
                case "GET Mode":
                case "SUB Mode": return Reply.Ok(Mode);
                case "GET SysEnergyState":
                case "SUB SysEnergyStateSub": return Reply.Ok("-sysenergy " + EnergyState);
                case "GET VersionInfo":
                    string type = r.Arg("Type");
                    return type == "System" || type == "Release" ? Reply.Ok(VersionInfo(type)) : Reply.Error();
                case "GET IsOptionPresent": return Reply.Ok("-OptionPresent " + (IsOptionPresent(r.Arg("Option")) ? 1 : 0));
                case "GET SystemList":
                    List<string> systems = Systems();
                    return Reply.Ok("-noofelements " + systems.Count + " -names " + string.Join(",", systems));
                case "GET LANAdaptorInfo":
                    return Reply.Ok(string.Format("-Address {0} -Submask {1} -Gateway {2} -Mac {3}", Device.Host, Submask, Gateway, Mac));
                case "GET SpeedAdjust":
                case "SUB SpeedAdjust": return Reply.Ok(SpeedRatio.ToString());
                case "SET SpeedAdjust":
                    int ratio;
                    if (!int.TryParse(r.Arg("Value"), out ratio) || ratio < 0 || ratio > 100)
                        return Reply.Error();
                    SetSpeedRatio(ratio);
                    return Reply.Ok();
                case "SET Ack":
                    if (ModeToken != r.Args + "_CH")
                        return Reply.Error(Reply.E_REJECT);
                    AutoConditions.Clear();
                    SetMode(r.Args);
                    return Reply.Ok();
                case "SET AutoCondAck":
                    return AcknowledgeCondition(r.Arg("AutoCondAck"), r.Arg("ID")) ? Reply.Ok() : Reply.Error();
                case "SET Restart":
                    if (Array.IndexOf(new[] { "B_START", "COLD", "I_START", "P_START", "S_START", "WARM", "X_START" }, r.Args) < 0)
                        return Reply.Error();
                    if (Device.Part<BackupPart>().Running)
                        return Reply.Error(Reply.E_REJECT);
                    Restart(r.Args);
                    return Reply.Ok();
                case "SET StateUsingKeyLess":
                    if (r.Args != "RUN" && r.Args != "STAND_BY")
                        return Reply.Error();
                    SetState(r.Args);
                    return Reply.Ok();
                case "SET Language": Language = r.Arg("Language"); return Reply.Ok();
                case "SET OPMode":
                    string mode = (r.Arg("opmode") ?? "").ToUpperInvariant();
                    if (mode != "AUTO" && mode != "MANR" && mode != "MANF")
                        return Reply.Error();
                    ChangeMode(mode);
                    return Reply.Ok();
            }
            return null;
        }

        private string StorageDevices()
        {
            List<string> devices = new List<string>();
            foreach (string dir in Directory.GetDirectories(Device.Root))
                devices.Add("/" + Path.GetFileName(dir) + "/;Fixed;1;0");
            return "-noelts " + devices.Count + "\t" + string.Join("\t", devices);
        }
    }
}
