// Stand-in for an IRC5 paint robot controller: the motion system, its mechanical units, their axes and jogging.
using System.Globalization;
using System.Text.RegularExpressions;

namespace VirtualController
{
    /// <summary>
    /// One axis of a mechanical unit: commutation, fine calibration and revolution counter.
    /// </summary>
    public class MotionAxis
    {
        public string Name;
        public bool Commutated = true;
        public bool Calibrated = true;
        public bool RevCounterUpdated = true;

        public string Status
        {
            get
            {
                if (!Commutated)
                    return "NotCommutated";
                if (!Calibrated)
                    return "NotCalibrated";
                return RevCounterUpdated ? "Synchronized" : "NotAMSSynchronized";
            }
        }
    }

    /// <summary>
    /// One mechanical unit, made from an instance of MOC MECHANICAL_UNIT: its joints, and for a robot the
    /// flange position (at axis 1 = 0) that axis 1 turns about the base z axis and linear jogging moves.
    /// </summary>
    public class MotionUnit
    {
        public string Name;
        public string Type;
        public string Task;
        public bool Activated;
        public string Tool = "tool0";
        public string WObj = "wobj0";
        public string JogMode = "AxisGroup1";
        public string Coord = "World";
        public double[] Joints;
        public List<MotionAxis> Axes = new List<MotionAxis>();
        public bool SmbBoardData = true;
        public bool SmbControllerData = true;
        public double[] Flange = { 1200, 0, 1500 };
        public double[] Orientation = { 0, 0, 1, 0 };

        public bool IsRobot
        {
            get { return Type == "Robot" || Type == "TCPRobot"; }
        }

        /// <summary>The position and orientation (qw, qx, qy, qz) of the tool frame for these joints.</summary>
        public double[] Position(double[] joints, double[] toolFrame)
        {
            return MotionPart.Compose(new double[] { 0, 0, 0 }.Concat(MotionPart.RotationZ(joints[0])).ToArray(),
                MotionPart.Compose(Flange.Concat(Orientation).ToArray(), toolFrame));
        }
    }

    /// <summary>
    /// The motion system: mechanical units from the MOC configuration, their axes, positions and jogging (with
    /// motion mastership and motors on), the cyclic brake check state per drive module and non-motion execution.
    /// </summary>
    public class MotionPart : Part
    {
        /// <summary>Jog step per unit of jog vector (continuous) or per command (incremental): degrees, millimetres.</summary>
        public static readonly Dictionary<string, double[]> Increments = new Dictionary<string, double[]>
        {
            { "No", new[] { 0.01, 0.1 } },
            { "Small", new[] { 0.005, 0.05 } },
            { "Medium", new[] { 0.02, 1.0 } },
            { "Large", new[] { 0.2, 5.0 } },
            { "User", new[] { 0.1, 2.0 } }
        };

        private const string Url = "MOTIONSYSTEM";
        private const string Units = "MOTIONSYSTEM/MECHUNITS/";

        private List<MotionUnit> _units;
        private readonly Dictionary<int, string> _brakeCheck = new Dictionary<int, string>();

        public string JogUnit;
        public int ChangeCount;
        public int PollRate = 200;
        public bool NonMotionExecution;

        public MotionPart(Device device) : base(device)
        {
        }

        public override void Start()
        {
            _units = new List<MotionUnit>();
            foreach (CfgInstance c in Device.Part<CfgPart>().Instances("MOC", "MECHANICAL_UNIT"))
            {
                MotionUnit unit = new MotionUnit
                {
                    Name = c.Name,
                    Type = c["Type"] ?? "None",
                    Task = c["Task"] ?? "",
                    Activated = c["Activate_at_Start_Up"] != null,
                    Joints = new double[int.Parse(c["Axes"] ?? "0")]
                };
                for (int i = 1; i <= unit.Joints.Length; i++)
                    unit.Axes.Add(new MotionAxis { Name = unit.Name.ToLowerInvariant().Replace("_", "") + "_" + i });
                _units.Add(unit);
            }
            JogUnit = _units.Count > 0 ? _units[0].Name : "";
            _brakeCheck[1] = "-state 0 -testresult undefined -status required";
        }

        public IList<MotionUnit> MechanicalUnits
        {
            get { return _units.AsReadOnly(); }
        }

