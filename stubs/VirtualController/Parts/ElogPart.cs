// Stand-in for an IRC5 paint robot controller: the event log, one list of entries per domain.
namespace VirtualController
{
    /// <summary>
    /// One entry of the event log.
    /// </summary>
    public class ElogEntry
    {
        public int Sequence;
        public int Domain;
        public string Type;
        public int Number;
        public string Target;
        public long TimeStamp;
        public string[] Params;
    }

    /// <summary>
    /// The event log: the other parts write an entry for what happens to the controller.
    /// </summary>
    public class ElogPart : Part
    {
        public const int Operational = 0;
        public const int System = 1;
        public const int Hardware = 2;
        public const int Program = 3;
        public const int Motion = 4;
        public const int IO = 7;
        public const int User = 8;

        public readonly List<ElogEntry> Entries = new List<ElogEntry>();
        private int _sequence;

        public ElogPart(Device device) : base(device)
        {
        }

        /// <summary>
        /// Writes an entry: domain (Operational, System, ...), in-domain number, type ("State Change", "Error"
        /// or "Warning"), target name and the parameters that the message text fills in.
        /// </summary>
        public void Write(int domain, int number, string type, string target, params string[] parameters)
        {
            Entries.Add(new ElogEntry
            {
                Sequence = ++_sequence,
                Domain = domain,
                Type = type,
                Number = number,
                Target = target ?? "",
                TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                Params = parameters
            });
        }

        public override Reply Handle(Request r)
        {
            return null;
        }
    }
}
