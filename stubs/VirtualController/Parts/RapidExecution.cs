// Stand-in for an IRC5 paint robot controller: RAPID execution (start, stop, steps, cycle, hold-to-run) and the program and motion pointers.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// A routine being executed: its module, the routine and the index of the statement to execute next
    /// (Statements.Count: its END).
    /// </summary>
    public class RapidFrame
    {
        public RapidModule Module;
        public RapidRoutine Routine;
        public int Index;

        public RapidStatement Statement
        {
            get { return Index < Routine.Statements.Count ? Routine.Statements[Index] : Routine.End; }
        }
    }

    /// <summary>
    /// The execution of a task: its call stack (the program pointer is the statement of the top frame), the
    /// statement executed last (the motion pointer), their execution type (the level the pointer was set at: 1 normal,
    /// 2 trap, 4 user routine) and whether it runs.
    /// </summary>
    public class TaskExecution
    {
        public RapidTask Task;
        public readonly List<RapidFrame> Frames = new List<RapidFrame>();
        public RapidFrame Motion;
        public int ExecType = 1;
        public bool Running;
        public bool StopRequested;
        public UiInstruction Pending;
        public readonly Dictionary<string, string> Published = new Dictionary<string, string>();
    }

    /// <summary>
    /// Runs the tasks' RAPID statement by statement in a background thread, at a fixed pace: assignments (of a
    /// literal, of data, of a sum or difference), calls of the task's procedures, the built-in instructions (the
    /// operator instructions through <see cref="UiInstructions"/>, the others do nothing here), RETURN.
    /// The program pointer (PP) and the motion pointer (MotionPP) are pushed to their subscribers as they move.
    /// </summary>
    public class RapidExecution : Part
    {
        public const int Pace = 30;
        private static readonly string[] MotionInstructions = { "MoveJ", "MoveL", "MoveAbsJ", "MoveC" };

        private readonly Dictionary<string, TaskExecution> _tasks = new Dictionary<string, TaskExecution>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Once or Forever: whether main runs again after its end.</summary>
        public string Cycle = "Forever";

        /// <summary>The hold-to-run button is pressed or held (in MANF the program runs only then).</summary>
        public bool HoldToRun;

        public RapidExecution(Device device) : base(device)
        {
        }

        public TaskExecution Execution(RapidTask task)
        {
            TaskExecution ex;
            if (!_tasks.TryGetValue(task.Name, out ex))
                _tasks[task.Name] = ex = new TaskExecution { Task = task };
            if (ex.Frames.Any(f => !task.Modules.Contains(f.Module) || !f.Module.Routines.Contains(f.Routine)))
                ex.Frames.Clear();
            if (ex.Motion != null && (!task.Modules.Contains(ex.Motion.Module) || !ex.Motion.Module.Routines.Contains(ex.Motion.Routine)))
                ex.Motion = null;
            return ex;
        }

        /// <summary>Whether a task's program runs.</summary>
        public bool Running(string task)
        {
            TaskExecution ex;
            return _tasks.TryGetValue(task, out ex) && ex.Running;
        }

        public override Reply Handle(Request r)
        {
            if (r.Url.Equals("RAPID", StringComparison.OrdinalIgnoreCase))
            {
                switch (r.Op + " " + r.Property)
                {
                    case "SET Start": return Start(r);
                    case "SET Stop": return Stop();
                    case "GET Cycle":
                    case "SUB Cycle": return Reply.Ok(Cycle);
                    case "SET Cycle":
                        if (r.Args != "Once" && r.Args != "Forever")
                            return Reply.Error();
                        Cycle = r.Args;
                        Device.Publish("RAPID", "Cycle", Cycle);
                        return Reply.Ok();
                    case "SET HdTRCmd":
                        string cmd = r.Arg("cmd");
                        if (cmd != "pressed" && cmd != "held" && cmd != "released")
                            return Reply.Error();
                        HoldToRun = cmd != "released";
                        if (!HoldToRun && Device.Part<SystemPart>().ModeToken == "MANF")
                            foreach (TaskExecution ex in _tasks.Values.Where(x => x.Running))
                                ex.StopRequested = true;
                        Monitor.PulseAll(Device.Sync);
                        return Reply.Ok();
                }
                return null;
            }
            string[] segs = r.Url.Split('/');
            RapidTask task = segs.Length == 2 && segs[0].Equals("RAPID", StringComparison.OrdinalIgnoreCase) ? Device.Part<RapidPart>().FindTask(segs[1]) : null;
            if (task == null)
                return null;
            if (r.Property == "PPPosition" && (r.Op == "GET" || r.Op == "SUB"))
                return Reply.Ok(Position(Execution(task), r.Arg("PPType")));
            if (r.Is("SET", r.Url, "PP"))
                return SetPointer(r, Execution(task));
            return null;
        }

        #region Pointers

        private static string Position(TaskExecution ex, string type)
        {
            RapidFrame f = type == "MotionPP" ? ex.Motion : ex.Frames.LastOrDefault();
            if (f == null)
                return "-BegPos 0,0 -EndPos 0,0 -Module  -Routine  -CC +0";
            RapidStatement s = f.Statement;
            return string.Format("-BegPos {0},{1} -EndPos {2},{3} -Module {4} -Routine {5} -CC +{6} -ExecType {7}",
                s.Line, s.Column, s.EndLine, s.EndColumn, f.Module.Name, f.Routine.Name, f.Module.ChangeCount, ex.ExecType);
        }

        /// <summary>Pushes the program and motion pointer to their subscribers if they moved.</summary>
        private void Publish(TaskExecution ex)
        {
            foreach (string type in new[] { "PP", "MotionPP" })
            {
                string position = Position(ex, type);
                string last;
                if (ex.Published.TryGetValue(type, out last) && last == position)
                    continue;
                ex.Published[type] = position;
                Device.Publish("RAPID/" + ex.Task.Name, "PPPosition", position, s => type.Equals(Request.Option(s.Argument, "PPType")));
            }
        }

        private static RapidFrame Frame(RapidTask task, RapidModule module, string routine)
        {
            foreach (RapidModule m in module == null ? task.Modules.OrderBy(x => x.SysModule) : new[] { module }.AsEnumerable())
            {
                RapidRoutine r = m.FindRoutine(routine ?? "");
                if (r != null && r.Kind == "PRC" && (module != null || !r.Local))
                    return new RapidFrame { Module = m, Routine = r };
            }
            return null;
        }

        /// <summary>PP: "-ExLev x -Pos l,c -Module m", "-ExLev x -Routine r" or "-ExLev x -RoutineURL RAPID/task/module/routine".</summary>
        private Reply SetPointer(Request r, TaskExecution ex)
        {
            if (!Device.Part<MastershipPart>().IsMaster("RAPID", r.Session))
                return Reply.Error(MastershipPart.E_RESOURCE_NOT_HELD);
            if (ex.Running)
                return Reply.Error(Reply.E_REJECT, "running");
            RapidFrame frame = null;
            if (r.Arg("Module") != null)
            {
                RapidModule module = ex.Task.FindModule(r.Arg("Module"));
                string[] pos = (r.Arg("Pos") ?? "").Split(',');
                int line, column;
                if (module != null && pos.Length == 2 && int.TryParse(pos[0], out line) && int.TryParse(pos[1], out column))
                    foreach (RapidRoutine routine in module.Routines)
                    {
                        int index = routine.Statements.FindIndex(s => s.Contains(line, column) || s.Line > line || s.Line == line && s.Column >= column);
                        if (index >= 0 && (line > routine.Header.EndLine || line == routine.Header.EndLine && column > routine.Header.EndColumn))
                        {
                            frame = new RapidFrame { Module = module, Routine = routine, Index = index };
                            break;
                        }
                    }
            }
            else if (r.Arg("Routine") != null)
                frame = Frame(ex.Task, null, r.Arg("Routine"));
            else if (r.Arg("RoutineURL") != null)
            {
                string[] p = r.Arg("RoutineURL").Trim('/').Split('/');
                RapidModule module = p.Length == 4 ? ex.Task.FindModule(p[2]) : null;
                if (p.Length >= 3 && p[0].Equals("RAPID", StringComparison.OrdinalIgnoreCase) && p[1].Equals(ex.Task.Name, StringComparison.OrdinalIgnoreCase) && (p.Length == 3 || module != null))
                    frame = Frame(ex.Task, module, p.Last());
            }
            if (frame == null || frame.Routine.Params.Count > 0)
                return Reply.Error(Reply.E_INVALIDARG, "no such routine or position");
            ex.Frames.Clear();
            ex.Frames.Add(frame);
            ex.ExecType = r.Arg("ExLev") == "U" ? 4 : r.Arg("ExLev") == "T" ? 2 : 1;
            Publish(ex);
            return Reply.Ok();
        }

        #endregion

        #region Start and stop

        /// <summary>Start: "-RegainMode Enter -ExecMode Continous|StepIn|StepOver|StepOutOf|StepWise|StepBack -Cycle AsIs|Once|Forever -Condition None".</summary>
        private Reply Start(Request r)
        {
            string mode = r.Arg("ExecMode");
            if (Array.IndexOf(new[] { "Continous", "StepIn", "StepOver", "StepOutOf", "StepWise", "StepBack" }, mode) < 0)
                return Reply.Error(Reply.E_INVALIDARG);
            if (!Device.Part<MastershipPart>().IsMaster("RAPID", r.Session))
                return Reply.Error(MastershipPart.E_RESOURCE_NOT_HELD, "no RAPID mastership");
            SystemPart system = Device.Part<SystemPart>();
            if (system.ModeToken == "AUTO" && !system.MotorsOn)
                return Reply.Error(Reply.E_REJECT, "motors off");
            List<TaskExecution> tasks = Device.Part<RapidPart>().Tasks.Select(Execution).ToList();
            if (tasks.Any(x => x.Running))
                return Reply.Error(Reply.E_REJECT, "running");
            foreach (TaskExecution ex in tasks.Where(x => x.Frames.Count == 0))
            {
                RapidFrame main = Frame(ex.Task, null, "main");
                if (main != null)
                    ex.Frames.Add(main);
                ex.ExecType = 1;
            }
            tasks = tasks.Where(x => x.Frames.Count > 0).ToList();
            if (tasks.Count == 0)
                return Reply.Error(Reply.E_REJECT, "no program");
            if (mode == "StepBack")
            {
                if (tasks.Any(x => x.Frames.Last().Index == 0))
                    return Reply.Error(Reply.E_REJECT, "at the routine's start");
                foreach (TaskExecution ex in tasks)
                {
                    ex.Frames.Last().Index--;
                    Publish(ex);
                }
                return Reply.Ok();
            }
            if (r.Arg("Cycle") == "Once" || r.Arg("Cycle") == "Forever")
                Cycle = r.Arg("Cycle");
            foreach (TaskExecution ex in tasks)
            {
                ex.Running = true;
                ex.StopRequested = false;
                Device.Part<ElogPart>().Write(ElogPart.Program, 100, "State Change", null, ex.Task.Name);
                new Thread(() => Run(ex, mode)) { IsBackground = true }.Start();
            }
            return Reply.Ok();
        }

        /// <summary>Stop: halts every running task and answers once they have halted.</summary>
        private Reply Stop()
        {
            foreach (TaskExecution ex in _tasks.Values.Where(x => x.Running))
                ex.StopRequested = true;
            Monitor.PulseAll(Device.Sync);
            while (_tasks.Values.Any(x => x.Running))
                Monitor.Wait(Device.Sync, Pace);
            return Reply.Ok();
        }

        /// <summary>
        /// Executes statements until the mode is done (one statement; over a call; out of the routine; up to a
        /// motion instruction), the cycle ends (Once) or a stop. Waits for the operator's answer to an operator
        /// instruction and for hold-to-run in MANF, without holding Device.Sync.
        /// </summary>
        private void Run(TaskExecution ex, string mode)
        {
            lock (Device.Sync)
            {
                int depth = ex.Frames.Count;
                SystemPart system = Device.Part<SystemPart>();
                while (!ex.StopRequested && ex.Frames.Count > 0)
                {
                    if (system.ModeToken == "MANF" && !HoldToRun)
                    {
                        Monitor.Wait(Device.Sync, Pace);
                        continue;
                    }
                    RapidStatement executed = ex.Frames.Last().Statement;
                    string error;
                    bool cycleEnd = false;
                    try
                    {
                        cycleEnd = Execute(ex, out error);
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }
                    Publish(ex);
                    if (error != null)
                    {
                        Console.Error.WriteLine("virtual controller: RAPID {0}, line {1}: {2}", ex.Task.Name, executed.Line, error);
                        break;
                    }
                    while (ex.Pending != null && !ex.StopRequested)
                        Monitor.Wait(Device.Sync, Pace);
                    if (ex.Pending != null)
                    {
                        Device.Part<UiInstructions>().Abort(ex.Pending);
                        ex.Pending = null;
                        break;
                    }
                    Publish(ex);
                    bool motion = MotionInstructions.Any(m => Regex.IsMatch(executed.Text, "^" + m + @"\b", RegexOptions.IgnoreCase));
                    if (cycleEnd ? mode != "Continous" || Cycle == "Once"
                        : mode == "StepIn" || mode == "StepOver" && ex.Frames.Count <= depth || mode == "StepOutOf" && ex.Frames.Count < depth || mode == "StepWise" && motion)
                        break;
                    Monitor.Wait(Device.Sync, Pace);
                }
                ex.Running = false;
                ex.StopRequested = false;
                Device.Part<ElogPart>().Write(ElogPart.Program, 101, "State Change", null, ex.Task.Name);
                Monitor.PulseAll(Device.Sync);
            }
        }

        #endregion

        #region Statements

        /// <summary>
        /// Executes the statement at the program pointer and moves the pointers; true at the end of main (the
        /// program pointer goes back to main's start). An operator instruction that waits is left in Pending.
        /// </summary>
        private bool Execute(TaskExecution ex, out string error)
        {
            error = null;
            RapidFrame f = ex.Frames.Last();
            RapidStatement s = f.Statement;
            ex.Motion = new RapidFrame { Module = f.Module, Routine = f.Routine, Index = f.Index };
            string text = s.Text.TrimEnd(';').Trim();
            if (f.Index >= f.Routine.Statements.Count || Regex.IsMatch(text, @"^RETURN$", RegexOptions.IgnoreCase))
            {
                ex.Frames.RemoveAt(ex.Frames.Count - 1);
                if (ex.Frames.Count > 0)
                {
                    ex.Frames.Last().Index++;
                    return false;
                }
                ex.Frames.Add(new RapidFrame { Module = f.Module, Routine = f.Routine, Index = 0 });
                return true;
            }
            if (Regex.IsMatch(text, @"^(LOCAL\s+)?(VAR|PERS|CONST)\s", RegexOptions.IgnoreCase))
            {
                f.Index++;
                return false;
            }
            Match assign = Regex.Match(text, @"^(\w+(?:\{[^}]*\})?)\s*:=\s*(.*)$", RegexOptions.Singleline);
            Match call = Regex.Match(assign.Success ? assign.Groups[2].Value : text, assign.Success ? @"^(\w+)\s*\((.*)\)$" : @"^(\w+)(?:\s+(.*))?$", RegexOptions.Singleline);
            RapidRoutine builtin;
            if (call.Success && RapidTypes.Routines.TryGetValue(call.Groups[1].Value, out builtin) && UiInstructions.Names.Contains(builtin.Name))
            {
                Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                Dictionary<string, string> targets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                error = Bind(ex.Task, builtin, call.Groups[2].Value, values, targets);
                if (error != null)
                    return false;
                ex.Pending = Device.Part<UiInstructions>().Raise(ex, builtin, values, targets, assign.Success ? assign.Groups[1].Value : null);
                if (ex.Pending == null)
                    f.Index++;
                return false;
            }
            if (assign.Success)
            {
                object value = Evaluate(ex.Task, assign.Groups[2].Value);
                error = value == null ? "cannot evaluate " + assign.Groups[2].Value : Store(ex.Task, assign.Groups[1].Value, RapidTypes.Format(value));
                if (error == null)
                    f.Index++;
                return false;
            }
            RapidFrame callee = call.Success ? Frame(ex.Task, f.Module, call.Groups[1].Value) ?? Frame(ex.Task, null, call.Groups[1].Value) : null;
            if (callee != null)
            {
                ex.Frames.Add(callee);
                return false;
            }
            if (call.Success && RapidTypes.Routines.TryGetValue(call.Groups[1].Value, out builtin) && builtin.Kind == "PRC")
            {
                f.Index++;
                return false;
            }
            error = "not supported here: " + text;
            return false;
        }

        /// <summary>
        /// Binds the arguments of a call ("a, b \Opt:=c \Switch") to the routine's parameters: the values of the
        /// in-parameters (switches: TRUE) and the data that the others name.
        /// </summary>
        private static string Bind(RapidTask task, RapidRoutine routine, string text, Dictionary<string, string> values, Dictionary<string, string> targets)
        {
            List<RapidParam> required = routine.Params.Where(p => p.Required).ToList();
            int next = 0;
            foreach (string arg in SplitArguments(text ?? ""))
            {
                Match named = Regex.Match(arg, @"^\\(\w+)(?:\s*:=\s*(.*))?$", RegexOptions.Singleline);
                RapidParam p = named.Success ? routine.Params.Find(x => x.Name.Equals(named.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    : next < required.Count ? required[next++] : null;
                if (p == null)
                    return "argument " + arg + " of " + routine.Name;
                string expression = named.Success ? (named.Groups[2].Success ? named.Groups[2].Value.Trim() : null) : arg;
                if (expression == null)
                    values[p.Name] = "TRUE";
                else if (p.Mode != 1)
                    targets[p.Name] = expression;
                else
                {
                    object value = Evaluate(task, expression);
                    if (value == null)
                        return "cannot evaluate " + expression;
                    values[p.Name] = RapidTypes.Format(value);
                }
            }
            return next < required.Count ? "argument " + required[next].Name + " of " + routine.Name + " missing" : null;
        }

        /// <summary>Splits arguments at the commas outside strings and brackets, and before each "\".</summary>
        private static List<string> SplitArguments(string text)
        {
            List<string> args = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            bool inString = false;
            foreach (char c in text)
            {
                if (c == '"')
                    inString = !inString;
                if (!inString && depth == 0 && (c == ',' || c == '\\'))
                {
                    if (current.ToString().Trim().Length > 0)
                        args.Add(current.ToString().Trim());
                    current.Clear();
                    if (c == ',')
                        continue;
                }
                if (!inString && "([{".IndexOf(c) >= 0)
                    depth++;
                if (!inString && ")]}".IndexOf(c) >= 0)
                    depth--;
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0)
                args.Add(current.ToString().Trim());
            return args;
        }

        /// <summary>The value of an expression: a literal, data (or an element of it), or a sum or difference of those; null if unknown.</summary>
        public static object Evaluate(RapidTask task, string expression)
        {
            string e = expression.Trim();
            object literal = RapidTypes.Parse(e);
            if (e.StartsWith("\"") && literal is string || RapidTypes.Check(literal, "num", null) != null)
                return RapidTypes.Check(literal, "num", null) ?? literal;
            Match name = Regex.Match(e, @"^([A-Za-z]\w*)(?:\{([\d,\s]+)\})?$");
            if (name.Success)
            {
                RapidData data = task.FindData(name.Groups[1].Value);
                if (data == null)
                    return RapidTypes.Check(literal, "bool", null) ?? literal;
                object value = data.Value;
                if (name.Groups[2].Success)
                    foreach (string i in name.Groups[2].Value.Split(','))
                    {
                        List<object> items = value as List<object>;
                        int index = int.Parse(i.Trim());
                        if (items == null || index < 1 || index > items.Count)
                            return null;
                        value = items[index - 1];
                    }
                return value;
            }
            Match op = Regex.Match(e, @"^(.+)([+-])([^+\-""]+|""[^""]*"")$", RegexOptions.Singleline);
            if (op.Success)
            {
                string a = Evaluate(task, op.Groups[1].Value) as string, b = Evaluate(task, op.Groups[3].Value) as string;
                double x, y;
                if (a != null && b != null && a.StartsWith("\"") && b.StartsWith("\"") && op.Groups[2].Value == "+")
                    return a.Substring(0, a.Length - 1) + b.Substring(1);
                if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    return RapidTypes.Check((op.Groups[2].Value == "+" ? x + y : x - y).ToString("R", CultureInfo.InvariantCulture), "num", null);
                return null;
            }
            return literal;
        }

        /// <summary>Stores a value (a literal) in data or an element of it ("name" or "name{i,j}"); returns the error, or null.</summary>
        public string Store(RapidTask task, string target, string literal)
        {
            Match m = Regex.Match(target.Trim(), @"^(\w+)(?:\{([\d,\s]+)\})?$");
            RapidData data = m.Success ? task.FindData(m.Groups[1].Value) : null;
            if (data == null || data.Kind == "CON")
                return "no variable " + target;
            List<int> index = m.Groups[2].Success ? m.Groups[2].Value.Split(',').Select(s => int.Parse(s.Trim())).ToList() : new List<int>();
            if (index.Count > data.Dims.Count || index.Where((i, n) => i < 1 || i > data.Dims[n]).Any())
                return "index out of range: " + target;
            object value = RapidTypes.Check(RapidTypes.Parse(literal), data.Type, data.Dims.Skip(index.Count).ToList());
            if (value == null)
                return literal + " is not a " + data.Type;
            if (index.Count == 0)
                data.Value = value;
            else
            {
                List<object> parent = (List<object>)data.Value;
                for (int i = 0; i < index.Count - 1; i++)
                    parent = (List<object>)parent[index[i] - 1];
                parent[index.Last() - 1] = value;
            }
            string text = RapidTypes.Format(data.Value);
            Device.Publish("RAPID/" + task.Name + "/" + data.Name, "Value", text);
            Device.Publish("RAPID/" + task.Name + "/" + data.Module.Name + "/" + data.Name, "Value", text);
            return null;
        }

        #endregion
    }
}
