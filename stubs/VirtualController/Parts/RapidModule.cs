// Stand-in for an IRC5 paint robot controller: a RAPID module, kept as text, with the declarations read from it.
using System.Text;
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// One statement of a module's text: a declaration, a routine's head or end, or a statement of a routine,
    /// with its range (1-based lines and columns, the end inclusive).
    /// </summary>
    public class RapidStatement
    {
        public string Text;
        public int Line;
        public int Column;
        public int EndLine;
        public int EndColumn;

        public string Range
        {
            get { return Line + " " + Column + " " + EndLine + " " + EndColumn; }
        }

        public bool Contains(int line, int column)
        {
            return (line > Line || line == Line && column >= Column) && (line < EndLine || line == EndLine && column <= EndColumn);
        }
    }

    /// <summary>
    /// A data declaration: CON, VAR or PER, its type, name, dimensions, initial value text and current value.
    /// </summary>
    public class RapidData
    {
        public string Kind;
        public bool Local;
        public string Type;
        public string Name;
        public List<int> Dims = new List<int>();
        public string Init;
        public object Value;
        public RapidStatement Declaration;
        public RapidModule Module;
    }

    /// <summary>
    /// A module of a task: its text, its attributes and, read from the text, its data and routines.
    /// </summary>
    public class RapidModule
    {
        private static readonly HashSet<string> BlockWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "MODULE", "ENDMODULE", "PROC", "FUNC", "TRAP", "ENDPROC", "ENDFUNC", "ENDTRAP", "ELSE", "ENDIF", "ENDWHILE",
            "ENDFOR", "ENDTEST", "ERROR", "BACKWARD", "UNDO", "TEST", "RECORD", "ENDRECORD"
        };

        public string Name;
        public string Text = "";
        public bool SysModule, NoView, NoStepIn, ViewOnly, ReadOnly;

        /// <summary>The file it was loaded from or saved to, as the controller names it ("HOME:/user.sys").</summary>
        public string FileName;

        public int ChangeCount;

        /// <summary>Edited since it was loaded or saved.</summary>
        public bool Changed;

        public List<RapidStatement> Statements = new List<RapidStatement>();
        public List<RapidData> Data = new List<RapidData>();
        public List<RapidRoutine> Routines = new List<RapidRoutine>();

        public string ModInfo
        {
            get { return string.Concat(Bit(SysModule), "0", Bit(NoView), Bit(NoStepIn), Bit(ViewOnly), Bit(ReadOnly)); }
        }

        private static string Bit(bool b)
        {
            return b ? "1" : "0";
        }

        public RapidData FindData(string name)
        {
            return Data.Find(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public RapidRoutine FindRoutine(string name)
        {
            return Routines.Find(r => r.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the text into a new module; null and an error text if the text is not a module.
        /// </summary>
        public static RapidModule Parse(string text, out string error)
        {
            RapidModule m = new RapidModule { Text = text.Replace("\r\n", "\n").Replace("\r", "\n") };
            m.Statements = Scan(m.Text);
            error = m.Read();
            return error == null ? m : null;
        }

        private string Read()
        {
            if (Statements.Count < 2)
                return "no module";
            Match head = Regex.Match(Statements[0].Text, @"^MODULE\s+(\w+)\s*(?:\(([^)]*)\))?$", RegexOptions.IgnoreCase);
            if (!head.Success || !Statements[Statements.Count - 1].Text.Equals("ENDMODULE", StringComparison.OrdinalIgnoreCase))
                return "MODULE ... ENDMODULE expected";
            Name = head.Groups[1].Value;
            foreach (string a in head.Groups[2].Value.Split(','))
            {
                switch (a.Trim().ToUpperInvariant())
                {
                    case "": break;
                    case "SYSMODULE": SysModule = true; break;
                    case "NOVIEW": NoView = true; break;
                    case "NOSTEPIN": NoStepIn = true; break;
                    case "VIEWONLY": ViewOnly = true; break;
                    case "READONLY": ReadOnly = true; break;
                    default: return "unknown module attribute " + a;
                }
            }
            RapidRoutine routine = null;
            for (int i = 1; i < Statements.Count - 1; i++)
            {
                RapidStatement s = Statements[i];
                Match r = Regex.Match(s.Text, @"^(?:(LOCAL)\s+)?(PROC|FUNC|TRAP)\s+(?:(\w+)\s+)?(\w+)\s*(?:\((.*)\))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                Match end = Regex.Match(s.Text, @"^END(PROC|FUNC|TRAP)$", RegexOptions.IgnoreCase);
                if (routine != null)
                {
                    if (r.Success)
                        return "routine in routine, line " + s.Line;
                    if (end.Success)
                    {
                        routine.End = s;
                        routine = null;
                    }
                    else
                        routine.Statements.Add(s);
                    continue;
                }
                if (r.Success)
                {
                    string kind = r.Groups[2].Value.ToUpperInvariant();
                    if ((kind == "FUNC") != r.Groups[3].Success)
                        return "routine head, line " + s.Line;
                    routine = new RapidRoutine
                    {
                        Name = r.Groups[4].Value, Kind = kind == "PROC" ? "PRC" : kind == "FUNC" ? "FUN" : "TRP",
                        ReturnType = r.Groups[3].Success ? r.Groups[3].Value : null, Local = r.Groups[1].Success, Header = s
                    };
                    string error = ReadParams(routine, r.Groups[5].Value);
                    if (error != null)
                        return error + ", line " + s.Line;
                    Routines.Add(routine);
                    continue;
                }
                RapidData data = ReadData(s);
                if (data == null)
                    return "declaration expected, line " + s.Line;
                data.Module = this;
                Data.Add(data);
            }
            return routine == null ? null : "END of " + routine.Name + " expected";
        }

        private static string ReadParams(RapidRoutine routine, string text)
        {
            int parNum = 0;
            foreach (string group in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                parNum++;
                string[] alternatives = group.Split('|');
                for (int i = 0; i < alternatives.Length; i++)
                {
                    Match p = Regex.Match(alternatives[i].Trim(), @"^(\\)?(?:(VAR|PERS|INOUT)\s+)?(\w+)\s+(\w+)(\{\*(?:,\*)*\})?$", RegexOptions.IgnoreCase);
                    if (!p.Success)
                        return "parameter expected";
                    string mode = p.Groups[2].Value.ToUpperInvariant();
                    routine.Params.Add(new RapidParam
                    {
                        Name = p.Groups[4].Value, Type = p.Groups[3].Value, Required = !p.Groups[1].Success,
                        Mode = mode == "VAR" ? 2 : mode == "PERS" ? 4 : mode == "INOUT" ? 8 : 1,
                        ParNum = parNum, AltNum = alternatives.Length > 1 ? i + 1 : 0,
                        Dims = p.Groups[5].Success ? p.Groups[5].Value.Split(',').Length : 0
                    });
                }
            }
            return null;
        }

        private static RapidData ReadData(RapidStatement s)
        {
            Match m = Regex.Match(s.Text, @"^(?:(LOCAL|TASK)\s+)?(VAR|PERS|CONST)\s+(\w+)\s+(\w+)\s*(?:\{([\d,\s]+)\})?\s*(?::=\s*(.*))?;$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success || RapidTypes.Resolve(m.Groups[3].Value) == null)
                return null;
            string kind = m.Groups[2].Value.ToUpperInvariant();
            RapidData data = new RapidData
            {
                Kind = kind == "VAR" ? "VAR" : kind == "PERS" ? "PER" : "CON", Local = m.Groups[1].Value.Equals("LOCAL", StringComparison.OrdinalIgnoreCase),
                Type = m.Groups[3].Value, Name = m.Groups[4].Value, Init = m.Groups[6].Success ? m.Groups[6].Value.Trim() : null, Declaration = s
            };
            if (m.Groups[5].Success)
                foreach (string d in m.Groups[5].Value.Split(','))
                    data.Dims.Add(int.Parse(d.Trim()));
            data.Value = RapidTypes.Check(RapidTypes.Parse(data.Init), data.Type, data.Dims) ?? RapidTypes.Default(data.Type, data.Dims);
            return data;
        }

        /// <summary>
        /// Splits the text into statements: up to a ';' outside strings and comments, or up to the end of a line
        /// that opens or closes a block (MODULE, PROC, IF ... THEN, ENDPROC, ...).
        /// </summary>
        public static List<RapidStatement> Scan(string text)
        {
            List<RapidStatement> statements = new List<RapidStatement>();
            StringBuilder current = new StringBuilder();
            RapidStatement s = null;
            int line = 1, column = 0, lastLine = 0, lastColumn = 0;
            bool inString = false, inComment = false;
            foreach (char c in text)
            {
                column++;
                if (c == '\n')
                {
                    inComment = false;
                    if (s != null && !inString && IsBlockLine(current.ToString()))
                        statements.Add(Close(s, current, lastLine, lastColumn));
                    else if (s != null)
                        current.Append('\n');
                    if (s == null)
                        current.Clear();
                    s = current.Length == 0 ? null : s;
                    line++;
                    column = 0;
                    continue;
                }
                if (inComment || (!inString && c == '!'))
                {
                    inComment = true;
                    continue;
                }
                if (char.IsWhiteSpace(c) && s == null)
                    continue;
                if (s == null)
                    s = new RapidStatement { Line = line, Column = column };
                current.Append(c);
                if (!char.IsWhiteSpace(c))
                {
                    lastLine = line;
                    lastColumn = column;
                }
                if (c == '"')
                    inString = !inString;
                else if (c == ';' && !inString)
                {
                    statements.Add(Close(s, current, line, column));
                    s = null;
                }
            }
            if (s != null && current.ToString().Trim().Length > 0)
                statements.Add(Close(s, current, lastLine, lastColumn));
            return statements;
        }

        private static RapidStatement Close(RapidStatement s, StringBuilder current, int endLine, int endColumn)
        {
            s.Text = current.ToString().Trim();
            s.EndLine = endLine;
            s.EndColumn = endColumn;
            current.Clear();
            return s;
        }

        private static bool IsBlockLine(string text)
        {
            text = text.Trim();
            string[] words = text.Split(new[] { ' ', '\t', '(', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return false;
            string first = words[0].Equals("LOCAL", StringComparison.OrdinalIgnoreCase) && words.Length > 1 ? words[1] : words[0];
            return BlockWords.Contains(first) || text.EndsWith(":") && !text.EndsWith(":=")
                || Regex.IsMatch(text, @"\s(THEN|DO)$", RegexOptions.IgnoreCase);
        }

        /// <summary>The index in the text of the start of a line (the text's end past its last line).</summary>
        public int LineStart(int line)
        {
            int index = 0;
            for (int l = 1; l < line; l++)
            {
                int next = Text.IndexOf('\n', index);
                if (next < 0)
                    return Text.Length;
                index = next + 1;
            }
            return index;
        }

        /// <summary>The index of the character at a position (column 1 the line's first; past the end: the line's end).</summary>
        public int Before(int line, int column)
        {
            return LineStart(line) + System.Math.Max(0, System.Math.Min(column - 1, LineLength(line)));
        }

        /// <summary>The index just after the character at a position (column 0: the line's start; past the end: the line's end).</summary>
        public int After(int line, int column)
        {
            return LineStart(line) + System.Math.Max(0, System.Math.Min(column, LineLength(line)));
        }

        /// <summary>The position (line, column) of an index in the text.</summary>
        public void Position(int index, out int line, out int column)
        {
            line = 1;
            int start = 0;
            for (int i = 0; i < index && i < Text.Length; i++)
                if (Text[i] == '\n')
                {
                    line++;
                    start = i + 1;
                }
            column = index - start + 1;
        }

        public int LineCount
        {
            get { return Text.Split('\n').Length; }
        }

        public int LineLength(int line)
        {
            string[] lines = Text.Split('\n');
            return line >= 1 && line <= lines.Length ? lines[line - 1].Length : 0;
        }
    }
}
