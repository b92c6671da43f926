// Stand-in for an IRC5 paint robot controller: the event log, one list of entries per domain.
using System.Text;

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
        /// <summary>Domain 0 holds every entry, whatever its own domain (as on an IRC5).</summary>
        public const int Common = 0;
        public const int Operational = 1;
        public const int System = 2;
        public const int Hardware = 3;
        public const int Program = 4;
        public const int Motion = 5;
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
            Device.Publish("EVENTLOGS", "ChangeCount", "-SeqNo " + _sequence);
        }

        /// <summary>The domains that the log keeps, in order.</summary>
        public static readonly int[] Domains = { Common, Operational, System, Hardware, Program, Motion, IO, User };

        public override Reply Handle(Request r)
        {
            if (r.Url == "EVENTLOGS")
            {
                if (r.Is("GET", r.Url, "Childs"))
                    return Reply.Array(Domains.Select(d => d + ";ElogDomain"));
                if (r.Is("SET", r.Url, "ClearLog"))
                {
                    Entries.Clear();
                    return Reply.Ok();
                }
                return null;
            }
            int domain;
            if (!r.Url.StartsWith("EVENTLOGS/") || !int.TryParse(r.Url.Substring("EVENTLOGS/".Length), out domain)
                || Array.IndexOf(Domains, domain) < 0)
                return null;
            Predicate<ElogEntry> inDomain = e => domain == Common || e.Domain == domain;
            List<ElogEntry> entries = Entries.FindAll(inDomain);
            if (r.Is("GET", r.Url, "NoOfEvents"))
                return Reply.Ok("-NoOfEvents " + entries.Count);
            if (r.Is("SET", r.Url, "ClearLog"))
            {
                Entries.RemoveAll(inDomain);
                return Reply.Ok();
            }
            if (r.Is("GET", r.Url, "Log"))
                return Reply.Ok(Log(entries, int.Parse(r.Arg("GTSeqNo") ?? "-1"), r.Arg("Mode"), int.Parse(r.Arg("MaxNoMess") ?? "0")));
            return null;
        }

        /// <summary>The most entries that one Log answer holds: an answer that leaves some out says it is not complete.</summary>
        public const int Batch = 10;

        /// <summary>
        /// The entries of a domain as Log answers them: FIFO those after the sequence number, oldest first; LIFO those
        /// before it (-1: all), newest first; at most max (0: all), and at most Batch in one answer.
        /// </summary>
        private static string Log(List<ElogEntry> entries, int sequence, string mode, int max)
        {
            List<ElogEntry> found;
            if (mode == "FIFO")
                found = entries.FindAll(e => e.Sequence > sequence);
            else
            {
                found = entries.FindAll(e => sequence == -1 || e.Sequence < sequence);
                found.Reverse();
            }
            if (max > 0 && found.Count > max)
                found.RemoveRange(max, found.Count - max);
            int complete = found.Count > Batch ? 0 : 1;
            if (complete == 0)
                found.RemoveRange(Batch, found.Count - Batch);
            StringBuilder reply = new StringBuilder("-NoMess,Complete " + found.Count + "," + complete + " ");
            foreach (ElogEntry e in found)
            {
                reply.AppendFormat("\t-SQN {0} -Domain {1} -Type \"{2}\" -Number {3} -TargetName \"{4}\" -TimeStamp {5}",
                    e.Sequence, e.Domain, e.Type, e.Number, e.Target, e.TimeStamp);
                if (e.Params != null && e.Params.Length > 0)
                    reply.Append(" -Params \"" + string.Join("\",\"", e.Params) + "\"");
            }
            return reply.ToString();
        }
    }
}