        public MotionUnit Unit(string name)
        {
            return _units.Find(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public override Reply Handle(Request r)
        {
            if (string.Equals(r.Url, Url, StringComparison.OrdinalIgnoreCase))
                return HandleMotion(r);
            if (string.Equals(r.Url, Url + "/MECHUNITS", StringComparison.OrdinalIgnoreCase) && r.Is("GET", r.Url, "Childs"))
                return Reply.Array(_units.ConvertAll(u => u.Name + ";MechUnit"));
            if (!r.Url.StartsWith(Units, StringComparison.OrdinalIgnoreCase))
                return null;
            MotionUnit unit = Unit(r.Url.Substring(Units.Length));
            if (unit == null)
                return Reply.Error();
            string axisArg = r.Arg("Axis");
            if (axisArg != null)
                return HandleAxis(r, unit, axisArg);
            switch (r.Op + " " + r.Property)
            {
                case "GET MotorCalibNames": return Reply.Array(unit.Axes.ConvertAll(a => a.Name + ";MotorCalib"));
                case "GET Status": return Reply.Ok(Status(unit));
                case "GET Mode": return Reply.Ok(unit.Activated ? "Activated" : "Deactivated");
                case "GET Type": return Reply.Ok(unit.Type);
                case "GET Task": return Reply.Ok(unit.Task);
                case "GET Tool": return Reply.Ok(unit.Tool);
                case "GET WObj": return Reply.Ok(unit.WObj);
                case "GET JogMode": return Reply.Ok("-Motion " + unit.JogMode);
                case "GET CoordSystem": return Reply.Ok("-Coord " + unit.Coord);
                case "SET Tool": return SetJogParameter(Regex.IsMatch(r.Args, @"^\w+$") && Frame(unit, r.Args, "tooldata") != null, () => unit.Tool = r.Args);
                case "SET WObj": return SetJogParameter(Regex.IsMatch(r.Args, @"^\w+$") && Frame(unit, r.Args, "wobjdata") != null, () => unit.WObj = r.Args);
                case "SET JogMode":
                    string mode = r.Arg("Motion");
                    return SetJogParameter(Regex.IsMatch(mode ?? "", "^(AxisGroup1|AxisGroup2|Align|Cartesian|GoToPos|ConfigurationJog)$"), () => unit.JogMode = mode);
                case "SET CoordSystem":
                    string coord = r.Arg("Coord");
                    return SetJogParameter(Regex.IsMatch(coord ?? "", "^(Wobj|Base|Tool|World)$"), () => unit.Coord = coord);
                case "GET JointTargetAllways":
                    return Reply.Ok("[" + string.Join(",", System.Array.ConvertAll(unit.Joints, j => "[" + Number(j) + ",Rot]")) + "]");
                case "GET RobotTarget": return RobotTarget(unit, r.Args);
                case "GET CalcJointsFromJoints": return CalcFromJoints(unit, r.Args);
                case "SET ClearSMBData":
                case "SET SMBData":
                    return Smb(unit, r.Property == "SMBData", r.Arg("SMB"));
            }
            return null;
        }

        private Reply HandleMotion(Request r)
        {
            switch (r.Op + " " + r.Property)
            {
                case "GET MechUnit": return Reply.Ok(JogUnit);
                case "SET MechUnit": return SetJogParameter(Unit(r.Args) != null, () => JogUnit = Unit(r.Args).Name);
                case "GET GetChangeCount": return Reply.Ok(ChangeCount.ToString());
                case "GET PollRate": return Reply.Ok(PollRate.ToString());
                case "SET JogVector": return Jog(r);
                case "GET NonMotionExecution": return Reply.Ok(NonMotionExecution ? "On" : "Off");
                case "SET NonMotionExecution":
                    if (!Device.Part<MastershipPart>().IsMaster("MOTION", r.Session) || (r.Args != "On" && r.Args != "Off"))
                        return Reply.Error(Reply.E_REJECT);
                    NonMotionExecution = r.Args == "On";
                    return Reply.Ok();
                case "GET CyclicBrakeCheckState":
                    string state;
                    int module;
                    if (!int.TryParse(r.Arg("drive_module"), out module) || !_brakeCheck.TryGetValue(module, out state))
                        return Reply.Error();
                    return Reply.Ok(state);
            }
            return null;
        }

        private Reply HandleAxis(Request r, MotionUnit unit, string axisArg)
        {
            int n;
            if (!int.TryParse(axisArg, out n) || n < 1 || n > unit.Axes.Count)
                return Reply.Error();
            MotionAxis axis = unit.Axes[n - 1];
            switch (r.Op + " " + r.Property)
            {
                case "GET Status":
                    return Reply.Ok(axis.Status);
                case "SET Commutate":
                    axis.Commutated = true;
                    axis.Calibrated = false;
                    axis.RevCounterUpdated = false;
                    return Reply.Ok();
                case "SET FineCalibrate":
                    if (!axis.Commutated)
                        return Reply.Error(Reply.E_REJECT);
                    axis.Calibrated = true;
                    return Reply.Ok();
                case "SET Syncronize":
                case "SET SyncRevCounter":
                    if (!axis.Calibrated || !unit.SmbBoardData)
                        return Reply.Error(Reply.E_REJECT);
                    axis.RevCounterUpdated = true;
                    return Reply.Ok();
            }
            return null;
        }

        /// <summary>The unit's status: the first axis that is not synchronized tells it.</summary>
        private static string Status(MotionUnit unit)
        {
            foreach (MotionAxis axis in unit.Axes)
                if (axis.Status != "Synchronized")
                    return axis.Status;
            return "Synchronized";
        }

        /// <summary>Clears the SMB data of the board ("0", with the revolution counters it holds) or of the
        /// controller ("1"), or writes it there from the other copy.</summary>
        private static Reply Smb(MotionUnit unit, bool set, string where)
        {
            if (where != "0" && where != "1")
                return Reply.Error();
            bool board = where == "0";
            if (set)
            {
                if (!(board ? unit.SmbControllerData : unit.SmbBoardData))
                    return Reply.Error(Reply.E_REJECT);
                if (board)
                    unit.SmbBoardData = true;
                else
                    unit.SmbControllerData = true;
                return Reply.Ok();
            }
            if (board)
            {
                unit.SmbBoardData = false;
                foreach (MotionAxis axis in unit.Axes)
                    axis.RevCounterUpdated = false;
            }
            else
                unit.SmbControllerData = false;
            return Reply.Ok();
        }

        private Reply SetJogParameter(bool valid, Action set)
        {
            if (!valid)
                return Reply.Error();
            set();
            ChangeCount++;
            Device.Publish(Url, "MecModeChCo", ChangeCount.ToString());
            return Reply.Ok();
        }

        /// <summary>Moves the unit selected for jogging: its axes (axis group 1: axes 1-3, 2: axes 4-6) or its TCP
        /// (Cartesian, in the unit's coordinate system) by the jog vector, continuously or by one increment.</summary>
        private Reply Jog(Request r)
        {
            MotionUnit unit = Unit(JogUnit);
            int count;
            double[] step;
            string[] joy = (r.Arg("Joy") ?? "").Split(',');
            if (!Device.Part<MastershipPart>().IsMaster("MOTION", r.Session) || !Device.Part<SystemPart>().MotorsOn
                || unit == null || !unit.Activated || !int.TryParse(r.Arg("CCount"), out count) || count != ChangeCount)
                return Reply.Error(Reply.E_REJECT);
            if (joy.Length != 6 || !Increments.TryGetValue(r.Arg("Incr") ?? "", out step))
                return Reply.Error();
            double[] v = new double[6];
            for (int i = 0; i < 6; i++)
            {
                int d;
                if (!int.TryParse(joy[i], out d))
                    return Reply.Error();
                v[i] = r.Arg("Incr") == "No" ? d * step[0] : System.Math.Sign(d) * step[0];
            }
            if (unit.JogMode == "AxisGroup1" || unit.JogMode == "AxisGroup2")
            {
                int first = unit.JogMode == "AxisGroup1" ? 0 : 3;
                for (int i = 0; i < 3; i++)
                    if (first + i < unit.Joints.Length)
                        unit.Joints[first + i] = System.Math.Round(unit.Joints[first + i] + v[i], 6);
                return Reply.Ok();
            }
            if (unit.JogMode != "Cartesian" || !unit.IsRobot)
                return Reply.Error(Reply.E_REJECT);
            double scale = step[1] / step[0];
            double[] d3 = { v[0] * scale, v[1] * scale, v[2] * scale };
            if (unit.Coord == "Tool")
                d3 = Rotate(Multiply(RotationZ(unit.Joints[0]), unit.Orientation), d3);
            d3 = RotateZ(d3, -unit.Joints[0]);
            for (int i = 0; i < 3; i++)
                unit.Flange[i] = System.Math.Round(unit.Flange[i] + d3[i], 6);
            return Reply.Ok();
        }

        /// <summary>"{World|Base|Wobj|} tool wobj": the TCP of the tool in world (= base) coordinates, in the work
        /// object's, or in its own tool coordinates (the origin).</summary>
        private Reply RobotTarget(MotionUnit unit, string args)
        {
            string[] a = (args ?? "").Split(' ');
            if (!unit.IsRobot || a.Length < 3)
                return Reply.Error();
            string coord = string.Join(" ", a, 0, a.Length - 2).Trim();
            double[] tool = Frame(unit, a[a.Length - 2], "tooldata"), wobj = Frame(unit, a[a.Length - 1], "wobjdata");
            if (tool == null || wobj == null)
                return Reply.Error();
            double[] p = coord == "" ? new double[] { 0, 0, 0, 1, 0, 0, 0 } : unit.Position(unit.Joints, tool);
            if (coord == "Wobj")
                p = Compose(Inverse(wobj), p);
            return Reply.Ok(Target(p));
        }

        /// <summary>The frame (x, y, z, qw, qx, qy, qz) of a tooldata (its tframe) or wobjdata (its uframe and oframe) of
        /// the unit's task; tool0 and wobj0 (of BASE) or none are the base frame; null if the task declares no such data.</summary>
        private double[] Frame(MotionUnit unit, string name, string type)
        {
            if (name == "<none>" || name.Equals(type == "tooldata" ? "tool0" : "wobj0", StringComparison.OrdinalIgnoreCase))
                return new double[] { 0, 0, 0, 1, 0, 0, 0 };
            RapidTask task = Device.Part<RapidPart>().FindTask(unit.Task);
            RapidData data = task == null ? null : task.FindData(name);
            if (data == null || !type.Equals(data.Type, StringComparison.OrdinalIgnoreCase) || data.Dims.Count > 0)
                return null;
            List<object> value = (List<object>)data.Value;
            Func<object, double[]> numbers = v => Regex.Matches(RapidTypes.Format(v), @"[^\[\],]+").Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
            return type == "tooldata" ? numbers(value[1]) : Compose(numbers(value[3]), numbers(value[4]));
        }

        private static Reply CalcFromJoints(MotionUnit unit, string args)
        {
            Match joints = Regex.Match(args ?? "", "RefJoints<([^>]*)>");
            Match tool = Regex.Match(args ?? "", "ToolFrame<([^>]*)>");
            if (!unit.IsRobot || !joints.Success || !tool.Success)
                return Reply.Error();
            double[] j = System.Array.ConvertAll(joints.Groups[1].Value.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
            double[] t = System.Array.ConvertAll(tool.Groups[1].Value.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
            if (j.Length != 6 || t.Length != 7)
                return Reply.Error();
            return Reply.Ok(Target(unit.Position(j, t)));
        }

        private static string Target(double[] p)
        {
            return string.Format("[[{0},{1},{2}],[{3},{4},{5},{6}],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]",
                Number(p[0]), Number(p[1]), Number(p[2]), Number(p[3]), Number(p[4]), Number(p[5]), Number(p[6]));
        }

        private static string Number(double value)
        {
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }


        /// <summary>Frame b (x, y, z, qw, qx, qy, qz), given in frame a, in a's reference.</summary>
        public static double[] Compose(double[] a, double[] b)
        {
            double[] q = { a[3], a[4], a[5], a[6] };
            double[] t = Rotate(q, new[] { b[0], b[1], b[2] });
            return new[] { a[0] + t[0], a[1] + t[1], a[2] + t[2] }.Concat(Multiply(q, new[] { b[3], b[4], b[5], b[6] })).ToArray();
        }

        private static double[] Inverse(double[] a)
        {
            double[] q = { a[3], -a[4], -a[5], -a[6] };
            return Rotate(q, new[] { -a[0], -a[1], -a[2] }).Concat(q).ToArray();
        }

        public static double[] RotationZ(double degrees)
        {
            double a = degrees * System.Math.PI / 360;
            return new[] { System.Math.Cos(a), 0, 0, System.Math.Sin(a) };
        }

        public static double[] RotateZ(double[] v, double degrees)
        {
            return Rotate(RotationZ(degrees), v);
        }

        public static double[] Multiply(double[] a, double[] b)
        {
            return new[]
            {
                a[0] * b[0] - a[1] * b[1] - a[2] * b[2] - a[3] * b[3],
                a[0] * b[1] + a[1] * b[0] + a[2] * b[3] - a[3] * b[2],
                a[0] * b[2] - a[1] * b[3] + a[2] * b[0] + a[3] * b[1],
                a[0] * b[3] + a[1] * b[2] - a[2] * b[1] + a[3] * b[0]
            };
        }

        /// <summary>The vector rotated by the quaternion (qw, qx, qy, qz).</summary>
        public static double[] Rotate(double[] q, double[] v)
        {
            double[] r = Multiply(Multiply(q, new[] { 0, v[0], v[1], v[2] }), new[] { q[0], -q[1], -q[2], -q[3] });
            return new[] { r[1], r[2], r[3] };
        }
    }
}
