// Stand-in for an IRC5 paint robot controller: its clock, time zone and time server.
namespace VirtualController
{
    /// <summary>
    /// The controller's clock: the host's clock plus an offset that setting the time changes. It asks no time server.
    /// </summary>
    public class ClockPart : Part
    {
        /// <summary>Seconds the controller's clock is ahead of the host's.</summary>
        public long Offset;
        public string TimeZone = "Europe/Stockholm";
        public string TimeServer = "";

        public ClockPart(Device device) : base(device)
        {
        }

        /// <summary>The controller's time, in seconds since 1970.</summary>
        public long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + Offset; }
        }

        public override Reply Handle(Request r)
        {
            if (r.Url != "")
                return null;
            switch (r.Op + " " + r.Property)
            {
                case "GET SystemClock": return Reply.Ok("-time_t " + Now);
                case "SET SystemClock":
                    long time;
                    if (!long.TryParse(r.Arg("time_t"), out time))
                        return Reply.Error();
                    Offset = time - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    return Reply.Ok();
                case "GET TimeZone": return Reply.Ok("-timezone " + TimeZone);
                case "SET TimeZone":
                    TimeZoneInfo zone;
                    string name = r.Arg("timezone");
                    if (string.IsNullOrEmpty(name) || !TimeZoneInfo.TryFindSystemTimeZoneById(name, out zone))
                        return Reply.Error();
                    TimeZone = name;
                    return Reply.Ok();
                case "GET TimeServer": return Reply.Ok("-timeserver " + TimeServer);
                case "SET TimeServer":
                    TimeServer = r.Arg("timeserver") ?? "";
                    return Reply.Ok();
                case "SET TestTimeServer":
                    return string.IsNullOrEmpty(r.Arg("timeserver")) ? Reply.Error() : Reply.Ok("-time_t " + Now);
            }
            return null;
        }
    }
}
