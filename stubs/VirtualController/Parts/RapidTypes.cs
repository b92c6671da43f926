// Stand-in for an IRC5 paint robot controller: RAPID's built-in data types and routines, and RAPID values.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// A data type: atomic (ATM), record (REC, with its components in order) or alias (ALI, of its base type).
    /// </summary>
    public class RapidType
    {
        public string Name;
        public string Kind;
        public string Base;
        public int Size;
        public int ValueType = 1;
        public readonly List<KeyValuePair<string, string>> Components = new List<KeyValuePair<string, string>>();
    }

    /// <summary>
    /// A parameter of a routine: mode 1 In, 2 Var, 4 Pers, 8 InOut; Alt &gt; 0 for alternatives (a | b).
    /// </summary>
    public class RapidParam
    {
        public string Name;
        public string Type;
        public bool Required = true;
        public int Mode = 1;
        public int ParNum;
        public int AltNum;
        public int Dims;
    }

    /// <summary>
    /// A routine: PRC (procedure), FUN (function, with its return type) or TRP (trap). A routine of a module also
    /// has its text range and its statements, each with its range, in order (what execution steps through).
    /// </summary>
    public class RapidRoutine
    {
        public string Name;
        public string Kind;
        public string ReturnType;
        public bool Local;
        public readonly List<RapidParam> Params = new List<RapidParam>();
        public RapidStatement Header;
        public RapidStatement End;
        public readonly List<RapidStatement> Statements = new List<RapidStatement>();
    }

    /// <summary>
    /// RAPID's built-in data types and routines, and RAPID values: a value is a string (an atomic literal) or a
    /// List&lt;object&gt; (an aggregate "[a,b,...]": record or array).
    /// </summary>
    public static class RapidTypes
    {
        public static readonly Dictionary<string, RapidType> Types = new Dictionary<string, RapidType>(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, RapidRoutine> Routines = new Dictionary<string, RapidRoutine>(StringComparer.OrdinalIgnoreCase);

        static RapidTypes()
        {
            Atomic("num", 4, 1);
            Atomic("dnum", 8, 1);
            Atomic("bool", 4, 1);
            Atomic("string", 84, 1);
            Atomic("signaldo", 4, 2);
            Atomic("signaldi", 4, 2);
            Alias("byte", "num");
            Alias("dionum", "num");
            Alias("errnum", "num");
            Alias("intnum", "num");
            Alias("identno", "num");
            Record("pos", "x:num y:num z:num");
            Record("orient", "q1:num q2:num q3:num q4:num");
            Record("pose", "trans:pos rot:orient");
            Record("confdata", "cf1:num cf4:num cf6:num cfx:num");
            Record("extjoint", "eax_a:num eax_b:num eax_c:num eax_d:num eax_e:num eax_f:num");
            Record("robjoint", "rax_1:num rax_2:num rax_3:num rax_4:num rax_5:num rax_6:num");
            Record("robtarget", "trans:pos rot:orient robconf:confdata extax:extjoint");
            Record("jointtarget", "robax:robjoint extax:extjoint");
            Record("loaddata", "mass:num cog:pos aom:orient ix:num iy:num iz:num");
            Record("tooldata", "robhold:bool tframe:pose tload:loaddata");
            Record("wobjdata", "robhold:bool ufprog:bool ufmec:string uframe:pose oframe:pose");
            Record("speeddata", "v_tcp:num v_ori:num v_leax:num v_reax:num");
            Record("zonedata", "finep:bool pzone_tcp:num pzone_ori:num pzone_eax:num zone_ori:num zone_leax:num zone_reax:num");

            string move = "ToPoint:robtarget Speed:speeddata Zone:zonedata Tool:tooldata:4 \\WObj:wobjdata:4";
            Routine("MoveJ", "PRC", null, move);
            Routine("MoveL", "PRC", null, move);
            Routine("MoveAbsJ", "PRC", null, "ToJointPos:jointtarget Speed:speeddata Zone:zonedata Tool:tooldata:4 \\WObj:wobjdata:4");
            Routine("TPWrite", "PRC", null, "String:string \\Num:num|\\Bool:bool|\\Pos:pos");
            Routine("TPReadFK", "PRC", null, "TPAnswer:num:8 TPText:string TPFK1:string TPFK2:string TPFK3:string TPFK4:string TPFK5:string \\MaxTime:num");
            Routine("TPReadNum", "PRC", null, "TPAnswer:num:8 TPText:string \\MaxTime:num");
            Routine("TPErase", "PRC", null, "");
            Routine("WaitTime", "PRC", null, "Time:num");
            Routine("SetDO", "PRC", null, "Signal:signaldo:2 Value:dionum");
            Routine("Abs", "FUN", "num", "Value:num");
            Routine("StrLen", "FUN", "num", "Str:string");
            Routine("NumToStr", "FUN", "string", "Val:num Dec:num");
            Record("listitem", "image:string text:string");
            Routine("UIMsgBox", "PRC", null, "\\Header:string MsgLine1:string \\Wrap:bool \\Buttons:num \\Icon:num \\Result:num:2");
            Routine("UINumEntry", "FUN", "num", "\\Header:string \\Message:string \\Wrap:bool \\Icon:num \\InitValue:num \\MinValue:num \\MaxValue:num \\AsInteger:switch");
            Routine("UIAlphaEntry", "FUN", "string", "\\Header:string \\Message:string \\Wrap:bool \\Icon:num \\InitString:string");
            Routine("UIListView", "FUN", "num", "\\Result:num:2 \\Header:string ListItems:listitem \\Buttons:num \\Icon:num \\DefaultIndex:num");
        }

        private static void Atomic(string name, int size, int valueType)
        {
            Types[name] = new RapidType { Name = name, Kind = "ATM", Size = size, ValueType = valueType };
        }

        private static void Alias(string name, string baseType)
        {
            Types[name] = new RapidType { Name = name, Kind = "ALI", Base = baseType, Size = Types[baseType].Size };
        }

        private static void Record(string name, string components)
        {
            RapidType type = new RapidType { Name = name, Kind = "REC" };
            foreach (string c in components.Split(' '))
            {
                string[] p = c.Split(':');
                type.Components.Add(new KeyValuePair<string, string>(p[0], p[1]));
                type.Size += Types[p[1]].Size;
            }
            Types[name] = type;
        }

        /// <summary>Parameters as "Name:type[:mode]", optional ones with a leading \, alternatives joined by |.</summary>
        private static void Routine(string name, string kind, string returnType, string parameters)
        {
            RapidRoutine routine = new RapidRoutine { Name = name, Kind = kind, ReturnType = returnType };
            int parNum = 0;
            foreach (string group in parameters.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                parNum++;
                string[] alternatives = group.Split('|');
                for (int i = 0; i < alternatives.Length; i++)
                {
                    string[] p = alternatives[i].Split(':');
                    routine.Params.Add(new RapidParam
                    {
                        Name = p[0].TrimStart('\\'), Type = p[1], Required = !p[0].StartsWith("\\"), Mode = p.Length > 2 ? int.Parse(p[2]) : 1,
                        ParNum = parNum, AltNum = alternatives.Length > 1 ? i + 1 : 0
                    });
                }
            }
            Routines[name] = routine;
        }

        /// <summary>The type itself, or the type an alias stands for; null if unknown.</summary>
        public static RapidType Resolve(string name)
        {
            RapidType type;
            if (name == null || !Types.TryGetValue(name, out type))
                return null;
            return type.Kind == "ALI" ? Resolve(type.Base) : type;
        }

        /// <summary>Reads a RAPID literal; null if it is not one.</summary>
        public static object Parse(string text)
        {
            int i = 0;
            object value = Parse(text ?? "", ref i);
            while (i < (text ?? "").Length && char.IsWhiteSpace(text[i]))
                i++;
            return value != null && i == text.Length ? value : null;
        }

        private static object Parse(string text, ref int i)
        {
            while (i < text.Length && char.IsWhiteSpace(text[i]))
                i++;
            if (i >= text.Length)
                return null;
            if (text[i] == '[')
            {
                i++;
                List<object> items = new List<object>();
                while (true)
                {
                    object item = Parse(text, ref i);
                    if (item == null)
                        return null;
                    items.Add(item);
                    while (i < text.Length && char.IsWhiteSpace(text[i]))
                        i++;
                    if (i >= text.Length)
                        return null;
                    if (text[i++] == ']')
                        return items;
                    if (text[i - 1] != ',')
                        return null;
                }
            }
            int start = i;
            if (text[i] == '"')
            {
                for (i++; i < text.Length; i++)
                    if (text[i] == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                            i++;
                        else
                            return text.Substring(start, ++i - start);
                    }
                return null;
            }
            while (i < text.Length && text[i] != ',' && text[i] != ']' && text[i] != '[')
                i++;
            string token = text.Substring(start, i - start).Trim();
            return token.Length == 0 ? null : token;
        }

        public static string Format(object value)
        {
            List<object> items = value as List<object>;
            if (items == null)
                return (string)value;
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < items.Count; i++)
                sb.Append(i > 0 ? "," : "").Append(Format(items[i]));
            return sb.Append(']').ToString();
        }

        /// <summary>
        /// The value in its canonical form if it fits the type with these array dimensions, else null.
        /// </summary>
        public static object Check(object value, string typeName, IList<int> dims)
        {
            if (value == null)
                return null;
            List<object> items = value as List<object>;
            if (dims != null && dims.Count > 0)
            {
                if (items == null || items.Count != dims[0])
                    return null;
                List<object> checkedItems = new List<object>();
                foreach (object item in items)
                {
                    object c = Check(item, typeName, dims.Skip(1).ToList());
                    if (c == null)
                        return null;
                    checkedItems.Add(c);
                }
                return checkedItems;
            }
            RapidType type = Resolve(typeName);
            if (type == null)
                return null;
            if (type.Kind == "REC")
            {
                if (items == null || items.Count != type.Components.Count)
                    return null;
                List<object> checkedItems = new List<object>();
                for (int i = 0; i < items.Count; i++)
                {
                    object c = Check(items[i], type.Components[i].Value, null);
                    if (c == null)
                        return null;
                    checkedItems.Add(c);
                }
                return checkedItems;
            }
            string s = value as string;
            if (s == null)
                return null;
            switch (type.Name)
            {
                case "num":
                case "dnum":
                    double d;
                    if (!Regex.IsMatch(s, @"^[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?$") || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        return null;
                    return type.Name == "num" ? ((float)d).ToString(CultureInfo.InvariantCulture) : d.ToString(CultureInfo.InvariantCulture);
                case "bool":
                    if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || s.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                        return s.ToUpperInvariant();
                    return null;
                case "string":
                    return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' && s.Length <= 82 ? s : null;
                default:
                    return Regex.IsMatch(s, @"^\w+$") ? s : null;
            }
        }

        /// <summary>The value a declaration without an initial value gets.</summary>
        public static object Default(string typeName, IList<int> dims)
        {
            if (dims != null && dims.Count > 0)
            {
                List<object> items = new List<object>();
                for (int i = 0; i < dims[0]; i++)
                    items.Add(Default(typeName, dims.Skip(1).ToList()));
                return items;
            }
            RapidType type = Resolve(typeName);
            if (type != null && type.Kind == "REC")
            {
                List<object> items = new List<object>();
                foreach (KeyValuePair<string, string> c in type.Components)
                    items.Add(Default(c.Value, null));
                return items;
            }
            if (type == null)
                return "";
            switch (type.Name)
            {
                case "bool": return "FALSE";
                case "string": return "\"\"";
                case "num":
                case "dnum": return "0";
                default: return "";
            }
        }
    }
}
