// Stand-in for an IRC5 paint robot controller: the configuration database, kept as .cfg text files on its disk.
using System.Text;
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// One instance of a configuration type: its attributes in order, and its public id.
    /// </summary>
    public class CfgInstance
    {
        public int Id;
        public readonly List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();

        /// <summary>The value of an attribute ("" for a flag such as -MotionTask), or null.</summary>
        public string this[string key]
        {
            get
            {
                foreach (KeyValuePair<string, string> a in Attributes)
                    if (string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase))
                        return a.Value;
                return null;
            }
            set
            {
                for (int i = 0; i < Attributes.Count; i++)
                    if (string.Equals(Attributes[i].Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        Attributes[i] = new KeyValuePair<string, string>(Attributes[i].Key, value);
                        return;
                    }
                Attributes.Add(new KeyValuePair<string, string>(key, value));
            }
        }

        public string Name
        {
            get { return this["Name"]; }
        }
    }

    /// <summary>
    /// The configuration domains (EIO, MMC, SYS, MOC, ...): %SYSTEM%/SYSPAR/&lt;domain&gt;.cfg on the disk.
    /// Each domain is read from its file when asked for and written back when an attribute is set.
    /// </summary>
    public class CfgPart : Part
    {
        private int _nextId = 0x100;

        public CfgPart(Device device) : base(device)
        {
        }

        public string Folder
        {
            get { return Device.Disk(Device.Part<SystemPart>().SystemFolder + "/SYSPAR"); }
        }

        public IList<string> Domains
        {
            get
            {
                List<string> domains = new List<string>();
                foreach (string file in Directory.GetFiles(Folder, "*.cfg"))
                    domains.Add(Path.GetFileNameWithoutExtension(file));
                domains.Sort(StringComparer.Ordinal);
                return domains;
            }
        }

        public bool HasDomain(string domain)
        {
            return File.Exists(Path.Combine(Folder, domain + ".cfg"));
        }

        /// <summary>The types of a domain in file order, each with its instances.</summary>
        public List<KeyValuePair<string, List<CfgInstance>>> Read(string domain, out string header)
        {
            string text = File.ReadAllText(Path.Combine(Folder, domain + ".cfg")).Replace("\r", "").Replace("\\\n", " ");
            List<KeyValuePair<string, List<CfgInstance>>> types = new List<KeyValuePair<string, List<CfgInstance>>>();
            string[] lines = text.Split('\n');
            header = lines[0];
            List<CfgInstance> instances = null;
            CfgInstance instance = null;
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    instance = null;
                    continue;
                }
                Match type = Regex.Match(line, @"^(\w+):$");
                if (type.Success)
                {
                    instances = new List<CfgInstance>();
                    types.Add(new KeyValuePair<string, List<CfgInstance>>(type.Groups[1].Value, instances));
                    instance = null;
                    continue;
                }
                if (instance == null)
                {
                    instance = new CfgInstance();
                    instances.Add(instance);
                }
                foreach (Match m in Regex.Matches(line, @"-(?<k>\w+)(?:\s+(?:""(?<v>[^""]*)""|(?<v>(?!-\D)[^\s""]+)))?"))
                {
                    if (m.Groups["k"].Value == "_public_id_")
                        instance.Id = Convert.ToInt32(m.Groups["v"].Value, 16);
                    else
                        instance[m.Groups["k"].Value] = m.Groups["v"].Value;
                }
            }
            bool numbered = false;
            foreach (KeyValuePair<string, List<CfgInstance>> t in types)
                foreach (CfgInstance c in t.Value)
                    if (c.Id == 0)
                    {
                        c.Id = _nextId++;
                        numbered = true;
                    }
            if (numbered)
                File.WriteAllText(Path.Combine(Folder, domain + ".cfg"), Render(types, header));
            return types;
        }

        /// <summary>The instances of a type of a domain (empty if there is none).</summary>
        public List<CfgInstance> Instances(string domain, string type)
        {
            string header;
            foreach (KeyValuePair<string, List<CfgInstance>> t in Read(domain, out header))
                if (string.Equals(t.Key, type, StringComparison.OrdinalIgnoreCase))
                    return t.Value;
            return new List<CfgInstance>();
        }

        /// <summary>The domain as .cfg text, every instance with its public id.</summary>
        public string Text(string domain)
        {
            string header;
            List<KeyValuePair<string, List<CfgInstance>>> types = Read(domain, out header);
            return Render(types, header);
        }

        private static string Render(List<KeyValuePair<string, List<CfgInstance>>> types, string header)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(header).Append('\n');
            foreach (KeyValuePair<string, List<CfgInstance>> t in types)
            {
                sb.Append("#\n").Append(t.Key).Append(":\n");
                foreach (CfgInstance c in t.Value)
                {
                    sb.Append("\n     ");
                    foreach (KeyValuePair<string, string> a in c.Attributes)
                    {
                        sb.Append(" -").Append(a.Key);
                        if (a.Value.Length > 0)
                            sb.Append(" \"").Append(a.Value).Append('"');
                    }
                    sb.Append(" -_public_id_ ").Append(c.Id.ToString("X")).Append('\n');
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>Sets an attribute of the instance with this public id and writes the domain back to its file.</summary>
        public bool Set(string domain, string type, int id, string attribute, string value)
        {
            string header;
            List<KeyValuePair<string, List<CfgInstance>>> types = Read(domain, out header);
            foreach (KeyValuePair<string, List<CfgInstance>> t in types)
                if (string.Equals(t.Key, type, StringComparison.OrdinalIgnoreCase))
                    foreach (CfgInstance c in t.Value)
                        if (c.Id == id)
                        {
                            c[attribute] = value;
                            File.WriteAllText(Path.Combine(Folder, domain + ".cfg"), Render(types, header));
                            return true;
                        }
            return false;
        }

        /// <summary>
        /// Childs on CONFIG (the domains, GetArray format), SaveAs on CONFIG/&lt;domain&gt; (writes the domain's text
        /// to the file named), Attribute Get/Set on CONFIG/&lt;domain&gt;/&lt;type&gt; by the decimal public id.
        /// </summary>
        public override Reply Handle(Request r)
        {
            string[] path = r.Url.Split('/');
            if (path[0] != "CONFIG")
                return null;
            if (path.Length == 1 && r.Is("GET", "CONFIG", "Childs"))
            {
                IList<string> domains = Domains;
                int mark = Math.Clamp(int.Parse(r.Arg("mark") ?? "0"), 0, domains.Count);
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("-noelts,all,mark,cc {0},1,{1},0", domains.Count - mark, domains.Count);
                for (int i = mark; i < domains.Count; i++)
                    sb.Append('\t').Append(domains[i]).Append(";CfgD");
                return Reply.Ok(sb.ToString());
            }
            if (path.Length == 2 && r.Op == "GET" && r.Property == "SaveAs")
            {
                string file = r.Arg("File");
                if (!HasDomain(path[1]) || string.IsNullOrEmpty(file))
                    return Reply.Error();
                File.WriteAllText(Device.Disk(file), Text(path[1]), Encoding.Latin1);
                return Reply.Ok();
            }
            if (path.Length == 3 && r.Property == "Attribute" && (r.Op == "GET" || r.Op == "SET"))
            {
                if (!HasDomain(path[1]))
                    return Reply.Error();
                List<CfgInstance> instances = Instances(path[1], path[2]);
                string attribute = r.Arg("Attribute") ?? "";
                int id;
                CfgInstance instance = int.TryParse(r.Arg("Instance"), out id) ? instances.Find(c => c.Id == id) : null;
                if (instance == null || !instances.Exists(c => c[attribute] != null))
                    return Reply.Error();
                if (r.Op == "GET")
                    return Reply.Ok("-Value " + (instance[attribute] ?? ""));
                string value = r.Arg("Value");
                if (value == null)
                    return Reply.Error();
                Set(path[1], path[2], id, attribute, value);
                return Reply.Ok();
            }
            return null;
        }
    }
}
