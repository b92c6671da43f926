// Stand-in for an IRC5 paint robot controller: user authorization (UAS), logon and logoff.
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Xml;

namespace VirtualController
{
    /// <summary>
    /// What a logon told about its client: application, location and alias.
    /// </summary>
    public class Logon
    {
        public string Application;
        public string Location;
        public string Alias;
    }

    /// <summary>
    /// The users (%SYSTEM%/INTERNAL/uas_users.xml on the disk: the system's grants, each user with its grants and
    /// application grants) and their logons: each logon gets a new Uid. The application grants' configuration is
    /// %SYSTEM%/INTERNAL/uas_appgrants.xml. It holds no groups.
    /// </summary>
    public class UasPart : Part
    {
        public const uint E_UAS_REJECT = 0xC0048415;

        /// <summary>The key of the UASConfig encryption: 27 bytes, each XORed onto the data.</summary>
        private static readonly byte[] Key = new byte[] { 3, 17, 7, 25, 2, 29, 11, 5, 23, 13, 19, 1, 31, 9, 14, 4, 27, 6, 18, 12, 21, 8, 26, 16, 20, 10, 28 };

        private int _nextUid = 41;
        private readonly ConditionalWeakTable<Session, Logon> _logons = new ConditionalWeakTable<Session, Logon>();

        public UasPart(Device device) : base(device)
        {
        }

        public string UsersFile
        {
            get { return Device.Disk(Device.Part<SystemPart>().SystemFolder + "/INTERNAL/uas_users.xml"); }
        }

        public string AppGrantsFile
        {
            get { return Device.Disk(Device.Part<SystemPart>().SystemFolder + "/INTERNAL/uas_appgrants.xml"); }
        }

        private XmlDocument Users()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(UsersFile);
            return doc;
        }

        /// <summary>The user's element, or null.</summary>
        private XmlElement User(XmlDocument doc, string user)
        {
            foreach (XmlElement e in doc.SelectNodes("/UserList/User"))
                if (e.GetAttribute("name") == user)
                    return e;
            return null;
        }

        /// <summary>The password of an enabled user, or null.</summary>
        public string Password(string user)
        {
            XmlElement e = User(Users(), user);
            return e != null && e.GetAttribute("enabled") == "true" ? e.GetAttribute("password") : null;
        }

        /// <summary>What the logon of the session told: -app "..." -loc "..." -alias "..." (alias: the user if none).</summary>
        public string LogonText(Session session)
        {
            Logon logon;
            if (!_logons.TryGetValue(session, out logon))
                logon = new Logon { Application = "", Location = "", Alias = "" };
            return string.Format("-app \"{0}\" -loc \"{1}\" -alias \"{2}\"", logon.Application, logon.Location,
                string.IsNullOrEmpty(logon.Alias) ? session.User : logon.Alias);
        }

