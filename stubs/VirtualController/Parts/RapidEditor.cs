// Stand-in for an IRC5 paint robot controller: RAPID editor services, templates, pick lists and service routines.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// One argument of a routine call as written: its parameter (null if none fits), its text span in the module
    /// (From inclusive, To exclusive; with "\Name:=" for an optional one) and the span of its value.
    /// </summary>
    public class RapidArgument
    {
        public RapidParam Param;
        public bool Optional;
        public int From, To, ValueFrom, ValueTo;
    }

    /// <summary>
    /// The editor services of RAPID modules, all read from the module's text and the built-in tables: the object,
    /// symbol and routine at a position, statement ranges, object children and lists, routine call arguments,
    /// preferred data, modify position, instruction and data templates (RulesInstr); and per task the pick lists
    /// (Pallet) and the service routines (global procedures without parameters of the system modules).
    /// </summary>
    public class RapidEditor : Part
    {
        private static readonly string[] PickLists = { "Undefined", "Common", "Prog.Flow", "Various", "Settings", "Motion&Proc", "I/O", "Communicate", "Interrupts",
            "Error Recovery", "System&Time", "Mathematics", "MotionSetAdv", "MotionAdv", "Ext.Computer", "Multitasking", "RapidSupport", "Calib&Service",
            "Mc1", "Mc2", "Mc3" };

        /// <summary>The keywords of RAPID's statements with their object types.</summary>
        private static readonly Dictionary<string, int> Keywords = new Dictionary<string, int>
        {
            { ":=", 21 }, { "Compact IF", 23 }, { "IF", 22 }, { "WHILE", 24 }, { "FOR", 25 }, { "TEST", 26 }, { "GOTO", 20 }, { "Label", 13 },
            { "RETURN", 14 }, { "EXIT", 19 }, { "RAISE", 15 }, { "RETRY", 16 }, { "TRYNEXT", 17 }, { "CONNECT", 18 }, { "Comment", 41 }
        };

        private static readonly string[] Common = { ":=", "Compact IF", "FOR", "IF", "MoveAbsJ", "MoveJ", "MoveL", "RETURN", "SetDO", "WaitTime" };

        public RapidEditor(Device device) : base(device)
        {
        }

        public override Reply Handle(Request r)
        {
            string[] segs = r.Url.Split('/');
            if (r.Op != "GET" && r.Op != "SET" || segs.Length < 2 || segs.Length > 3 || !segs[0].Equals("RAPID", StringComparison.OrdinalIgnoreCase))
                return null;
            RapidTask task = Device.Part<RapidPart>().FindTask(segs[1]);
            if (task == null)
                return null;
            if (segs.Length == 2)
            {
                if (r.Is("GET", r.Url, "Pallet"))
                    return PickList(task, r.Arg("Pallet"));
                if (r.Is("GET", r.Url, "ServiceRoutines"))
                    return Array(task.Modules.Where(m => m.SysModule).SelectMany(m => m.Routines.Where(x => x.Kind == "PRC" && !x.Local && x.Params.Count == 0)
                        .Select(x => "-Name " + x.Name + " -Url RAPID/" + task.Name + "/" + m.Name + "/" + x.Name + " -Type 2048")), 0, 0);
                return null;
            }
            RapidModule module = task.FindModule(segs[2]);
            if (module == null)
                return null;
            switch (r.Op + " " + r.Property)
            {
                case "GET Object": return GetObject(task, module, Pos(r.Arg("Pos")), r.Arg("Dest"));
                case "GET Symbol": return GetSymbol(task, module, Pos(r.Arg("Pos")));
                case "GET Routine":
                    int[] p = Pos(r.Arg("Pos"));
                    RapidRoutine routine = RoutineAt(module, p);
                    return routine == null ? Reply.Error() : Reply.Ok("#2;" + RapidPart.RoutineSymbol(routine, Url(task, module) + "/" + routine.Name).Record);
                case "GET StatementsRange": return StatementsRange(module, Pos(r.Arg("Pos1")), Pos(r.Arg("Pos2")));
                case "GET ObjectChilds": return ObjectChilds(task, module, r.Args.Trim('{', '}', ' ').Split(',').Select(int.Parse).ToArray());
                case "GET ObjListExt": return ObjListExt(task, module, r.Arg("SymUrl"), r.Arg("Type"));
                case "GET RoutineArguments": return RoutineArguments(task, module, Pos(r.Arg("pos")), int.Parse(r.Arg("number")), int.Parse(r.Arg("count")));
                case "GET Modpossible": return Modpossible(task, module, Pos(r.Arg("BegPos")), Pos(r.Arg("EndPos")));
                case "SET Modpos": return Modpos(task, module, Pos(r.Arg("BegPos")), Pos(r.Arg("EndPos")));
                case "GET PrefDataTypes": return PrefDataTypes(task, module, r.Arg("instr"), r.Arg("param"), int.Parse(r.Arg("mark") ?? "0"));
                case "GET RulesInstr":
                    if (r.Arg("DataType") != null)
                        return DataTemplate(task, r.Arg("Name"));
                    return InstructionTemplate(task, module, r.Arg("Name"), new[] { int.Parse(r.Arg("Line")), int.Parse(r.Arg("Col")) },
                        r.Arg("ParNum") == null ? 0 : int.Parse(r.Arg("ParNum")), r.Arg("AltNum") == null ? 0 : int.Parse(r.Arg("AltNum")));
            }
            return null;
        }

        #region Helpers

        private static int[] Pos(string text)
        {
            string[] p = (text ?? "1,1").Trim('{', '}').Split(',');
            return new[] { int.Parse(p[0]), int.Parse(p[1]) };
        }

        private static string Url(RapidTask task, RapidModule module)
        {
            return "RAPID/" + task.Name + "/" + module.Name;
        }

        private static Reply Array(IEnumerable<string> items, int mark, int cc)
        {
            List<string> list = items.Skip(mark).ToList();
            return Reply.Ok("-noelts,all,mark,cc " + list.Count + ",1," + (mark + list.Count) + "," + cc + string.Concat(list.Select(i => "\t" + i)));
        }

        private static int Compare(int l1, int c1, int l2, int c2)
        {
            return l1 != l2 ? l1.CompareTo(l2) : c1.CompareTo(c2);
        }

        private static bool Overlaps(RapidStatement s, int[] beg, int[] end)
        {
            return Compare(s.EndLine, s.EndColumn, beg[0], beg[1]) >= 0 && Compare(s.Line, s.Column, end[0], end[1]) <= 0;
        }

        /// <summary>The range "sl,sc,el,ec" of the text from (inclusive) to (exclusive); "0,0,0,0" if empty.</summary>
        private static string Span(RapidModule module, int from, int to)
        {
            if (to <= from)
                return "0,0,0,0";
            int sl, sc, el, ec;
            module.Position(from, out sl, out sc);
            module.Position(to - 1, out el, out ec);
            return sl + "," + sc + "," + el + "," + ec;
        }

        private static string Span(RapidStatement first, RapidStatement last)
        {
            return first == null ? "0,0,0,0" : first.Line + "," + first.Column + "," + last.EndLine + "," + last.EndColumn;
        }

        private static int Start(RapidModule module, RapidStatement s)
        {
            return module.Before(s.Line, s.Column);
        }

        private static int End(RapidModule module, RapidStatement s)
        {
            return module.After(s.EndLine, s.EndColumn);
        }

        private static RapidRoutine RoutineAt(RapidModule module, int[] p)
        {
            return module.Routines.Find(x => Compare(x.Header.Line, x.Header.Column, p[0], p[1]) <= 0 && Compare(p[0], p[1], x.End.EndLine, x.End.EndColumn) <= 0);
        }

        /// <summary>A routine that can be called from the task: one of its own, else a built-in one.</summary>
        private static RapidRoutine FindRoutine(RapidTask task, string name)
        {
            RapidRoutine routine = task.Modules.Select(m => m.FindRoutine(name ?? "")).FirstOrDefault(x => x != null);
            if (routine == null && name != null)
                RapidTypes.Routines.TryGetValue(name, out routine);
            return routine;
        }

        /// <summary>The data visible in a module: its own, then the global data of the task's other modules.</summary>
        private static IEnumerable<RapidData> Visible(RapidTask task, RapidModule module)
        {
            return module.Data.Concat(task.Modules.Where(m => m != module).SelectMany(m => m.Data.Where(d => !d.Local)));
        }

        /// <summary>The data a parameter accepts: of its type, and persistent or variable as its mode asks.</summary>
        private static bool Fits(RapidData d, RapidParam p)
        {
            return d.Type.Equals(p.Type, StringComparison.OrdinalIgnoreCase) && d.Dims.Count == p.Dims
                && (p.Mode == 4 ? d.Kind == "PER" : p.Mode == 2 || p.Mode == 8 ? d.Kind != "CON" : true);
        }

        /// <summary>
        /// The arguments of a procedure call statement, or null if the statement is no call of a known procedure.
        /// Arguments are separated by commas, optional ones start with a backslash.
        /// </summary>
        public static List<RapidArgument> Call(RapidTask task, RapidModule module, RapidStatement s, out RapidRoutine routine)
        {
            routine = null;
            Match name = Regex.Match(s.Text, @"^(\w+)(?=[\s;\\])");
            if (!name.Success || s.Text.Contains(":=") && !Regex.IsMatch(s.Text, @"^\w+[^:]*\\\w+\s*:="))
                return null;
            routine = FindRoutine(task, name.Groups[1].Value);
            if (routine == null || routine.Kind != "PRC")
                return null;
            string text = module.Text;
            int from = Start(module, s) + name.Length, to = End(module, s) - 1;
            List<int[]> pieces = new List<int[]>();
            int depth = 0, begin = from;
            bool inString = false;
            for (int i = from; i <= to; i++)
            {
                char c = i < to ? text[i] : ',';
                if (c == '"')
                    inString = !inString;
                if (inString)
                    continue;
                if (c == '[' || c == '(')
                    depth++;
                else if (c == ']' || c == ')')
                    depth--;
                else if (depth == 0 && (c == ',' || c == '\\' && i > begin && text.Substring(begin, i - begin).Trim().Length > 0))
                {
                    pieces.Add(new[] { begin, i });
                    begin = c == ',' ? i + 1 : i;
                }
            }
            List<RapidArgument> args = new List<RapidArgument>();
            List<int> required = routine.Params.Where(p => p.Required).Select(p => p.ParNum).Distinct().ToList();
            int positional = 0;
            foreach (int[] piece in pieces)
            {
                int a = piece[0], b = piece[1];
                while (a < b && char.IsWhiteSpace(text[a]))
                    a++;
                while (b > a && char.IsWhiteSpace(text[b - 1]))
                    b--;
                if (a == b)
                    continue;
                RapidArgument arg = new RapidArgument { From = a, To = b, ValueFrom = a, ValueTo = b };
                if (text[a] == '\\')
                {
                    Match opt = Regex.Match(text.Substring(a, b - a), @"^\\(\w+)\s*(:=\s*)?");
                    arg.Optional = true;
                    arg.Param = routine.Params.Find(p => !p.Required && p.Name.Equals(opt.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                    arg.ValueFrom = opt.Groups[2].Success ? a + opt.Length : a + 1;
                }
                else if (positional < required.Count)
                {
                    int parNum = required[positional++];
                    arg.Param = routine.Params.Find(p => p.ParNum == parNum);
                }
                args.Add(arg);
            }
            return args;
        }

        private static List<RapidArgument> CallAt(RapidTask task, RapidModule module, int[] pos, out RapidStatement s, out RapidRoutine routine)
        {
            routine = null;
            s = module.Routines.SelectMany(x => x.Statements).LastOrDefault(x => x.Contains(pos[0], pos[1]));
            return s == null ? null : Call(task, module, s, out routine);
        }

        private static bool IsTarget(RapidParam p)
        {
            return p != null && (p.Type == "robtarget" || p.Type == "jointtarget") && p.Mode == 1;
        }

        #endregion

        #region Objects, symbols and ranges

        private static int ObjectType(RapidModule module, RapidStatement s)
        {
            RapidData data = module.Data.Find(d => d.Declaration == s);
            RapidRoutine routine = module.Routines.Find(x => x.Header == s);
            string word = Regex.Match(s.Text, @"^\w+").Value.ToUpperInvariant();
            if (data != null)
                return data.Kind == "CON" ? 4 : data.Kind == "VAR" ? 5 : 6;
            if (routine != null)
                return routine.Kind == "FUN" ? 7 : routine.Kind == "PRC" ? 8 : 9;
            if (s == module.Statements[0])
                return 3;
            if (word == "IF")
                return s.Text.EndsWith("THEN", StringComparison.OrdinalIgnoreCase) ? 22 : 23;
            if (word == "ELSEIF")
                return 28;
            if (word == "CASE")
                return 29;
            if (word.StartsWith("END") || word == "ELSE" || word == "DEFAULT")
                return 2;
            if (Regex.IsMatch(s.Text, @"^\w+:$"))
                return 13;
            if (Keywords.ContainsKey(word) && word != "IF")
                return Keywords[word];
            return s.Text.Contains(":=") && !s.Text.Contains("\\") ? 21 : 27;
        }

        /// <summary>
        /// Object: "sl sc el ec &lt;RobObjectType&gt; &lt;listNum&gt; &lt;listLen&gt; &lt;data type&gt; &lt;RobExpType&gt;" of the
        /// statement at the position (Statement, Outer), the one before or after it, its routine (Outer2), or the
        /// argument of a call at the position (Inner).
        /// </summary>
        private static Reply GetObject(RapidTask task, RapidModule module, int[] pos, string dest)
        {
            int index = module.Statements.FindLastIndex(x => x.Contains(pos[0], pos[1]));
            if (dest == "Before" || dest == "After")
                index = dest == "Before" ? module.Statements.FindLastIndex(x => Compare(x.EndLine, x.EndColumn, pos[0], pos[1]) < 0)
                    : module.Statements.FindIndex(x => Compare(x.Line, x.Column, pos[0], pos[1]) > 0);
            if (index < 0)
                return Reply.Error();
            RapidStatement s = module.Statements[index];
            RapidRoutine routine = RoutineAt(module, pos);
            if (dest == "Outer2" && routine != null)
                return Reply.Ok(routine.Header.Line + " " + routine.Header.Column + " " + routine.End.EndLine + " " + routine.End.EndColumn + " "
                    + ObjectType(module, routine.Header) + " 0 0 " + (routine.ReturnType ?? "-") + " 0");
            if (dest == "Inner")
            {
                RapidRoutine called;
                List<RapidArgument> args = Call(task, module, s, out called);
                RapidArgument arg = args == null ? null : args.Find(a => module.Before(pos[0], pos[1]) >= a.From && module.Before(pos[0], pos[1]) < a.To);
                if (arg != null)
                {
                    string value = module.Text.Substring(arg.ValueFrom, arg.ValueTo - arg.ValueFrom);
                    int exp = Regex.IsMatch(value, @"^[A-Za-z]\w*$") ? 4 : value.StartsWith("[") ? 2 : Regex.IsMatch(value, @"^(""[^""]*""|[\d.eE+-]+|\*|TRUE|FALSE)$") ? 1 : 8;
                    return Reply.Ok(Span(module, arg.From, arg.To).Replace(',', ' ') + " " + (arg.Optional ? 31 : 30) + " 0 0 " + (arg.Param == null ? "-" : arg.Param.Type) + " " + exp);
                }
            }
            RapidData data = module.Data.Find(d => d.Declaration == s);
            return Reply.Ok(s.Range + " " + ObjectType(module, s) + " 0 0 " + (data != null ? data.Type : "-") + " 0");
        }

        /// <summary>Symbol: "#2;" and the record of the data or routine declared at the position or named by the word there.</summary>
        private static Reply GetSymbol(RapidTask task, RapidModule module, int[] pos)
        {
            RapidData data = module.Data.Find(d => d.Declaration.Contains(pos[0], pos[1]));
            RapidRoutine routine = module.Routines.Find(x => x.Header.Contains(pos[0], pos[1]));
            if (data == null && routine == null)
            {
                int i = module.Before(pos[0], pos[1]), a = i, b = i;
                while (a > 0 && (char.IsLetterOrDigit(module.Text[a - 1]) || module.Text[a - 1] == '_'))
                    a--;
                while (b < module.Text.Length && (char.IsLetterOrDigit(module.Text[b]) || module.Text[b] == '_'))
                    b++;
                string word = module.Text.Substring(a, b - a);
                data = word.Length == 0 ? null : module.FindData(word) ?? task.FindData(word);
                routine = data != null || word.Length == 0 ? null : FindRoutine(task, word);
            }
            if (data != null)
                return Reply.Ok("#2;" + RapidPart.DataSymbol(task, data).Record);
            if (routine == null)
                return Reply.Error();
            RapidModule owner = task.Modules.Find(m => m.Routines.Contains(routine));
            return Reply.Ok("#2;" + RapidPart.RoutineSymbol(routine, owner == null ? "RAPID/" + routine.Name : Url(task, owner) + "/" + routine.Name).Record);
        }

        /// <summary>StatementsRange: "sl sc el ec" from the first to the last statement that the range touches.</summary>
        private static Reply StatementsRange(RapidModule module, int[] beg, int[] end)
        {
            List<RapidStatement> touched = module.Statements.Where(s => Overlaps(s, beg, end)).ToList();
            if (touched.Count == 0)
                return Reply.Error(Reply.E_INVALIDARG, "ERROR no statement");
            return Reply.Ok(touched[0].Line + " " + touched[0].Column + " " + touched.Last().EndLine + " " + touched.Last().EndColumn);
        }

        /// <summary>The span of group g of a match on the text from index offset; empty if the group did not match.</summary>
        private static string Group(RapidModule module, int offset, Match m, int g)
        {
            return m.Groups[g].Success ? Span(module, offset + m.Groups[g].Index, offset + m.Groups[g].Index + m.Groups[g].Length) : "0,0,0,0";
        }

        /// <summary>ObjectChilds "{sl,sc,el,ec}": "[1] &lt;RobObjectType&gt; {range}..." of the object at the range.</summary>
        private static Reply ObjectChilds(RapidTask task, RapidModule module, int[] range)
        {
            List<string> children = new List<string>();
            RapidStatement s = module.Statements.LastOrDefault(x => x.Contains(range[0], range[1]));
            int type = s == null ? 0 : ObjectType(module, s);
            int offset = s == null ? 0 : Start(module, s);
            string text = s == null ? "" : module.Text.Substring(offset, End(module, s) - offset);
            RapidRoutine routine = module.Routines.Find(x => x.Header == s);
            if (type == 3)
            {
                Match m = Regex.Match(text, @"^MODULE\s+(\w+)\s*(?:\((.*)\))?", RegexOptions.IgnoreCase);
                children.Add(Group(module, offset, m, 1));
                foreach (string attribute in new[] { "SYSMODULE", "NOSTEPIN", "VIEWONLY", "READONLY" })
                {
                    Match a = Regex.Match(m.Groups[2].Value, @"\b" + attribute + @"\b", RegexOptions.IgnoreCase);
                    children.Add(a.Success ? Span(module, offset + m.Groups[2].Index + a.Index, offset + m.Groups[2].Index + a.Index + a.Length) : "0,0,0,0");
                }
                children.Add("0,0,0,0");
                children.Add(Span(module.Data.Select(d => d.Declaration).FirstOrDefault(), module.Data.Select(d => d.Declaration).LastOrDefault()));
                children.Add(Span(module.Routines.Select(x => x.Header).FirstOrDefault(), module.Routines.Select(x => x.End).LastOrDefault()));
                children.Add(Span(module.Statements.Last(), module.Statements.Last()));
            }
            else if (type >= 4 && type <= 6)
            {
                Match m = Regex.Match(text, @"^(LOCAL|TASK)?\s*(?:VAR|PERS|CONST)\s+(\w+)\s+(\w+)\s*(\{[^}]*\})?\s*(?::=\s*(.*?))?\s*;", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                for (int g = 1; g <= 5; g++)
                    children.Add(Group(module, offset, m, g));
            }
            else if (type >= 7 && type <= 9)
            {
                Match m = Regex.Match(text, @"^(LOCAL)?\s*(?:PROC|FUNC|TRAP)\s+(?:(\w+)\s+)?(\w+)\s*(?:\((.*)\))?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                string statements = Span(routine.Statements.FirstOrDefault(), routine.Statements.LastOrDefault());
                string end = Span(routine.End, routine.End);
                children.Add(Group(module, offset, m, 1));
                if (type == 7)
                    children.Add(Group(module, offset, m, 2));
                children.Add(Group(module, offset, m, 3));
                if (type != 9)
                    children.Add(m.Groups[4].Length > 0 ? Group(module, offset, m, 4) : "0,0,0,0");
                children.AddRange(new[] { "0,0,0,0", statements });
                if (type == 8)
                    children.Add("0,0,0,0");
                children.AddRange(new[] { "0,0,0,0", "0,0,0,0", end });
            }
            else if (type == 21)
            {
                Match m = Regex.Match(text, @"^(.*?)\s*:=\s*(.*?)\s*;", RegexOptions.Singleline);
                children.Add(Group(module, offset, m, 1));
                children.Add(Group(module, offset, m, 2));
            }
            else if (type == 27)
            {
                RapidRoutine called;
                List<RapidArgument> args = Call(task, module, s, out called);
                children.Add(Span(module, offset, offset + Regex.Match(text, @"^\w+").Length));
                children.Add(args == null || args.Count == 0 ? "0,0,0,0" : Span(module, args[0].From, args.Last().To));
            }
            else
                type = 0;
            return Reply.Ok("[1] " + type + " " + string.Concat(children.Select(c => "{" + c + "}")));
        }

        /// <summary>ObjListExt "-SymUrl url -Type list": "[2] {{sl,sc},{el,ec}}..." of the statements, declarations, parameters or attributes.</summary>
        private static Reply ObjListExt(RapidTask task, RapidModule module, string symbolUrl, string type)
        {
            string[] p = (symbolUrl ?? "").Trim('/').Split('/');
            if (p.Length < 3 || !p[2].Equals(module.Name, StringComparison.OrdinalIgnoreCase) || !p[1].Equals(task.Name, StringComparison.OrdinalIgnoreCase))
                return Reply.Error();
            RapidRoutine routine = p.Length > 3 ? module.FindRoutine(p[3]) : null;
            if (p.Length > 3 && routine == null)
                return Reply.Error();
            List<string> ranges = new List<string>();
            if (routine != null && type == "Statements")
                ranges.AddRange(routine.Statements.Select(s => Span(s, s)));
            else if (routine == null && type == "DataDecls")
                ranges.AddRange(module.Data.Select(d => Span(d.Declaration, d.Declaration)));
            else if (routine == null && type == "RtnDecls")
                ranges.AddRange(module.Routines.Select(x => Span(x.Header, x.End)));
            else if (routine != null && type == "ParDecls" || routine == null && type == "Attribs")
            {
                RapidStatement head = routine != null ? routine.Header : module.Statements[0];
                int offset = Start(module, head);
                Match list = Regex.Match(module.Text.Substring(offset, End(module, head) - offset), @"\((.*)\)", RegexOptions.Singleline);
                foreach (Match item in Regex.Matches(list.Groups[1].Value, @"[^,|\s][^,|]*?(?=\s*(?:[,|]|$))"))
                    ranges.Add(Span(module, offset + list.Groups[1].Index + item.Index, offset + list.Groups[1].Index + item.Index + item.Length));
            }
            return Reply.Ok("[2] " + string.Concat(ranges.Select(r => { string[] x = r.Split(','); return "{{" + x[0] + "," + x[1] + "},{" + x[2] + "," + x[3] + "}}"; })));
        }

        /// <summary>
        /// RoutineArguments "-pos {l,c} -number n -count mark": the arguments of the call at the position, from mark, at most
        /// n (all if n &lt;= 0): "parNo altNo {range} &lt;30 required|31 optional&gt; &lt;data type&gt; 0 0" each.
        /// </summary>
        private static Reply RoutineArguments(RapidTask task, RapidModule module, int[] pos, int number, int mark)
        {
            RapidStatement s;
            RapidRoutine routine;
            List<RapidArgument> args = CallAt(task, module, pos, out s, out routine);
            if (args == null)
                return Reply.Error();
            List<RapidArgument> page = args.Skip(mark).Take(number > 0 ? number : int.MaxValue).ToList();
            IEnumerable<string> items = page.Select(a => (a.Param == null ? 0 : a.Param.ParNum) + " " + (a.Param == null ? 0 : a.Param.AltNum) + " {" + Span(module, a.From, a.To) + "} "
                + (a.Optional ? 31 : 30) + " " + (a.Param == null ? "-" : a.Param.Type) + " 0 0");
            return Reply.Ok("-noelts,all,mark,cc " + page.Count + "," + (mark + page.Count >= args.Count ? 1 : 0) + ", " + (mark + page.Count) + ", " + module.ChangeCount
                + " [2] " + string.Join(" ", items));
        }

        /// <summary>PrefDataTypes "-mark m -noelts -1 -instr i -param p": the data visible in the module that the parameter accepts.</summary>
        private static Reply PrefDataTypes(RapidTask task, RapidModule module, string instruction, string parameter, int mark)
        {
            RapidRoutine routine = FindRoutine(task, instruction);
            RapidParam param = routine == null ? null : routine.Params.Find(p => p.Name.Equals(parameter ?? "", StringComparison.OrdinalIgnoreCase));
            if (param == null)
                return Reply.Error();
            List<RapidData> fit = Visible(task, module).Where(d => Fits(d, param)).Skip(mark).ToList();
            return Reply.Ok("-noelts,all,mark,cc " + fit.Count + ",1," + (mark + fit.Count) + "," + module.ChangeCount + "\t"
                + string.Join(" ", fit.Select(d => "-name " + d.Name + " -type " + d.Type)));
        }

        #endregion

        #region Modify position

        /// <summary>
        /// Modpossible "-BegPos -EndPos": "N {sl,sc,el,ec}...": the target arguments of the motion instructions in the
        /// range, the range of any other statement; none for data outside routines.
        /// </summary>
        private static Reply Modpossible(RapidTask task, RapidModule module, int[] beg, int[] end)
        {
            List<string> ranges = new List<string>();
            foreach (RapidStatement s in module.Routines.SelectMany(x => x.Statements).Where(x => Overlaps(x, beg, end)))
            {
                RapidRoutine routine;
                List<RapidArgument> args = Call(task, module, s, out routine);
                List<RapidArgument> targets = args == null ? new List<RapidArgument>() : args.Where(a => IsTarget(a.Param)).ToList();
                if (targets.Count == 0)
                    ranges.Add(Span(s, s));
                ranges.AddRange(targets.Select(a => Span(module, a.ValueFrom, a.ValueTo)));
            }
            return Reply.Ok(ranges.Count + string.Concat(ranges.Select(r => " {" + r + "}")));
        }

        /// <summary>
        /// Modpos "-BegPos -EndPos -LimitCheck": sets the target of the motion instruction at the range to where the task's
        /// robot is now (with the instruction's tool): the robtarget data it names, or the literal (or *) it has.
        /// </summary>
        private Reply Modpos(RapidTask task, RapidModule module, int[] beg, int[] end)
        {
            RapidStatement s;
            RapidRoutine routine;
            List<RapidArgument> args = CallAt(task, module, beg, out s, out routine);
            RapidArgument target = args == null ? null : args.Find(a => IsTarget(a.Param) && a.Param.Type == "robtarget");
            MotionUnit unit = Device.Part<MotionPart>().MechanicalUnits.Where(u => u.IsRobot).OrderBy(u => u.Task.Equals(task.Name, StringComparison.OrdinalIgnoreCase) ? 0 : 1).FirstOrDefault();
            if (target == null || unit == null)
                return Reply.Error(Reply.E_INVALIDARG, "no motion instruction");
            RapidArgument tool = args.Find(a => a.Param != null && a.Param.Type == "tooldata");
            RapidData toolData = tool == null ? null : Visible(task, module).FirstOrDefault(d => d.Name.Equals(module.Text.Substring(tool.ValueFrom, tool.ValueTo - tool.ValueFrom), StringComparison.OrdinalIgnoreCase));
            double[] frame = { 0, 0, 0, 1, 0, 0, 0 };
            if (toolData != null)
                frame = Regex.Matches(RapidTypes.Format(((List<object>)toolData.Value)[1]), @"[-+\d.eE]+").Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
            double[] p = unit.Position(unit.Joints, frame);
            string literal = "[[" + string.Join(",", p.Take(3).Select(Number)) + "],[" + string.Join(",", p.Skip(3).Select(Number)) + "],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]";
            string value = module.Text.Substring(target.ValueFrom, target.ValueTo - target.ValueFrom);
            RapidData data = Visible(task, module).FirstOrDefault(d => d.Name.Equals(value, StringComparison.OrdinalIgnoreCase) && d.Type == "robtarget");
            RapidPart rapid = Device.Part<RapidPart>();
            string error;
            if (data == null)
                error = rapid.SetText(task, module, module.Text.Substring(0, target.ValueFrom) + literal + module.Text.Substring(target.ValueTo), false);
            else
            {
                int from = Start(data.Module, data.Declaration), to = End(data.Module, data.Declaration);
                string declaration = Regex.Replace(data.Module.Text.Substring(from, to - from), @"(\s*:=.*)?;$", " := " + literal + ";", RegexOptions.Singleline);
                error = rapid.SetText(task, data.Module, data.Module.Text.Substring(0, from) + declaration + data.Module.Text.Substring(to), false);
            }
            return error == null ? Reply.Ok("-CC " + module.ChangeCount) : Reply.Error(Reply.E_INVALIDARG, error);
        }

        private static string Number(double value)
        {
            return System.Math.Round(value, 3).ToString("0.###", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Templates, pick lists

        /// <summary>The first free name of a new data of a type: reg1... for num, else the type's name and a number.</summary>
        private static string NewName(RapidTask task, string type)
        {
            string prefix = type == "num" ? "reg" : type;
            int n = 1;
            while (task.FindData(prefix + n) != null)
                n++;
            return prefix + n;
        }

        /// <summary>
        /// RulesInstr "-Name type -Line l -Col c -DataType": "1 0 1 #{{1} {TRUE} {type} {TRUE} {name} {value} {type} {kind} {0}}" of
        /// a new data of the type, persistent if instructions take the type as PERS.
        /// </summary>
        private static Reply DataTemplate(RapidTask task, string typeName)
        {
            RapidType type;
            if (typeName == null || !RapidTypes.Types.TryGetValue(typeName, out type))
                return Reply.Error();
            bool pers = RapidTypes.Routines.Values.SelectMany(x => x.Params).Any(p => p.Type == type.Name && p.Mode == 4);
            return Reply.Ok("1 0 1 #{{1} {TRUE} {" + type.Name + "} {TRUE} {" + NewName(task, type.Name) + "} {" + RapidTypes.Format(RapidTypes.Default(type.Name, null))
                + "} {" + type.Name + "} {" + (pers ? "PERS" : "VAR") + "} {0}}");
        }

        /// <summary>
        /// RulesInstr "-Name instr -Line l -Col c [-ParNum p -AltNum a]": "[2] selpar {n} {0} {1} #{{argNo} {required} {name}
        /// {decData} {symbol} {value} {type} {kind} {nDim} {0}} #..." of the required arguments (and the asked parameter), each
        /// with the first data visible that fits, * for a target, else &lt;EXP&gt; or &lt;VAR&gt; and the type's default value.
        /// </summary>
        private static Reply InstructionTemplate(RapidTask task, RapidModule module, string name, int[] pos, int parNum, int altNum)
        {
            RapidRoutine routine = FindRoutine(task, name);
            if (routine == null || routine.Kind != "PRC" || RoutineAt(module, pos) == null)
                return Reply.Error();
            List<RapidParam> args = routine.Params.Where(p => p.Required && p.AltNum <= 1 || p.ParNum == parNum && p.AltNum == altNum).ToList();
            if (parNum > 0 && !args.Any(p => p.ParNum == parNum))
                return Reply.Error();
            StringBuilder sb = new StringBuilder("[2] " + (parNum > 0 ? 1 : 0) + " {" + args.Count + "} {0} {1} #");
            foreach (RapidParam p in args)
            {
                RapidData data = Visible(task, module).FirstOrDefault(d => Fits(d, p));
                string symbol = data != null ? data.Name : IsTarget(p) ? "*" : p.Mode == 1 ? "<EXP>" : "<VAR>";
                string value = data != null || IsTarget(p) ? "" : RapidTypes.Format(RapidTypes.Default(p.Type, Enumerable.Repeat(1, p.Dims).ToList()));
                string kind = data != null ? (data.Kind == "CON" ? "CONST" : data.Kind == "PER" ? "PERS" : "VAR") : p.Mode == 4 ? "PERS" : p.Mode == 1 ? "CONST" : "VAR";
                sb.Append((p == args[0] ? "" : " #") + "{{" + p.ParNum + "} {" + (p.Required ? "TRUE" : "FALSE") + "} {" + p.Name + "} {FALSE} {" + symbol + "} {" + value
                    + "} {" + p.Type + "} {" + kind + "} {" + p.Dims + "} {0}}");
            }
            return Reply.Ok(sb.ToString());
        }

        /// <summary>
        /// Pallet "-Pallet index": "name#rapidName#alt#type#keyword" of the instructions and keywords of a pick list,
        /// from the built-in routines: motion (target parameters), I/O (signals), communication (TP...), mathematics (functions).
        /// </summary>
        private static Reply PickList(RapidTask task, string index)
        {
            int i;
            if (!int.TryParse(index, out i) || i < 1 || i >= PickLists.Length)
                return Reply.Error(Reply.E_INVALIDARG, "no pick list " + index);
            List<string> items = new List<string>();
            foreach (KeyValuePair<string, int> k in Keywords)
                if (i == 2 && k.Key != ":=" && k.Key != "Comment" || i == 3 && k.Key == "Comment" || i == 1 && Common.Contains(k.Key))
                    items.Add(k.Key + "#" + (k.Key == "Compact IF" ? "IF" : k.Key) + "#0#" + k.Value + "#1");
            foreach (RapidRoutine r in RapidTypes.Routines.Values.OrderBy(x => x.Name, StringComparer.Ordinal))
            {
                bool motion = r.Params.Any(IsTarget), io = r.Params.Any(p => p.Type.StartsWith("signal")), tp = r.Name.StartsWith("TP");
                if (i == 1 && Common.Contains(r.Name) || i == 5 && motion || i == 6 && io || i == 7 && tp || i == 11 && r.Kind == "FUN"
                    || i == 10 && r.Kind == "PRC" && !motion && !io && !tp)
                    items.Add(r.Name + "#" + r.Name + "#0#" + (r.Kind == "FUN" ? 33 : 27) + "#0");
            }
            return Array(items, 0, 0);
        }

        #endregion
    }
}
