// Stand-in for an IRC5 paint robot controller: identity, environment, storage devices, controller state and mode.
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
                    SetMode(mode);
                    Device.Part<ElogPart>().Write(ElogPart.Operational, 17, "State Change", "", mode);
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