        /// <summary>The grants of the users file's element: Grant names and ApplicationGrant key/value pairs, as XML.</summary>
        private static string Grants(XmlElement element)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlElement g in element.SelectNodes("Grant"))
                sb.AppendFormat("<Grant name=\"{0}\"/>", SecurityElement.Escape(g.GetAttribute("name")));
            foreach (XmlElement g in element.SelectNodes("ApplicationGrant"))
                sb.AppendFormat("<ApplicationGrant key=\"{0}\" value=\"{1}\"/>", SecurityElement.Escape(g.GetAttribute("key")), SecurityElement.Escape(g.GetAttribute("value")));
            return sb.ToString();
        }

        /// <summary>A part of the UAS configuration as UASConfig sends it: "-l len -k 27 -x " and the encrypted data.</summary>
        private string Config(string xml)
        {
            StringBuilder sb = new StringBuilder("\u0001\u00AA\u00EF\u00BB");
            foreach (byte k in Key)
                sb.Append((char)k);
            for (int i = 0; i < xml.Length; i++)
                sb.Append((char)(xml[i] ^ Key[i % Key.Length]));
            return "-l " + sb.Length + " -k " + Key.Length + " -x " + sb;
        }

        /// <summary>Decodes a password as the library encodes it: "NN;" then each character shifted by 1, 2, 3, 1, ...</summary>
        public static string Decode(string encoded)
        {
            int semi = encoded.IndexOf(';');
            int n = int.Parse(encoded.Substring(0, semi));
            string s = encoded.Substring(semi + 1);
            char[] plain = new char[s.Length];
            for (int i = 0; i < s.Length; i++)
                plain[i] = i < n ? (char)(s[i] - (1 + i % 3)) : s[i];
            return new string(plain);
        }

        /// <summary>The session whose logon has this Uid, or null.</summary>
        public Session Logged(int uid)
        {
            foreach (Session session in Device.Sessions)
                if (session.Uid == uid && uid != 0)
                    return session;
            return null;
        }

        public override Reply Handle(Request r)
        {
            if (r.Url != "")
                return null;
            if (r.Is("GET", "", "UASUsers"))
            {
                StringBuilder sb = new StringBuilder("<UserList>");
                foreach (XmlElement e in Users().SelectNodes("/UserList/User"))
                    sb.AppendFormat("<User name=\"{0}\" enabled=\"{1}\"/>", SecurityElement.Escape(e.GetAttribute("name")), e.GetAttribute("enabled"));
                return Reply.Ok(sb.Append("</UserList>").ToString());
            }
            if (r.Is("GET", "", "UASGrants"))
            {
                StringBuilder sb = new StringBuilder("<UAS_Grants>");
                foreach (XmlElement g in Users().SelectNodes("/UserList/Grants/Grant"))
                    sb.AppendFormat("<Grant name=\"{0}\"/>", SecurityElement.Escape(g.GetAttribute("name")));
                XmlDocument appGrants = new XmlDocument();
                appGrants.Load(AppGrantsFile);
                foreach (XmlElement g in appGrants.SelectNodes("//*[local-name()='ApplicationGrant']"))
                    sb.AppendFormat("<ApplicationGrant key=\"{0}\" value=\"\"/>", SecurityElement.Escape(g.GetAttribute("key")));
                return Reply.Ok(sb.Append("</UAS_Grants>").ToString());
            }
            if (r.Is("GET", "", "UserGrants"))
            {
                XmlElement user = r.Session.Uid == 0 ? null : User(Users(), r.Session.User);
                if (user == null)
                    return Reply.Error(E_UAS_REJECT);
                return Reply.Ok("<UserGrants>" + Grants(user) + "</UserGrants>");
            }
            if (r.Op == "GET" && r.Property.StartsWith("UASConfig", StringComparison.OrdinalIgnoreCase))
            {
                switch ((Request.Option(r.Property, "Part") ?? "").ToUpperInvariant())
                {
                    case "APPGRANTS": return Reply.Ok(Config(File.ReadAllText(AppGrantsFile)));
                    case "USERS": return Reply.Ok(Config(File.ReadAllText(UsersFile)));
                    case "GRANTS": return Reply.Ok(Config(Users().SelectSingleNode("/UserList/Grants").OuterXml));
                    case "GROUPS":
                    // Groups are always empty in this stub, whereas the UAS configuration of a
                    // real controller holds user groups.
                    case "GROUPSTEMPLATE": return Reply.Ok(Config("<Groups/>"));
                    default: return Reply.Error(Reply.E_NOTIMPL);
                }
            }
            if (r.Is("SET", "", "LogonUser"))
            {
                string user = r.Arg("name");
                string password = Password(user);
                if (password == null || password != Decode(r.Arg("pwd")))
                    return Reply.Error(E_UAS_REJECT);
                r.Session.Uid = ++_nextUid;
                r.Session.User = user;
                r.Session.Locale = r.Arg("locale");
                _logons.AddOrUpdate(r.Session, new Logon { Application = r.Arg("app"), Location = r.Arg("loc"), Alias = r.Arg("alias") });
                Device.Part<ElogPart>().Write(ElogPart.User, 1, "State Change", null, user);
                return Reply.Ok("-Uid " + r.Session.Uid);
            }
            if (r.Is("SET", "", "LogoffUser"))
            {
                if (r.Arg("Uid") != r.Session.Uid.ToString())
                    return Reply.Error(E_UAS_REJECT);
                r.Session.Uid = 0;
                r.Session.User = null;
                return Reply.Ok();
            }
            return null;
        }
    }
}
