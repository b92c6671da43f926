// Stand-in for an IRC5 paint robot controller: the operator window's instructions (TP and UI instructions) of running RAPID.
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// An operator instruction that a task raised: its name in RAPID (TPReadFK, UINumEntry, ...), its event name
    /// (TPReadFK, INumEntry, ...), its message, its arguments (RAPID literals, by name) and, if it waits for the
    /// operator, the name and type of its answer and where the answer goes.
    /// </summary>
    public class UiInstruction
    {
        public TaskExecution Execution;
        public string Name;
        public string Event;
        public string Message = "";
        public readonly Dictionary<string, string> Args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string AnswerName;
        public string AnswerType;
        public string Answer;
        public string Target;

        public string Url
        {
            get { return "RAPID/" + Execution.Task.Name + "/" + Name; }
        }

        /// <summary>The event data: "Event,SEND|POST|ABORT,url,Normal,"message"".</summary>
        public string Data(string type)
        {
            return Event + "," + type + "," + Url + ",Normal,\"" + Message + "\"";
        }
    }

    /// <summary>
    /// The operator window: a running program's TPWrite, TPErase (posted) and TPReadFK, TPReadNum, UIMsgBox,
    /// UINumEntry, UIAlphaEntry, UIListView (sent: they wait) are pushed as Value of DHROOT/TPInstruction. While an
    /// instruction waits, its arguments are read as Value of "RAPID/task/instruction/ARG", its answer (TPAnswer or
    /// RESULT) is written there, and TPCompleted (ValueTPx) stores the answer in the program's data and lets the
    /// program go on. An array argument's elements are read as "ARG{ i }" (1-based; past the last: an error).
    /// Requests to an instruction that does not wait are refused with PROTOCOL_* codes.
    /// </summary>
    public class UiInstructions : Part
    {
        public const uint PROTOCOL_ACCESS_DENIED = 0xC0048420;
        public const uint PROTOCOL_INVALID_STATE_CHANGE = 0xC0048422;
        public const uint PROTOCOL_VALUE_FIELD_INVALID_V_TYPE = 0xC0048424;

        public static readonly HashSet<string> Names = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TPWrite", "TPErase", "TPReadFK", "TPReadNum", "UIMsgBox", "UINumEntry", "UIAlphaEntry", "UIListView"
        };

        private readonly List<UiInstruction> _waiting = new List<UiInstruction>();

        public UiInstructions(Device device) : base(device)
        {
        }

        /// <summary>
        /// Raises an instruction of a task with its argument values and the data its VAR arguments (and the function's
        /// result, if assigned) name; returns it if it waits for the operator, else null.
        /// </summary>
        public UiInstruction Raise(TaskExecution ex, RapidRoutine routine, Dictionary<string, string> values, Dictionary<string, string> targets, string resultTarget)
        {
            bool ui = routine.Name.StartsWith("UI", StringComparison.OrdinalIgnoreCase);
            UiInstruction i = new UiInstruction { Execution = ex, Name = routine.Name, Event = ui ? "I" + routine.Name.Substring(2) : routine.Name };
            foreach (KeyValuePair<string, string> v in values)
                i.Args[ui ? v.Key.ToUpperInvariant() : v.Key] = v.Value;
            string text;
            if (routine.Name.Equals("TPWrite", StringComparison.OrdinalIgnoreCase))
                i.Message = Unquote(values["String"]) + string.Concat(values.Where(v => v.Key != "String").Select(v => Unquote(v.Value)));
            else if (i.Args.TryGetValue(ui ? "MESSAGE" : "TPText", out text) || i.Args.TryGetValue("MSGLINE1", out text) || i.Args.TryGetValue("HEADER", out text))
                i.Message = Unquote(text);
            if (routine.Name.StartsWith("TPRead", StringComparison.OrdinalIgnoreCase) || ui)
            {
                i.AnswerName = ui ? "RESULT" : "TPAnswer";
                i.AnswerType = routine.ReturnType ?? "num";
                i.Target = resultTarget ?? targets.Values.FirstOrDefault();
                _waiting.Add(i);
            }
            Device.Publish("DHROOT/TPInstruction", "Value", i.Data(i.AnswerName == null ? "POST" : "SEND"));
            return i.AnswerName == null ? null : i;
        }

        /// <summary>The program stopped while the instruction waited.</summary>
        public void Abort(UiInstruction i)
        {
            if (_waiting.Remove(i))
                Device.Publish("DHROOT/TPInstruction", "Value", i.Data("ABORT"));
        }

        private static string Unquote(string literal)
        {
            return literal.Length >= 2 && literal.StartsWith("\"") && literal.EndsWith("\"") ? literal.Substring(1, literal.Length - 2) : literal;
        }

        public override Reply Handle(Request r)
        {
            if (r.Url.Equals("DHROOT/TPInstruction", StringComparison.OrdinalIgnoreCase))
            {
                if (r.Is("GET", r.Url, "UIInstruction"))
                    return _waiting.Count == 0 ? Reply.Error(PROTOCOL_INVALID_STATE_CHANGE) : Reply.Ok(_waiting.Last().Data("SEND"));
                return null;
            }
            string[] segs = r.Url.Split('/');
            if (segs.Length != 4 || !segs[0].Equals("RAPID", StringComparison.OrdinalIgnoreCase) || !Names.Contains(segs[2])
                || (r.Property != "Value" && r.Property != "ValueTPx") || (r.Op != "GET" && r.Op != "SET"))
                return null;
            UiInstruction i = _waiting.Find(x => x.Url.Equals(segs[0] + "/" + segs[1] + "/" + segs[2], StringComparison.OrdinalIgnoreCase));
            if (i == null)
                return Reply.Error(PROTOCOL_INVALID_STATE_CHANGE, "no such instruction waits");
            string arg = segs[3];
            if (r.Op == "GET")
            {
                string value;
                if (arg.Equals(i.AnswerName, StringComparison.OrdinalIgnoreCase) && i.Answer != null)
                    return Reply.Ok(i.Answer);
                Match element = Regex.Match(arg, @"^(\w+)\{\s*(\d+)\s*\}$");
                if (element.Success && i.Args.TryGetValue(element.Groups[1].Value, out value))
                {
                    List<object> items = RapidTypes.Parse(value) as List<object>;
                    int n = int.Parse(element.Groups[2].Value);
                    return items != null && n >= 1 && n <= items.Count ? Reply.Ok(RapidTypes.Format(items[n - 1])) : Reply.Error(Reply.E_INVALIDARG, "no element " + arg);
                }
                return i.Args.TryGetValue(arg, out value) ? Reply.Ok(value) : Reply.Error(Reply.E_INVALIDARG, "no argument " + arg);
            }
            if (arg.Equals(i.AnswerName, StringComparison.OrdinalIgnoreCase))
            {
                string answer = i.AnswerType == "string" && !r.Args.StartsWith("\"") ? "\"" + r.Args + "\"" : r.Args;
                object value = RapidTypes.Check(RapidTypes.Parse(answer), i.AnswerType, null);
                if (value == null)
                    return Reply.Error(PROTOCOL_VALUE_FIELD_INVALID_V_TYPE, "not a " + i.AnswerType);
                i.Answer = RapidTypes.Format(value);
                return Reply.Ok();
            }
            if (!arg.Equals("TPCompleted", StringComparison.OrdinalIgnoreCase))
                return Reply.Error(PROTOCOL_ACCESS_DENIED, arg + " is read only");
            if (r.Args != "TRUE" && r.Args != "FALSE")
                return Reply.Error(PROTOCOL_VALUE_FIELD_INVALID_V_TYPE);
            if (r.Args == "TRUE" && i.Answer != null && i.Target != null)
            {
                string error = Device.Part<RapidExecution>().Store(i.Execution.Task, i.Target, i.Answer);
                if (error != null)
                    return Reply.Error(PROTOCOL_VALUE_FIELD_INVALID_V_TYPE, error);
            }
            _waiting.Remove(i);
            i.Execution.Frames.Last().Index++;
            i.Execution.Pending = null;
            Monitor.PulseAll(Device.Sync);
            return Reply.Ok();
        }
    }
}
