// Stand-in for an IRC5 paint robot controller: RAPID tasks, their modules, symbols, data values and module text.
using System.Text;
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// A RAPID task (SYS CAB_TASKS) and its modules.
    /// </summary>
    public class RapidTask
    {
        public string Name;
        public bool Motion;
        public readonly List<RapidModule> Modules = new List<RapidModule>();

        public RapidModule FindModule(string name)
        {
            return Modules.Find(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A data of the task's modules, found by name (global ones first).</summary>
        public RapidData FindData(string name)
        {
            RapidData found = null;
            foreach (RapidModule m in Modules)
            {
                RapidData d = m.FindData(name);
                if (d != null && (found == null || found.Local))
                    found = d;
            }
            return found;
        }

        public int ChangeCount
        {
            get { return Modules.Sum(m => m.ChangeCount); }
        }
    }

    /// <summary>
    /// One symbol as RCP describes it: "name;url;TYPE;fields...;" (see the library's RobSymbolFactory).
    /// </summary>
    public class RapidSymbol
    {
        public string Name;
        public string Url;
        public string Kind;
        public int Bit;
        public string DataType;
        public readonly List<object> Fields = new List<object>();

        private static readonly string[] Kinds = { "ATM", "REC", "ALI", "RCP", "CON", "VAR", "PER", "PAR", "LAB", "FOR", "FUN", "PRC", "TRP", "MOD", "TSK" };

        public RapidSymbol(string name, string url, string kind, params object[] fields)
        {
            Name = name;
            Url = url;
            Kind = kind;
            Bit = 1 << Array.IndexOf(Kinds, kind);
            Fields.AddRange(fields);
        }

        public string Record
        {
            get { return Name + ";" + Url + ";" + Kind + ";" + string.Join(";", Fields) + ";"; }
        }

        /// <summary>The SymbolProperties form: "#2;TYPE;fields".</summary>
        public string Properties
        {
            get { return "#2;" + Kind + ";" + string.Join(";", Fields); }
        }
    }

    /// <summary>
    /// RAPID: the tasks of SYS CAB_TASKS, each with its modules loaded from the disk (the program modules of
    /// %HOME% for the first task, the system modules SYS CAB_TASK_MODULES names), the built-in types and routines,
    /// symbol searches, data values and module text editing. A change of a module's text is pushed as
    /// TaskChanged of the task, a change of a data value as Value of the data.
    /// </summary>
    public class RapidPart : Part
    {
        public readonly List<RapidTask> Tasks = new List<RapidTask>();
        private string _buffer;

        public RapidPart(Device device) : base(device)
        {
        }

        public override void Start()
        {
            CfgPart cfg = Device.Part<CfgPart>();
            string home = Device.Part<SystemPart>().Environment("HOME");
            foreach (CfgInstance t in cfg.Instances("SYS", "CAB_TASKS"))
            {
                RapidTask task = new RapidTask { Name = t.Name, Motion = t["MotionTask"] != null };
                if (Tasks.Count == 0)
                    foreach (string file in Directory.GetFiles(Device.Disk(home), "*.mod").OrderBy(f => f, StringComparer.Ordinal))
                        Load(task, "HOME:/" + Path.GetFileName(file));
                foreach (CfgInstance m in cfg.Instances("SYS", "CAB_TASK_MODULES"))
                    if (m["Task"] == null || m["Task"].Equals(task.Name, StringComparison.OrdinalIgnoreCase))
                        Load(task, m["File"]);
                Tasks.Add(task);
            }
        }

        private void Load(RapidTask task, string file)
        {
            string path = Device.Disk(file.StartsWith("/") ? file : Device.Part<SystemPart>().Environment("HOME") + file.Substring(file.IndexOf(':') + 1));
            string error;
            RapidModule module = RapidModule.Parse(File.ReadAllText(path, Encoding.Latin1), out error);
            if (module == null)
            {
                Console.Error.WriteLine("virtual controller: {0}: {1}", file, error);
                return;
            }
            module.FileName = file;
            task.Modules.Add(module);
        }

        /// <summary>Writes each task's modules as loaded (persistents with their values) into folder/&lt;task&gt; (a local path).</summary>
        public void Backup(string folder)
        {
            foreach (RapidTask task in Tasks)
            {
                Directory.CreateDirectory(Path.Combine(folder, task.Name));
                foreach (RapidModule module in task.Modules)
                    File.WriteAllText(Path.Combine(folder, task.Name, Path.GetFileName(module.FileName)), PersText(module), Encoding.Latin1);
            }
        }

        /// <summary>Loads the modules of folder/&lt;task&gt; (a path on the disk) in place of each task's modules.</summary>
        public void Restore(string folder)
        {
            foreach (RapidTask task in Tasks)
                if (Directory.Exists(Device.Disk(folder + "/" + task.Name)))
                {
                    task.Modules.Clear();
                    foreach (string file in Directory.GetFiles(Device.Disk(folder + "/" + task.Name)).OrderBy(f => f, StringComparer.Ordinal))
                        Load(task, folder + "/" + task.Name + "/" + Path.GetFileName(file));
                }
        }

        public RapidTask FindTask(string name)
        {
            return Tasks.Find(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public override Reply Handle(Request r)
        {
            string[] segs = r.Url.Split('/');
            if (!segs[0].Equals("RAPID", StringComparison.OrdinalIgnoreCase) || r.Op == "QSENDB")
                return null;
            if (r.Property == "SymbolProperties" && r.Op == "GET")
            {
                RapidSymbol symbol = Lookup(r.Args.Trim('/').Split('/'));
                return symbol == null ? Reply.Error(Reply.E_INVALIDARG) : Reply.Ok(symbol.Properties);
            }
            if (r.Property == "SearchSymbols" && r.Op == "GET")
                return Search(r);
            RapidTask task = segs.Length > 1 ? FindTask(segs[1]) : null;
            if (r.Property == "Childs" && r.Op == "GET")
            {
                if (segs.Length == 1)
                    return Reply.Array(Tasks.Select(t => t.Name + ";TSK"));
                if (segs.Length == 2 && task != null)
                    return Reply.Array(task.Modules.Select(m => m.Name + (m.SysModule ? ";SYS" : ";PRG")));
            }
            if (task == null)
                return null;
            if (r.Property == "Value")
                return Value(r, task, segs.Skip(2).ToArray());
            if (segs.Length == 2)
            {
                if (r.Is("SET", r.Url, "SaveModule"))
                    return Save(task, r.Arg("Name"), r.Arg("File"));
                if (r.Is("GET", r.Url, "SymbolDecl"))
                    return SymbolDecl(r.Args);
                if (r.Is("GET", r.Url, "ValidateData"))
                    return ValidateData(r.Args);
                return null;
            }
            RapidModule module = task.FindModule(segs[2]);
            if (module == null || segs.Length > 3)
                return r.Property == "ValidateData" ? ValidateData(r.Args) : null;
            return HandleModule(r, task, module);
        }


        #region Symbols

        private static RapidSymbol TypeSymbol(RapidType t)
        {
            if (t.Kind == "ATM")
                return new RapidSymbol(t.Name, "RAPID/" + t.Name, "ATM", 1, t.Size, t.ValueType, "N/A", "N/A", 0, 0, 0);
            if (t.Kind == "REC")
                return new RapidSymbol(t.Name, "RAPID/" + t.Name, "REC", 1, 0, t.Size, 1, t.Components.Count, 0, 0, 0) { DataType = t.Name };
            return new RapidSymbol(t.Name, "RAPID/" + t.Name, "ALI", 1, 0, 0, "RAPID/" + t.Base, t.Base, 0, 0, 0) { DataType = t.Base };
        }

        /// <summary>The components of a record type, last first (as the library reads them).</summary>
        private static IEnumerable<RapidSymbol> ComponentSymbols(RapidType t)
        {
            int offset = 0;
            List<RapidSymbol> list = new List<RapidSymbol>();
            for (int i = 0; i < t.Components.Count; i++)
            {
                string type = t.Components[i].Value;
                list.Insert(0, new RapidSymbol(t.Components[i].Key, "RAPID/" + t.Name + "/" + t.Components[i].Key, "RCP", 1, 0, "RAPID/" + type, type, i + 1, offset) { DataType = type });
                offset += RapidTypes.Types[type].Size;
            }
            return list;
        }

        internal static RapidSymbol RoutineSymbol(RapidRoutine r, string url)
        {
            int local = r.Local ? 1 : 0;
            int nPar = r.Params.Count == 0 ? 0 : r.Params.Max(p => p.ParNum);
            if (r.Kind == "FUN")
                return new RapidSymbol(r.Name, url, "FUN", 1, 0, local, "RAPID/" + r.ReturnType, r.ReturnType, nPar, 0, 0) { DataType = r.ReturnType };
            if (r.Kind == "PRC")
                return new RapidSymbol(r.Name, url, "PRC", 1, local, nPar, 0, 0);
            return new RapidSymbol(r.Name, url, "TRP", 1, local, 0, 0);
        }

        /// <summary>The parameters of a routine, last first (as the library reads them).</summary>
        private static IEnumerable<RapidSymbol> ParamSymbols(RapidRoutine r, string url)
        {
            return r.Params.Select(p => new RapidSymbol(p.Name, url + "/" + p.Name, "PAR", 1, 0, "RAPID/" + p.Type, p.Type, p.Required ? 1 : 0, p.Mode, p.Dims, p.ParNum, p.AltNum, 0) { DataType = p.Type }).Reverse();
        }

        internal static RapidSymbol DataSymbol(RapidTask task, RapidData d)
        {
            List<object> f = new List<object> { 1, 0, d.Local ? 1 : 0 };
            if (d.Kind == "PER")
                f.Add(0);
            f.Add("RAPID/" + d.Type);
            f.Add(d.Type);
            f.Add(d.Dims.Count);
            if (d.Kind != "CON")
                f.Add(0);
            f.Add(0);
            f.Add(0);
            f.AddRange(d.Dims.Cast<object>());
            if (d.Kind == "VAR")
                f.Add(0);
            return new RapidSymbol(d.Name, "RAPID/" + task.Name + "/" + d.Module.Name + "/" + d.Name, d.Kind, f.ToArray()) { DataType = d.Type };
        }

        private static RapidSymbol ModuleSymbol(RapidTask task, RapidModule m)
        {
            return new RapidSymbol(m.Name, "RAPID/" + task.Name + "/" + m.Name, "MOD", 1, m.SysModule ? 1 : 0, 0, m.NoView ? 1 : 0, m.NoStepIn ? 1 : 0,
                m.ViewOnly ? 1 : 0, m.ReadOnly ? 1 : 0, m.FileName, 0, m.Changed ? 1 : 0, m.ChangeCount);
        }

        /// <summary>The symbols declared in a module: its data, then its routines.</summary>
        private static IEnumerable<RapidSymbol> ModuleSymbols(RapidTask task, RapidModule m, bool globalOnly)
        {
            foreach (RapidData d in m.Data)
                if (!globalOnly || !d.Local)
                    yield return DataSymbol(task, d);
            foreach (RapidRoutine r in m.Routines)
                if (!globalOnly || !r.Local)
                    yield return RoutineSymbol(r, "RAPID/" + task.Name + "/" + m.Name + "/" + r.Name);
        }

        /// <summary>The symbol of a url "RAPID/..." (no leading slash), or null.</summary>
        private RapidSymbol Lookup(string[] p)
        {
            if (p.Length < 2 || !p[0].Equals("RAPID", StringComparison.OrdinalIgnoreCase))
                return null;
            RapidType type;
            RapidRoutine routine;
            if (RapidTypes.Types.TryGetValue(p[1], out type))
                return p.Length == 2 ? TypeSymbol(type) : p.Length == 3 ? ComponentSymbols(type).FirstOrDefault(s => s.Name.Equals(p[2], StringComparison.OrdinalIgnoreCase)) : null;
            if (RapidTypes.Routines.TryGetValue(p[1], out routine))
                return p.Length == 2 ? RoutineSymbol(routine, "RAPID/" + routine.Name) : p.Length == 3 ? ParamSymbols(routine, "RAPID/" + routine.Name).FirstOrDefault(s => s.Name.Equals(p[2], StringComparison.OrdinalIgnoreCase)) : null;
            RapidTask task = FindTask(p[1]);
            if (task == null)
                return null;
            if (p.Length == 2)
                return new RapidSymbol(task.Name, "RAPID/" + task.Name, "TSK", 1, task.ChangeCount);
            RapidModule module = task.FindModule(p[2]);
            if (module == null)
            {
                // a global symbol of the task, without its module
                return p.Length != 3 ? null : task.Modules.SelectMany(m => ModuleSymbols(task, m, true)).FirstOrDefault(s => s.Name.Equals(p[2], StringComparison.OrdinalIgnoreCase));
            }
            if (p.Length == 3)
                return ModuleSymbol(task, module);
            RapidSymbol symbol = ModuleSymbols(task, module, false).FirstOrDefault(s => s.Name.Equals(p[3], StringComparison.OrdinalIgnoreCase));
            routine = module.FindRoutine(p[3]);
            if (p.Length == 4 || symbol == null)
                return symbol;
            return p.Length == 5 && routine != null ? ParamSymbols(routine, symbol.Url).FirstOrDefault(s => s.Name.Equals(p[4], StringComparison.OrdinalIgnoreCase)) : null;
        }

        /// <summary>
        /// SearchSymbols: "&lt;mark&gt; -1 [-URL scope] [-SymTyp bits] [-RegExp "re"] [-TypURL url|-DatTyp type] [-View n] [-Recursive] ...",
        /// in the scope of the request's url or of -URL.
        /// </summary>
        private Reply Search(Request r)
        {
            string url = r.Arg("URL");
            string[] scope = (string.IsNullOrEmpty(url) ? r.Url : url).Trim('/').Split('/');
            int symTyp;
            if (!int.TryParse(r.Arg("SymTyp"), out symTyp))
                symTyp = 0x7FFF;
            string regExp = r.Arg("RegExp");
            string typUrl = r.Arg("TypURL");
            string datTyp = r.Arg("DatTyp");
            List<RapidSymbol> found = new List<RapidSymbol>();
            RapidType type;
            RapidRoutine routine;
            if (scope.Length == 1)
            {
                found.AddRange(RapidTypes.Types.Values.Select(TypeSymbol));
                found.AddRange(RapidTypes.Routines.Values.Select(x => RoutineSymbol(x, "RAPID/" + x.Name)));
            }
            else if (RapidTypes.Types.TryGetValue(scope[1], out type))
            {
                if (type.Kind == "REC")
                    found.AddRange(ComponentSymbols(type));
            }
            else if (RapidTypes.Routines.TryGetValue(scope[1], out routine))
                found.AddRange(ParamSymbols(routine, "RAPID/" + routine.Name));
            else
            {
                RapidTask task = FindTask(scope[1]);
                RapidModule module = task == null || scope.Length < 3 ? null : task.FindModule(scope[2]);
                if (task != null && scope.Length == 2)
                {
                    foreach (RapidModule m in task.Modules)
                    {
                        found.Add(ModuleSymbol(task, m));
                        found.AddRange(ModuleSymbols(task, m, true));
                    }
                }
                else if (module != null && scope.Length == 3)
                {
                    found.AddRange(ModuleSymbols(task, module, false));
                    if (r.Arg("Recursive") != null)
                        foreach (RapidRoutine x in module.Routines)
                            found.AddRange(ParamSymbols(x, "RAPID/" + task.Name + "/" + module.Name + "/" + x.Name));
                    if (r.Arg("View") != null)
                        foreach (RapidModule m in task.Modules)
                            if (m != module)
                                found.AddRange(ModuleSymbols(task, m, true));
                }
                else if (module != null && scope.Length == 4 && (routine = module.FindRoutine(scope[3])) != null)
                    found.AddRange(ParamSymbols(routine, "RAPID/" + task.Name + "/" + module.Name + "/" + routine.Name));
                else
                    return Reply.Error(Reply.E_INVALIDARG);
            }
            found = found.Where(s => (s.Bit & symTyp) != 0
                && (string.IsNullOrEmpty(regExp) || Regex.IsMatch(s.Name, regExp, RegexOptions.IgnoreCase))
                && (string.IsNullOrEmpty(typUrl) || string.Equals("RAPID/" + s.DataType, typUrl.Trim('/'), StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(datTyp) || string.Equals(s.DataType, datTyp, StringComparison.OrdinalIgnoreCase))).ToList();
            int mark;
            int.TryParse(r.Args.Split(' ')[0], out mark);
            found = found.Skip(mark).ToList();
            return Reply.Ok(mark + ";" + found.Count + ";1;#2;" + string.Concat(found.Select(s => s.Record)));
        }

        /// <summary>SymbolDecl: the range of a symbol's declaration, "startLine startColumn endLine endColumn".</summary>
        private Reply SymbolDecl(string symbolUrl)
        {
            string[] p = symbolUrl.Trim('/').Split('/');
            RapidTask task = p.Length > 1 ? FindTask(p[1]) : null;
            if (task == null || p.Length < 3)
                return Reply.Error(Reply.E_INVALIDARG);
            RapidModule module = task.FindModule(p[2]);
            if (module != null && p.Length == 3)
                return Reply.Ok(module.Statements[0].Line + " " + module.Statements[0].Column + " " + module.Statements.Last().EndLine + " " + module.Statements.Last().EndColumn);
            string name = module == null ? p[2] : p.Length > 3 ? p[3] : "";
            RapidData data = module == null ? task.FindData(name) : module.FindData(name);
            if (data != null)
                return Reply.Ok(data.Declaration.Range);
            RapidRoutine routine = (module == null ? task.Modules : new List<RapidModule> { module }).Select(m => m.FindRoutine(name)).FirstOrDefault(x => x != null);
            if (routine != null)
                return Reply.Ok(routine.Header.Line + " " + routine.Header.Column + " " + routine.End.EndLine + " " + routine.End.EndColumn);
            return Reply.Error(Reply.E_INVALIDARG);
        }

        #endregion

        #region Values

        /// <summary>Value of "[module/]name[{i,j}]" below the task: get, or set with a literal of the data's type.</summary>
        private Reply Value(Request r, RapidTask task, string[] p)
        {
            Match m = Regex.Match(string.Join("/", p), @"^(?:(\w+)/)?(\w+)(?:\{([\d,\s]+)\})?$");
            if (!m.Success)
                return Reply.Error(Reply.E_INVALIDARG);
            RapidModule module = m.Groups[1].Success ? task.FindModule(m.Groups[1].Value) : null;
            RapidData data = m.Groups[1].Success ? (module == null ? null : module.FindData(m.Groups[2].Value)) : task.FindData(m.Groups[2].Value);
            if (data == null)
                return null;
            if (r.Op == "SUB")
                return null;
            List<int> index = m.Groups[3].Success ? m.Groups[3].Value.Split(',').Select(s => int.Parse(s.Trim())).ToList() : new List<int>();
            if (index.Count > data.Dims.Count || index.Where((i, n) => i < 1 || i > data.Dims[n]).Any())
                return Reply.Error(Reply.E_INVALIDARG);
            List<object> parent = null;
            object value = data.Value;
            foreach (int i in index)
            {
                parent = (List<object>)value;
                value = parent[i - 1];
            }
            if (r.Op == "GET")
                return Reply.Ok(RapidTypes.Format(value));
            if (r.Op != "SET")
                return null;
            if (data.Kind == "CON")
                return Reply.Error(Reply.E_REJECT, "constant");
            object checkedValue = RapidTypes.Check(RapidTypes.Parse(r.Args), data.Type, data.Dims.Skip(index.Count).ToList());
            if (checkedValue == null)
                return Reply.Error(Reply.E_INVALIDARG, "not a " + data.Type);
            if (parent == null)
                data.Value = checkedValue;
            else
                parent[index.Last() - 1] = checkedValue;
            string text = RapidTypes.Format(data.Value);
            Device.Publish("RAPID/" + task.Name + "/" + data.Name, "Value", text);
            Device.Publish("RAPID/" + task.Name + "/" + data.Module.Name + "/" + data.Name, "Value", text);
            return Reply.Ok();
        }

        /// <summary>ValidateData: "&lt;type&gt; &lt;value&gt;" is accepted if the value is a literal of the type.</summary>
        private static Reply ValidateData(string args)
        {
            int space = args.IndexOf(' ');
            if (space < 0)
                return Reply.Error(Reply.E_INVALIDARG);
            return RapidTypes.Check(RapidTypes.Parse(args.Substring(space + 1)), args.Substring(0, space), null) == null
                ? Reply.Error(Reply.E_INVALIDARG, "not a " + args.Substring(0, space)) : Reply.Ok();
        }

        #endregion

        #region Module text

        private Reply HandleModule(Request r, RapidTask task, RapidModule module)
        {
            switch (r.Op + " " + r.Property)
            {
                case "GET ChangeCount": return Reply.Ok("-CC " + module.ChangeCount);
                case "GET ModInfo": return Reply.Ok(module.ModInfo);
                case "GET Text": return Reply.Ok("-CC " + module.ChangeCount + " -Text;" + module.Text);
                case "SET Text": return SetTextFromFile(task, module, r.Arg("FilePath"));
                case "GET TextRange": return GetTextRange(module, r);
                case "SET TextRange": return SetTextRange(task, module, r.Args);
                case "GET SearchText":
                    int found = module.Text.IndexOf(r.Arg("Text") ?? "", Before(module, r.Arg("BegPos")), StringComparison.OrdinalIgnoreCase);
                    int line = 0, column = 0;
                    if (found >= 0)
                        module.Position(found, out line, out column);
                    return Reply.Ok(line + "," + column + " -CC " + module.ChangeCount);
                case "GET SymbolDecl": return SymbolDecl(r.Args);
                case "SET CopyToBuffer":
                    int[] beg = Pos(r.Arg("BegPos")), end = Pos(r.Arg("EndPos"));
                    int from = module.Before(beg[0], beg[1]);
                    _buffer = module.Text.Substring(from, System.Math.Max(0, module.After(end[0], end[1]) - from));
                    return Reply.Ok();
                case "SET PasteFromBuffer":
                    if (_buffer == null)
                        return Reply.Error(Reply.E_REJECT, "buffer empty");
                    return Edit(task, module, r.Arg("InsMode"), Pos(r.Arg("BegPos")), Pos(r.Arg("EndPos")), r.Arg("QMode"), _buffer);
                case "GET SyncPersStatus":
                    return Reply.Ok("-Status " + (module.Data.All(d => d.Kind != "PER" || Synchronized(d)) ? 1 : 0));
                case "SET SyncPers": return SyncPers(task, module);
                case "GET ValidateData": return ValidateData(r.Args);
            }
            return null;
        }

        private static int[] Pos(string text)
        {
            string[] p = (text ?? "1,1").Split(',');
            return new[] { int.Parse(p[0]), int.Parse(p[1]) };
        }

        private static int Before(RapidModule module, string position)
        {
            int[] p = Pos(position);
            return module.Before(p[0], p[1]);
        }

        private static Reply GetTextRange(RapidModule module, Request r)
        {
            int[] beg = Pos(r.Arg("BegPos")), end = Pos(r.Arg("EndPos"));
            int status = 0;
            if (end[0] > module.LineCount)
            {
                end[0] = module.LineCount;
                end[1] = module.LineLength(end[0]);
                status = 2;
            }
            end[1] = System.Math.Min(end[1], module.LineLength(end[0]));
            int from = module.Before(beg[0], beg[1]);
            string text = module.Text.Substring(from, System.Math.Max(0, module.After(end[0], end[1]) - from));
            return Reply.Ok("-Head " + beg[0] + "," + beg[1] + ";" + end[0] + "," + end[1] + ";" + status + ";" + text.Length + ";" + text);
        }

        /// <summary>TextRange: "-InsMode After|Before|Replace -BegPos l,c -EndPos l,c -QMode Try|Force -Text &lt;length&gt; &lt;text&gt;".</summary>
        private Reply SetTextRange(RapidTask task, RapidModule module, string args)
        {
            Match m = Regex.Match(args, @"^-InsMode (\w+) -BegPos (\d+,\d+) -EndPos (\d+,\d+) -QMode (\w+) -Text (\d+) (.*)$", RegexOptions.Singleline);
            if (!m.Success || m.Groups[6].Value.Length < int.Parse(m.Groups[5].Value))
                return Reply.Error(Reply.E_INVALIDARG);
            return Edit(task, module, m.Groups[1].Value, Pos(m.Groups[2].Value), Pos(m.Groups[3].Value), m.Groups[4].Value, m.Groups[6].Value.Substring(0, int.Parse(m.Groups[5].Value)));
        }

        /// <summary>
        /// Inserts the text after the end position, before the start position, or in place of the range (ends included).
        /// In query mode Try a text that is no longer a module is refused; Force keeps it.
        /// </summary>
        private Reply Edit(RapidTask task, RapidModule module, string mode, int[] beg, int[] end, string queryMode, string text)
        {
            int from, to;
            switch (mode)
            {
                case "After": from = to = module.After(end[0], end[1]); break;
                case "Before": from = to = module.Before(beg[0], beg[1]); break;
                case "Replace":
                    from = module.Before(beg[0], beg[1]);
                    to = System.Math.Max(from, module.After(end[0], end[1]));
                    break;
                default: return Reply.Error(Reply.E_INVALIDARG);
            }
            string error = SetText(task, module, module.Text.Substring(0, from) + text + module.Text.Substring(to), queryMode == "Force");
            return error == null ? Reply.Ok("-CC " + module.ChangeCount) : Reply.Error(Reply.E_INVALIDARG, error);
        }

        private Reply SetTextFromFile(RapidTask task, RapidModule module, string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(Device.Disk(path)))
                return Reply.Error(Reply.E_INVALIDARG, "no file");
            string text = File.ReadAllText(Device.Disk(path), Encoding.Latin1);
            File.Delete(Device.Disk(path));
            string error = SetText(task, module, text, false);
            return error == null ? Reply.Ok("-CC " + module.ChangeCount) : Reply.Error(Reply.E_INVALIDARG, error);
        }

        /// <summary>
        /// Replaces the module's text and reads its declarations again; a data whose declaration did not change keeps its
        /// value. Raises TaskChanged. Returns the syntax error (the text is kept anyway if forced), or null.
        /// </summary>
        public string SetText(RapidTask task, RapidModule module, string text, bool force)
        {
            string error;
            RapidModule parsed = RapidModule.Parse(text, out error);
            if (parsed == null && !force)
                return error;
            if (parsed != null)
            {
                foreach (RapidData d in parsed.Data)
                {
                    RapidData old = module.FindData(d.Name);
                    if (old != null && old.Kind == d.Kind && old.Type == d.Type && old.Dims.SequenceEqual(d.Dims) && old.Init == d.Init)
                        d.Value = old.Value;
                    d.Module = module;
                }
                module.Statements = parsed.Statements;
                module.Data = parsed.Data;
                module.Routines = parsed.Routines;
                module.NoView = parsed.NoView;
                module.NoStepIn = parsed.NoStepIn;
                module.ViewOnly = parsed.ViewOnly;
                module.ReadOnly = parsed.ReadOnly;
            }
            module.Text = text.Replace("\r\n", "\n");
            module.ChangeCount++;
            module.Changed = true;
            Device.Publish("RAPID/" + task.Name, "TaskChanged", "-Type module -Task " + task.Name + " -CC " + module.ChangeCount + " -Module " + module.Name);
            return null;
        }

        private static bool Synchronized(RapidData d)
        {
            object init = RapidTypes.Check(RapidTypes.Parse(d.Init), d.Type, d.Dims);
            return init != null && RapidTypes.Format(init) == RapidTypes.Format(d.Value);
        }

        /// <summary>The module's text with the current values of its persistents in their declarations.</summary>
        private static string PersText(RapidModule module)
        {
            string text = module.Text;
            foreach (RapidData d in module.Data.Where(x => x.Kind == "PER" && !Synchronized(x)).OrderByDescending(x => x.Declaration.Line))
            {
                int from = module.Before(d.Declaration.Line, d.Declaration.Column);
                int to = module.After(d.Declaration.EndLine, d.Declaration.EndColumn);
                string declaration = Regex.Replace(d.Declaration.Text, @"(\s*:=.*)?;$", " := " + RapidTypes.Format(d.Value) + ";", RegexOptions.Singleline);
                text = text.Substring(0, from) + declaration + text.Substring(to);
            }
            return text;
        }

        /// <summary>SyncPers: writes the current values of the module's persistents into their declarations.</summary>
        private Reply SyncPers(RapidTask task, RapidModule module)
        {
            string text = PersText(module);
            if (text != module.Text)
                SetText(task, module, text, true);
            return Reply.Ok();
        }

        /// <summary>SaveModule: writes the module's text to the file asked ("-File "/hd0a/..." -Name module").</summary>
        private Reply Save(RapidTask task, string name, string file)
        {
            RapidModule module = name == null ? null : task.FindModule(name);
            if (module == null || string.IsNullOrEmpty(file) || !Directory.Exists(Path.GetDirectoryName(Device.Disk(file))))
                return Reply.Error(Reply.E_INVALIDARG);
            File.WriteAllText(Device.Disk(file), module.Text, Encoding.Latin1);
            string home = Device.Part<SystemPart>().Environment("HOME");
            module.FileName = file.StartsWith(home + "/", StringComparison.OrdinalIgnoreCase) ? "HOME:" + file.Substring(home.Length) : file;
            module.Changed = false;
            return Reply.Ok();
        }

        #endregion
    }
}
