// Stand-in for an IRC5 paint robot controller: remote requests for manual-mode privileges (RMMP).
namespace VirtualController
{
    /// <summary>
    /// One client at a time may ask for manual-mode privileges (modify or execute); the other clients that
    /// subscribed to RMMPRequest are asked and grant or deny. The privileges last until the holder cancels
    /// them or its logon ends.
    /// </summary>
    public class RemotePart : Part
    {
        /// <summary>The Uid that asked for or holds the privileges (0: none).</summary>
        public int Uid;

        /// <summary>none, pend_mod, pend_exe, mod or exe.</summary>
        public string State = "none";

        public RemotePart(Device device) : base(device)
        {
        }

        private Session Holder
        {
            get
            {
                Session session = Device.Part<UasPart>().Logged(Uid);
                if (session == null)
                {
                    Uid = 0;
                    State = "none";
                }
                return session;
            }
        }

        private string StateText()
        {
            return Holder == null ? "-State none" : "-State " + State + " -Uid " + Uid;
        }

        private string RequestText()
        {
            Session holder = Holder;
            if (holder == null || !State.StartsWith("pend_"))
                return null;
            return string.Format("-Uid {0} -Req {1} {2} -Count 1",
                Uid, State == "pend_mod" ? "modify" : "execute", Device.Part<UasPart>().LogonText(holder));
        }

        private void SetState(int uid, string state)
        {
            Uid = uid;
            State = state;
            Device.Publish("", "RMMPStateUid", StateText());
        }

        public override Reply Handle(Request r)
        {
            if (r.Url != "")
                return null;
            switch (r.Op + " " + r.Property)
            {
                case "GET RMMPState":
                case "SUB RMMPStateUid":
                    return Reply.Ok(StateText());
                case "SUB RMMPRequest":
                    string pending = RequestText();
                    return pending == null ? null : Reply.Ok(pending);
                case "SET RMMPRequest":
                    string req = r.Arg("Req");
                    if (r.Session.Uid == 0 || (req != "modify" && req != "execute"))
                        return Reply.Error();
                    if (Holder != null && Uid != r.Session.Uid)
                        return Reply.Error(Reply.E_REJECT);
                    SetState(r.Session.Uid, req == "modify" ? "pend_mod" : "pend_exe");
                    Device.Publish("", "RMMPRequest", RequestText(), s => s.Session != r.Session);
                    return Reply.Ok();
                case "SET RMMPCmdResp":
                    if (Holder == null || Holder == r.Session || !State.StartsWith("pend_") || r.Arg("Uid") != Uid.ToString())
                        return Reply.Error(Reply.E_REJECT);
                    switch (r.Arg("Cmd"))
                    {
                        case "accept_mod": SetState(Uid, "mod"); break;
                        case "accept_exec": SetState(Uid, "exe"); break;
                        case "deny": SetState(0, "none"); break;
                        default: return Reply.Error();
                    }
                    return Reply.Ok();
                case "SET RMMPCancel":
                    if (Holder != r.Session)
                        return Reply.Error(Reply.E_REJECT);
                    if (State.StartsWith("pend_"))
                        Device.Publish("", "RMMPRequest", "-Uid " + Uid + " -Req cancel -Count 0", s => s.Session != r.Session);
                    SetState(0, "none");
                    return Reply.Ok();
            }
            return null;
        }
    }
}
