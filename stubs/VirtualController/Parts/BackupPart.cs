// Stand-in for an IRC5 paint robot controller: backup, restore and system diagnostics.
using System.Text;

namespace VirtualController
{
    /// <summary>
    /// Backup copies the system's HOME, RAPID and SYSPAR folders (with a BACKINFO folder) into a folder on a storage
    /// device, with each task's modules as loaded in RAPID/&lt;task&gt;; restore puts them back and loads those modules.
    /// Backup and diagnostics take a while and run in the background.
    /// </summary>
    public class BackupPart : Part
    {
        /// <summary>How long a backup or a diagnostics run takes, in milliseconds.</summary>
        public int Duration = 500;

        private static readonly string[] Folders = { "HOME", "RAPID", "SYSPAR" };
        private const uint DiagnosticsRunning = 0x00048002;

        private string _backup;
        private bool _diagnostics;
        private int _sequence;

        public BackupPart(Device device) : base(device)
        {
        }

        public bool Running
        {
            get { return _backup != null; }
        }

        public override Reply Handle(Request r)
        {
            if (r.Url != "")
                return null;
            switch (r.Op + " " + r.Property)
            {
                case "SET Backup":
                    if (Running)
                        return Reply.Error(Reply.E_REJECT);
                    string path = r.Arg("Path") ?? "";
                    _backup = path;
                    Task.Delay(Duration).ContinueWith(t => FinishBackup(path));
                    return Reply.Ok();
                case "GET GetBackupState": return Reply.Ok("-BackupState " + (Running ? "InProgress" : "None"));
                case "SUB BackupSub": return null;
                case "SET Restore":
                    int include, ignore;
                    int.TryParse(r.Arg("Include"), out include);
                    int.TryParse(r.Arg("Ignore"), out ignore);
                    return Restore(r.Arg("Path"), include, ignore, r.Arg("DeleteDir") == "1");
                case "SET SystemDiagnostics":
                    string file = OnDevice(r.Arg("Path"));
                    if (file == null || _diagnostics || Directory.Exists(file))
                        return Reply.Error();
                    _diagnostics = true;
                    Task.Delay(Duration).ContinueWith(t => FinishDiagnostics(file));
                    return Reply.Ok();
                case "GET SystemDiagnostics": return Reply.Ok("-pstatus " + (_diagnostics ? DiagnosticsRunning : Reply.S_OK));
            }
            return null;
        }

        /// <summary>The local path of a path below a storage device of the disk ("/hd0a/..."), or null.</summary>
        private string OnDevice(string path)
        {
            string[] segments = (path ?? "").Replace('\\', '/').Trim('/').Split('/');
            if (segments.Length < 2 || Array.IndexOf(segments, "..") >= 0 || !Directory.Exists(Device.Disk("/" + segments[0])))
                return null;
            return Device.Disk(path);
        }

        private void FinishBackup(string path)
        {
            lock (Device.Sync)
            {
                bool ok = WriteBackup(path);
                _backup = null;
                Device.Part<ElogPart>().Write(ElogPart.System, ok ? 31 : 32, ok ? "State Change" : "Error", null, path);
                Device.Publish("", "BackupSub", "-BackupEvent " + (ok ? "Finished" : "Error") + " -SeqNo " + ++_sequence);
            }
        }

        private bool WriteBackup(string path)
        {
            string target = OnDevice(path);
            if (target == null || File.Exists(target))
                return false;
            SystemPart system = Device.Part<SystemPart>();
            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            foreach (string folder in Folders)
            {
                string from = Device.Disk(system.SystemFolder + "/" + folder);
                if (Directory.Exists(from))
                    foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                        files.Add(new KeyValuePair<string, string>(file, Path.Combine(target, folder, Path.GetRelativePath(from, file))));
            }
            try
            {
                Directory.CreateDirectory(Path.Combine(target, "BACKINFO"));
                File.WriteAllText(Path.Combine(target, "BACKINFO", "backinfo.txt"), string.Format(">>SYSTEM_ID:\n{0}\n>>SYSTEM_GUID:\n{1}\n>>PRODUCTS_ID:\n{2}\n",
                    system.SystemName, system.Guid, system.ReleaseName));
                foreach (KeyValuePair<string, string> file in files)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file.Value));
                    File.Copy(file.Key, file.Value, true);
                }
                Device.Part<RapidPart>().Backup(Path.Combine(target, "RAPID"));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Puts back the configuration (include bit 1: SYSPAR) and the modules (bit 2: HOME, RAPID) of a backup and
        /// restarts. A backup of another system is refused unless ignore has bit 1 (SystemId).
        /// </summary>
        private Reply Restore(string path, int include, int ignore, bool deleteDirectory)
        {
            if (Running)
                return Reply.Error(Reply.E_REJECT);
            string source = OnDevice(path);
            string info = source == null ? null : Path.Combine(source, "BACKINFO", "backinfo.txt");
            if (info == null || !File.Exists(info))
                return Reply.Error();
            SystemPart system = Device.Part<SystemPart>();
            List<string> lines = new List<string>(File.ReadAllLines(info));
            int id = lines.IndexOf(">>SYSTEM_ID:");
            if ((ignore & 1) == 0 && (id < 0 || id + 1 >= lines.Count || lines[id + 1] != system.SystemName))
                return Reply.Error(Reply.E_REJECT);
            foreach (string folder in Folders)
                if ((include & (folder == "SYSPAR" ? 1 : 2)) != 0 && Directory.Exists(Path.Combine(source, folder)))
                {
                    string to = Device.Disk(system.SystemFolder + "/" + folder);
                    if (Directory.Exists(to))
                        Directory.Delete(to, true);
                    Device.CopyDirectory(Path.Combine(source, folder), to);
                    if (folder == "RAPID")
                        Device.Part<RapidPart>().Restore(system.SystemFolder + "/RAPID");
                }
            if (deleteDirectory)
                Directory.Delete(source, true);
            system.Restart("WARM");
            return Reply.Ok();
        }

        private void FinishDiagnostics(string file)
        {
            lock (Device.Sync)
            {
                SystemPart system = Device.Part<SystemPart>();
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Controller {0} ({1}), system {2}, {3}\n", system.ControllerName, system.ControllerId, system.SystemName, system.ReleaseName);
                sb.AppendFormat("State {0}, mode {1}, speed {2} %, time_t {3}\n", system.State, system.ModeToken, system.SpeedRatio, Device.Part<ClockPart>().Now);
                sb.Append("Event log:\n");
                foreach (ElogEntry e in Device.Part<ElogPart>().Entries)
                    sb.AppendFormat("{0} {1}:{2} {3} {4}\n", e.Sequence, e.Domain, e.Number, e.Type, string.Join(";", e.Params ?? new string[0]));
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, sb.ToString());
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    Console.Error.WriteLine("virtual controller: diagnostics not written: {0}", ex.Message);
                }
                _diagnostics = false;
            }
        }
    }
}
