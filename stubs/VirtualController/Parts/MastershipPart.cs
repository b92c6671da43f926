// Stand-in for an IRC5 paint robot controller: mastership of the CFG, RAPID and MOTION domains.
namespace VirtualController
{
    /// <summary>
    /// One master per domain, held by a logged-on Uid until it releases it or its session ends.
    /// </summary>
    public class MastershipPart : Part
    {
        public const uint E_RESOURCE_NOT_HELD = 0xC0048408;
        public const uint E_RESOURCE_ALREADY_HELD = 0xC0048410;

        private readonly Dictionary<string, int> _masters = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public MastershipPart(Device device) : base(device)
        {
        }

        /// <summary>The session that holds the domain, or null.</summary>
        public Session Master(string domain)
        {
            int uid;
            if (!_masters.TryGetValue(domain, out uid))
                return null;
            Session session = Device.Part<UasPart>().Logged(uid);
            if (session == null)
                _masters.Remove(domain);
            return session;
        }

        public bool IsMaster(string domain, Session session)
        {
            return Master(domain) == session;
        }

        /// <summary>Who holds the domain; with logon: also what the holder's logon told.</summary>
        private string Status(string domain, bool logon = false)
        {
            Session master = Master(domain);
            if (master == null)
                return "-Status NoMaster";
            return string.Format("-Status {0} -Uid {1}{2}", master.Locale == "Local" ? "HeldLocal" : "HeldRemote", master.Uid,
                logon ? " " + Device.Part<UasPart>().LogonText(master) : "");
        }

        private void Changed(string domain)
        {
            Device.Publish(null, "CurrentMasterUid", Status(domain),
                s => string.Equals(Request.Option(s.Argument, "Domain"), domain, StringComparison.OrdinalIgnoreCase));
        }

        public override Reply Handle(Request r)
        {
            string domain = r.Arg("Domain");
            if (r.Is("SUB", r.Url, "CurrentMasterUid") || r.Is("GET", "", "CurrentMaster2"))
                return Reply.Ok(Status(domain, r.Op == "GET"));
            if (r.Is("SET", "", "RequestMaster2"))
            {
                Session master = Master(domain);
                if (master == r.Session)
                    return Reply.Error(E_RESOURCE_ALREADY_HELD);
                if (master != null || r.Session.Uid.ToString() != r.Arg("Uid"))
                    return Reply.Error(Reply.E_REJECT);
                _masters[domain] = r.Session.Uid;
                Changed(domain);
                return Reply.Ok();
            }
            if (r.Is("SET", "", "ReleaseMaster2"))
            {
                if (Master(domain) != r.Session)
                    return Reply.Error(E_RESOURCE_NOT_HELD);
                _masters.Remove(domain);
                Changed(domain);
                return Reply.Ok();
            }
            return null;
        }
    }
}
