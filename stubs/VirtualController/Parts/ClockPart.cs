// Stand-in for an IRC5 paint robot controller: its clock, time zone and time server.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace VirtualController
{
    /// <summary>
    /// The controller's clock: the host's clock plus an offset that setting the time changes. Testing a time server asks
    /// it for its time by SNTP.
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
                    long served = Sntp(r.Arg("timeserver"));
                    return served < 0 ? Reply.Error() : Reply.Ok("-time_t " + served);
            }
            return null;
        }

        /// <summary>
        /// The time of a time server in seconds since 1970, asked by one SNTP request on UDP 123; -1 if the name does
        /// not resolve or nothing answers within a second.
        /// </summary>
        private static long Sntp(string server)
        {
            try
            {
                using (UdpClient udp = new UdpClient())
                {
                    udp.Client.ReceiveTimeout = 1000;
                    udp.Connect(server, 123);
                    byte[] request = new byte[48];
                    request[0] = 0x1B; // version 3, mode 3: client
                    udp.Send(request, request.Length);
                    IPEndPoint from = null;
                    byte[] answer = udp.Receive(ref from);
                    // the transmit timestamp: seconds since 1900
                    return answer.Length < 48 ? -1 : BinaryPrimitives.ReadUInt32BigEndian(answer.AsSpan(40)) - 2208988800L;
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                return -1;
            }
        }
    }
}
