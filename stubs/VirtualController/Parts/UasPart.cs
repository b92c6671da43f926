// Stand-in for an IRC5 paint robot controller: user authorization (UAS), logon and logoff.
using System.Xml;

namespace VirtualController
{
    /// <summary>
    /// The users (%SYSTEM%/INTERNAL/uas_users.xml on the disk) and their logons: each logon gets a new Uid.
    /// </summary>
    public class UasPart : Part
    {
        public const uint E_UAS_REJECT = 0xC0048415;

        private int _nextUid = 41;

        public UasPart(Device device) : base(device)
        {
        }

        public string UsersFile
        {
            get { return Device.Disk(Device.Part<SystemPart>().SystemFolder + "/INTERNAL/uas_users.xml"); }
        }

        /// <summary>The password of an enabled user, or null.</summary>
        public string Password(string user)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(UsersFile);
            foreach (XmlElement e in doc.SelectNodes("/UserList/User"))
                if (e.GetAttribute("name") == user && e.GetAttribute("enabled") == "true")
                    return e.GetAttribute("password");
            return null;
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
            if (r.Is("SET", "", "LogonUser"))
            {
                string user = r.Arg("name");
                string password = Password(user);
                if (password == null || password != Decode(r.Arg("pwd")))
                    return Reply.Error(E_UAS_REJECT);
                r.Session.Uid = ++_nextUid;
                r.Session.User = user;
                r.Session.Locale = r.Arg("locale");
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
