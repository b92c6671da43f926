// Stand-in for an IRC5 paint robot controller: the IO system (buses, units, signals) built from its EIO configuration.
using System.Globalization;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// One IO signal: its configuration and its value and blocked state.
    /// </summary>
    public class IoSignal
    {
        public CfgInstance Cfg;
        public string Name;
        public string Type;
        public IoUnit Unit;
        public int Bits;
        public double Value;
        public bool Blocked;

        public bool Input
        {
            get { return Type.EndsWith("I"); }
        }

        /// <summary>1 good, 2 bad (its unit is disabled).</summary>
        public int Quality
        {
            get { return Unit.Enabled ? 1 : 2; }
        }
    }

    /// <summary>
    /// One IO unit on a bus: enabled or disabled.
    /// </summary>
    public class IoUnit
    {
        public CfgInstance Cfg;
        public string Name;
        public IoBus Bus;
        public bool Enabled = true;

        public string State
        {
            get { return "-Value " + (Enabled ? "u/r" : "b/d") + "/0"; }
        }
    }

    /// <summary>
    /// One IO bus, started and running.
    /// </summary>
    public class IoBus
    {
        public CfgInstance Cfg;
        public string Name;
        /// <summary>
        /// Nothing in this stub ever stops a bus, so its State always reads running, while buses on
        /// a real controller can leave the running state.
        /// </summary>
        public bool Started = true;

        public string State
        {
            get { return "-Value " + (Started ? "u/r" : "b/h"); }
        }
    }

    /// <summary>
    /// The IO system: IOSYSTEM/IOBUSES/&lt;bus&gt;/&lt;unit&gt;/&lt;unit&gt; and IOSYSTEM/IOSIGNALS/&lt;signal&gt;, built at start from
    /// EIO_BUS, EIO_UNIT and EIO_SIGNAL. It also answers the configuration values that the IO code reads
    /// (CONFIG/&lt;domain&gt;/&lt;type&gt; Childs, CONFIG/&lt;domain&gt;/&lt;type&gt;/&lt;instance&gt;/&lt;attribute&gt; Value).
    /// </summary>
    public class IoPart : Part
    {
        /// <summary>Bus and unit requests answer this code on success (RobReturnCodes.S_OK).</summary>
        public const uint S_OK_BUS = 0;
        public const uint E_IO_UNIT_NOT_RUNNING = 0xC004A201;

        public readonly List<IoBus> Buses = new List<IoBus>();
        public readonly List<IoUnit> Units = new List<IoUnit>();
        public readonly List<IoSignal> Signals = new List<IoSignal>();

        public IoPart(Device device) : base(device)
        {
        }

        public override void Start()
        {
            CfgPart cfg = Device.Part<CfgPart>();
            foreach (CfgInstance c in cfg.Instances("EIO", "EIO_BUS"))
                Buses.Add(new IoBus { Cfg = c, Name = c.Name });
            foreach (CfgInstance c in cfg.Instances("EIO", "EIO_UNIT"))
            {
                IoBus bus = Buses.Find(b => Same(b.Name, c["Bus"]));
                if (bus != null)
                    Units.Add(new IoUnit { Cfg = c, Name = c.Name, Bus = bus });
            }
            foreach (CfgInstance c in cfg.Instances("EIO", "EIO_SIGNAL"))
            {
                IoUnit unit = Units.Find(u => Same(u.Name, c["Unit"]));
                string type = (c["SignalType"] ?? "").ToUpperInvariant();
                if (unit != null && Regex.IsMatch(type, "^[DAG][IO]$"))
                    Signals.Add(new IoSignal { Cfg = c, Name = c.Name, Type = type, Unit = unit, Bits = Bits(c["UnitMap"]) });
            }
            Signals.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
        }

        /// <summary>The signal types in the order of their bits in a search's -Type (DI 1, DO 2, GI 4, ...).</summary>
        private static readonly List<string> TypeOrder = new List<string> { "DI", "DO", "GI", "GO", "AI", "AO" };

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The number of bits a unit map ("3", "0-15", "0-3,8") names.</summary>
        private static int Bits(string map)
        {
            int bits = 0;
            foreach (string part in (map ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] range = part.Split('-');
                bits += range.Length == 2 ? System.Math.Abs(int.Parse(range[1]) - int.Parse(range[0])) + 1 : 1;
            }
            return System.Math.Max(bits, 1);
        }

        private static string Number(double value)
        {
            return value.ToString("F6", CultureInfo.InvariantCulture);
        }

        /// <summary>The IOAccessLevel bits of an EIO -Access value: All = every client, ReadOnly = none, else RAPID and local.</summary>
        private static int Access(string access)
        {
            switch ((access ?? "Default").ToUpperInvariant())
            {
                case "ALL": return 31;
                case "READONLY": return 0;
                default: return 7;
            }
        }

        private static string Xml(CfgInstance c)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> a in c.Attributes)
                sb.AppendFormat("<{0}>{1}</{0}>", a.Key, SecurityElement.Escape(a.Value));
            return sb.ToString();
        }

        private string SignalEvent(IoSignal s)
        {
            return string.Format("-V {0}/{1}/0/0/{2}/{3}", s.Type[0], s.Blocked ? "b" : "u", Number(s.Value), s.Quality);
        }

        private void SignalChanged(IoSignal s)
        {
            Device.Publish("IOSYSTEM/IOSIGNALS/" + s.Name, "StateAndValue", SignalEvent(s));
        }

        private static bool Matches(string pattern, string text)
        {
            return Regex.IsMatch(text ?? "", "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Whether a signal passes one set of search criteria ("" or "2"): every criterion whose method bit is set and
        /// whose value the request carries must hold; -Invert inverts the set. A set without criteria passes all.
        /// </summary>
        private static bool Passes(Request r, string set, IoSignal s)
        {
            int method;
            int.TryParse(r.Arg("Method" + set), out method);
            List<bool> criteria = new List<bool>();
            string name = r.Arg("Name" + set), type = r.Arg("Type" + set), unit = r.Arg("Unit" + set);
            string bus = r.Arg("Bus" + set), category = r.Arg("Category" + set), blocked = r.Arg("Blocked" + set);
            if ((method & 1) != 0 && name != null)
                criteria.Add(Matches(name, s.Name));
            if ((method & 2) != 0 && type != null)
                criteria.Add((int.Parse(type) & (1 << TypeOrder.IndexOf(s.Type))) != 0);
            if ((method & 4) != 0 && unit != null)
                criteria.Add(Matches(unit, s.Unit.Name));
            if ((method & 8) != 0 && bus != null)
                criteria.Add(Matches(bus, s.Unit.Bus.Name));
            if ((method & (16 | 64 | 128)) != 0 && category != null)
                criteria.Add(category.Split('|').Any(c => Same(c, s.Cfg["Category"])));
            if ((method & 32) != 0 && blocked != null)
                criteria.Add(s.Blocked == (blocked == "1"));
            return criteria.Count == 0 || criteria.All(c => c) != (r.Arg("Invert" + set) == "1");
        }

        public override Reply Handle(Request r)
        {
            string[] p = r.Url.Split('/');
            if (p[0] == "CONFIG")
                return Config(r, p);
            if (p[0] != "IOSYSTEM")
                return null;
            if (p.Length == 1)
            {
                if (r.Is("GET", r.Url, "SignalSearch"))
                {
                    List<string> found = new List<string>();
                    foreach (IoSignal s in Signals)
                        if (Passes(r, "", s) && Passes(r, "2", s))
                            found.Add(string.Format("{0};IOSig{1};{2};{3};0;0;0;0;0;{4};{5};{6}",
                                s.Name, s.Type, s.Blocked ? "b" : "u", s.Quality, Number(s.Value), s.Unit.Name, Access(s.Cfg["Access"])));
                    return Reply.Array(found);
                }
                if (r.Is("SET", r.Url, "UnBlockAll"))
                {
                    foreach (IoSignal s in Signals)
                        if (s.Blocked)
                        {
                            s.Blocked = false;
                            SignalChanged(s);
                        }
                    return Reply.Ok();
                }
                return null;
            }
            if (p[1] == "IOSIGNALS" && p.Length == 3)
            {
                IoSignal s = Signals.Find(x => Same(x.Name, p[2]));
                return s == null ? Reply.Error() : Signal(r, s);
            }
            if (p[1] != "IOBUSES")
                return null;
            if (p.Length == 2)
                return r.Is("GET", r.Url, "Childs") ? Reply.Array(Buses.Select(b => b.Name + ";IOBus")) : null;
            IoBus bus = Buses.Find(b => Same(b.Name, p[2]));
            if (bus == null)
                return new Reply(Reply.E_INVALIDARG, "");
            if (p.Length == 3)
            {
                switch (r.Op + " " + r.Property)
                {
                    case "GET Childs": return Reply.Array(Units.Where(u => u.Bus == bus).Select(u => u.Name + ";IOUnit"));
                    case "GET Prop":
                    case "SUB State": return new Reply(S_OK_BUS, bus.State);
                }
                return null;
            }
            IoUnit unit = Units.Find(u => u.Bus == bus && Same(u.Name, p[3]));
            if (unit == null || p.Length != 5 || !Same(p[4], unit.Name))
                return new Reply(Reply.E_INVALIDARG, "");
            return Unit(r, unit);
        }

        private Reply Signal(Request r, IoSignal s)
        {
            switch (r.Op + " " + r.Property)
            {
                case "GET Read":
                    return Reply.Ok(string.Format("-Value 0/{0}/0/{1}/{2}", s.Blocked ? 1 : 0, Number(s.Value), s.Quality));
                case "SUB StateAndValue":
                    return Reply.Ok(SignalEvent(s));
                case "GET Config":
                    return Reply.Ok(Xml(s.Cfg) + "<SignalBits>" + s.Bits + "</SignalBits>");
                case "SET State":
                    string state = r.Arg("S");
                    if (state != "blk" && state != "unblk")
                        return Reply.Error();
                    if (s.Blocked != (state == "blk"))
                    {
                        s.Blocked = state == "blk";
                        SignalChanged(s);
                    }
                    return Reply.Ok();
                case "SET Write":
                    if (s.Input || s.Blocked)
                        return Reply.Error(Reply.E_REJECT);
                    if (!s.Unit.Enabled)
                        return Reply.Error(E_IO_UNIT_NOT_RUNNING);
                    double value;
                    string text = r.Arg("Value") ?? "";
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                        && !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                        return Reply.Error();
                    if (!InRange(s, value))
                        return Reply.Error();
                    if (s.Value != value)
                    {
                        s.Value = value;
                        SignalChanged(s);
                    }
                    return Reply.Ok();
            }
            return null;
        }

        /// <summary>Digital 0 or 1; group a whole number of its bits; analog within MinLog..MaxLog when configured.</summary>
        private static bool InRange(IoSignal s, double value)
        {
            if (s.Type[0] == 'D')
                return value == 0 || value == 1;
            if (s.Type[0] == 'G')
                return value >= 0 && value == System.Math.Floor(value) && value <= System.Math.Pow(2, s.Bits) - 1;
            double min, max;
            if (double.TryParse(s.Cfg["MinLog"], NumberStyles.Float, CultureInfo.InvariantCulture, out min) && value < min)
                return false;
            if (double.TryParse(s.Cfg["MaxLog"], NumberStyles.Float, CultureInfo.InvariantCulture, out max) && value > max)
                return false;
            return true;
        }

        private Reply Unit(Request r, IoUnit unit)
        {
            switch (r.Op + " " + r.Property)
            {
                case "GET Prop":
                case "SUB StateAndValue":
                    return new Reply(S_OK_BUS, unit.State);
                case "GET Config":
                    string config = Xml(unit.Cfg);
                    if (r.Arg("ConfType") == "1")
                        config += string.Format("<LogicalState>{0}</LogicalState><PhysicalState>{1}</PhysicalState>",
                            unit.Enabled ? "Enabled" : "Disabled", unit.Enabled ? "Running" : "Deactivated");
                    return new Reply(S_OK_BUS, config);
                case "SET State":
                    string state = r.Arg("S");
                    if (state != "blk" && state != "unblk")
                        return Reply.Error();
                    if (unit.Enabled != (state == "unblk"))
                    {
                        unit.Enabled = state == "unblk";
                        if (unit.Enabled)
                            Device.Part<ElogPart>().Write(ElogPart.IO, 21, "State Change", unit.Name, unit.Name);
                        else
                            Device.Part<ElogPart>().Write(ElogPart.IO, 20, "Warning", unit.Name, unit.Name);
                        Device.Publish(r.Url, "StateAndValue", unit.State);
                        foreach (IoSignal s in Signals)
                            if (s.Unit == unit)
                                SignalChanged(s);
                    }
                    return new Reply(S_OK_BUS, "");
            }
            return null;
        }

        /// <summary>
        /// CONFIG/&lt;domain&gt;/&lt;type&gt; Childs (its instances by name) and CONFIG/&lt;domain&gt;/&lt;type&gt;/&lt;instance&gt;/&lt;attribute&gt; Value.
        /// </summary>
        private Reply Config(Request r, string[] p)
        {
            CfgPart cfg = Device.Part<CfgPart>();
            if (p.Length < 3 || !cfg.HasDomain(p[1]))
                return null;
            List<CfgInstance> instances = cfg.Instances(p[1], p[2]);
            if (p.Length == 3 && r.Is("GET", r.Url, "Childs"))
                return Reply.Array(instances.Select(c => (c.Name ?? c.Id.ToString()) + ";CfgIIx"));
            if (p.Length == 5 && r.Is("GET", r.Url, "Value"))
            {
                CfgInstance instance = instances.Find(c => Same(c.Name ?? c.Id.ToString(), p[3]));
                string value = instance == null ? null : instance[p[4]];
                return value == null ? Reply.Error() : Reply.Ok(value);
            }
            return null;
        }
    }
}
