// Stand-in for an IRC5 paint robot controller: IPC message queues of the RAPID tasks.
using System.Text;

namespace VirtualController
{
    /// <summary>
    /// One IPC queue per RAPID task of SYS/CAB_TASKS, named RMQ_&lt;task&gt;, each in its own slot. A message sent to
    /// a slot (a 28-byte big-endian header and 444 bytes of data) is kept in that queue.
    /// </summary>
    public class IpcPart : Part
    {
        public const int HeaderSize = 28;
        public const int MessageSize = 444;
        public const int FirstSlot = 10;

        private readonly Dictionary<uint, List<byte[]>> _messages = new Dictionary<uint, List<byte[]>>();

        public IpcPart(Device device) : base(device)
        {
        }

        /// <summary>The queue names by slot id.</summary>
        public Dictionary<uint, string> Slots
        {
            get
            {
                Dictionary<uint, string> slots = new Dictionary<uint, string>();
                uint slot = FirstSlot;
                foreach (CfgInstance task in Device.Part<CfgPart>().Instances("SYS", "CAB_TASKS"))
                    slots[slot++] = "RMQ_" + task.Name;
                return slots;
            }
        }

        /// <summary>The messages (header and data, 472 bytes each) kept in the queue of the slot.</summary>
        public IList<byte[]> Messages(uint slot)
        {
            List<byte[]> messages;
            return _messages.TryGetValue(slot, out messages) ? messages : new List<byte[]>();
        }

        /// <summary>The data of a message: the text up to the first NUL.</summary>
        public static string Text(byte[] message)
        {
            return Encoding.Latin1.GetString(message, HeaderSize, MessageSize).Split('\0')[0];
        }

        private static uint BigEndian(byte[] b, int at)
        {
            return (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
        }

        public override Reply Handle(Request r)
        {
            if (r.Op == "QSENDB")
            {
                byte[] m = r.Buffer;
                if (m.Length != HeaderSize + MessageSize || m[0] != 4 || BigEndian(m, 12) != MessageSize)
                    return Reply.Error();
                uint slot = BigEndian(m, 16);
                if (!Slots.ContainsKey(slot))
                    return Reply.Error(Reply.E_INVALIDARG, "-Status QueueNotFound");
                if (BigEndian(m, 20) != r.Session.Uid || r.Session.Uid == 0)
                    return Reply.Error(UasPart.E_UAS_REJECT);
                if (!_messages.ContainsKey(slot))
                    _messages[slot] = new List<byte[]>();
                _messages[slot].Add(m);
                return Reply.Ok();
            }
            if (r.Op != "QSEND" || r.Url != "")
                return null;
            if (r.Property == "SlotInfo")
            {
                List<string> items = new List<string>();
                foreach (KeyValuePair<uint, string> slot in Slots)
                    items.Add(slot.Value + ";" + slot.Key);
                return Reply.Ok("-noelts " + items.Count + "\t" + string.Join("\t", items));
            }
            if (r.Property == "SlotId")
            {
                foreach (KeyValuePair<uint, string> slot in Slots)
                    if (string.Equals(slot.Value, r.Arg("Name"), StringComparison.OrdinalIgnoreCase))
                        return Reply.Ok("-SlotId " + slot.Key);
                return Reply.Error(Reply.E_INVALIDARG);
            }
            return null;
        }
    }
}
