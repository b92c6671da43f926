/*
 * Wraps one mechanical unit of the controller and reads or writes its settings through RCP Get and
 * Set calls against the unit's own URL. Coordinate system, tool and work object are cached in
 * fields. Once any handler subscribes to the matching change event, the getter returns the cached
 * value instead of asking the controller, and the setter refreshes the cache and raises the event
 * only when the controller reports success. Axes, task and unit type are fetched on first use and
 * kept. Positions are requested with a parameter string built from frame, tool and work object,
 * and the reply is parsed from a bracketed comma-separated list.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
using Math = DRAVEVIO.Robotics.Paint.Math;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
    using Convert = DRAVEVIO.Robotics.Paint.Convert.Convert;
    /// <summary>
    /// Derives from RobotClient, which supplies the Url and the RCP channel that every query below
    /// goes through.
    /// </summary>
    public class MechanicalUnit : RobotClient
    {

        /// <summary>
        /// Passed as the digits argument to Convert.ToString for every joint value and tool frame
        /// component that GetPosition sends.
        /// </summary>
        private const int _ValueDigits = 8;
        /// <summary>
        /// Backing delegates for the custom events further down. A non-null delegate means at least
        /// one subscriber exists, and that switches the matching getter into cached mode.
        /// </summary>
        private event Handler<MechanicalUnit, CoordinateSystem> _coordinateSystemChanged;
        private event Handler<MechanicalUnit, string> _workObjectChanged;
        private event Handler<MechanicalUnit, string> _toolChanged;

        // name of the mechanical unit.. define it in constructor!
        private string _name;
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Last known coordinate system. The getter returns it unchanged when the controller query
        /// fails, so World is what callers see until a query or set succeeds.
        /// </summary>
        private CoordinateSystem _coordinateSystem = CoordinateSystem.World;

        private string _tool = string.Empty;
        private string _workobject = string.Empty;

        /// <summary>
        /// The unit URL is the motion URL plus "/MECHUNITS/" plus the name, so motion URL "M" and
        /// name "N" give "M/MECHUNITS/N". The axis list starts empty so that the first read of Axes
        /// fetches it.
        /// </summary>
        internal MechanicalUnit(Motion motion, string name, RobotCommunicationProtocol rcp)
            : base(motion.Url + "/MECHUNITS/" + name, rcp)
        {
            // Kept so that Model can reach the controller's system information through
            // Motion.Controller.
            _motion = motion;
            _name = name;
            _axes = new List<Axis>();
        }

        private Motion _motion;
        internal Motion Motion
        {
            get { return _motion; }
        }

        /// <summary>
        /// Compared against UnitType.Unknown in the Type getter, which queries the controller
        /// whenever the field holds that value.
        /// </summary>
        private UnitType _type;
        private List<Axis> _axes;

        public IList<Axis> Axes
        {
            get
            {
                lock (_axes)
                {
                    // An empty list triggers the fetch. If the controller returns no names, the
                    // list stays empty and the next read asks again.
                    if (_axes.Count == 0)
                    {
                        string[] values = RCP.GetArray(Url, "MotorCalibNames");
                        _axes = UnpackMotorCalibrationNames(values);
                    }
                    // The read-only wrapper lets callers see the axes without adding or removing
                    // any.
                    return _axes.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Matches the exact, case-sensitive status text. Any other string, including an empty one,
        /// throws.
        /// </summary>
        public static RobMechUnitStatus UnpackRobMechUnitStatus(string value)
        {
            switch (value)
            {
                case "Initiated":
                    return RobMechUnitStatus.Initiated;

                case "NotCommutated":
                    return RobMechUnitStatus.NotCommutated;

                case "NotCalibrated":
                    return RobMechUnitStatus.NotCalibrated;

                case "NotAMSSynchronized":
                    return RobMechUnitStatus.NotAMSSynchronized;

                case "NotSMSSynchronized":
                    return RobMechUnitStatus.NotSMSSynchronized;

                case "Synchronized":
                    return RobMechUnitStatus.Synchronized;

                case "Undefined":
                    return RobMechUnitStatus.Undefined;

                case "Locked":
                    return RobMechUnitStatus.Locked;

                case "LockedShow":
                    return RobMechUnitStatus.LockedShow;
                default:
                    throw new Exception("UnpackStatus. Unknown status:" + value);
            }
        }

        /// <summary>
        /// Splits each entry on ';' and keeps the first field as the axis name. Axes are numbered
        /// from 1 in reply order, so the second entry "a;b" becomes Axis(this, 2, "a"). An entry
        /// with no ';' is used whole.
        /// </summary>
        private List<Axis> UnpackMotorCalibrationNames(string[] values)
        {
            var axes = new List<Axis>();

            int i = 1;
            foreach (string value in values)
            {
                string[] param = value.Split(new[] { ';' });          
                axes.Add(new Axis(this, i, param[0]));
                i++;
            }
            return axes;
        }

        /// <summary>
        /// Queries the controller on every read. The return code is not checked, so whatever text
        /// comes back goes to UnpackRobMechUnitStatus and throws if it is not a known status.
        /// </summary>
        public RobMechUnitStatus Status
        {
            get
            {
                string sResult = string.Empty;
                RCP.Get(Url, "Status", string.Empty, out sResult);
                return UnpackRobMechUnitStatus(sResult);
            }
        }

        /// <summary>
        /// Only the two exact strings "Activated" and "Deactivated" are accepted. Any other reply
        /// throws.
        /// </summary>
        public bool Activated
        {
            get
            {
                string sResult;
                RCP.Get(Url, "Mode", "", out sResult);
                if (sResult == "Activated")
                {
                    return true;
                }
                if (sResult == "Deactivated")
                {
                    return false;
                }
                throw new Exception(GetType() + " Activated{get}: unknown value");
            }
        }

        /// <summary>
        /// The getter and the setter use the same six "-Motion ..." strings, so a mode that is set
        /// reads back as the same enum value. The getter ignores the return code and throws on any
        /// unmatched text.
        /// </summary>
        public JoggingMode JoggingMode
        {
            get
            {
                string jogMode;
                RCP.Get(Url, "JogMode", "", out jogMode);
                switch (jogMode)
                {
                    case "-Motion AxisGroup1":
                        return JoggingMode.AxisGroup1;
                    case "-Motion AxisGroup2":
                        return JoggingMode.AxisGroup2;
                    case "-Motion Align":
                        return JoggingMode.Alignment;
                    case "-Motion Cartesian":
                        return JoggingMode.Cartesian;
                    case "-Motion GoToPos":
                        return JoggingMode.ToPosition;
                    case "-Motion ConfigurationJog":
                        return JoggingMode.Configuration;
                    default:
                        throw new Exception("Unknown jog mode");
                }
            }
            set
            {
                string jogMode;
                switch (value)
                {
                    case JoggingMode.AxisGroup1:
                        jogMode = "-Motion AxisGroup1";
                        break;
                    case JoggingMode.AxisGroup2:
                        jogMode = "-Motion AxisGroup2";
                        break;
                    case JoggingMode.Alignment:
                        jogMode = "-Motion Align";
                        break;
                    case JoggingMode.Cartesian:
                        jogMode = "-Motion Cartesian";
                        break;
                    case JoggingMode.ToPosition:
                        jogMode = "-Motion GoToPos";
                        break;
                    case JoggingMode.Configuration:
                        jogMode = "-Motion ConfigurationJog";
                        break;
                    default:
                        throw new Exception("Unknown jog mode");
                }
                string sResult;
                uint res = RCP.Set(Url, "JogMode", jogMode, out sResult);

                // Raised only after the controller confirms the change. A handler exception is
                // logged and swallowed, so the setter still returns normally.
                if (res == RobReturnCodes.SYS_CTRL_S_OK && JoggingModeChanged != null)
                {
                    try
                    {
                        JoggingModeChanged(this, value);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(e);
                    }
                }
            }
        }
        public CoordinateSystem CoordinateSystem
        {
            get
            {
                // With a subscriber attached, the controller is not asked again, and the value
                // depends on the setter having kept the field current. A change made on the
                // controller by other means is not seen here.
                if(_coordinateSystemChanged != null)
                {
                    return _coordinateSystem;
                }

                string sResult;
                uint res = RCP.Get(Url, "CoordSystem", "", out sResult);
                // On a failed query the cached value is logged and returned unchanged. An
                // unrecognized reply on a successful query throws instead.
                if (res == RobReturnCodes.SYS_CTRL_S_OK)
                {

                    switch (sResult)
                    {
                        case "-Coord Wobj":
                            _coordinateSystem = CoordinateSystem.Workobject;
                            break;
                        case "-Coord Base":
                            _coordinateSystem = CoordinateSystem.Base;
                            break;
                        case "-Coord Tool":
                            _coordinateSystem = CoordinateSystem.Tool;
                            break;
                        case "-Coord World":
                            _coordinateSystem = CoordinateSystem.World;
                            break;
                        default:
                            throw new Exception(GetType() + "CoordinateSystem get{...} result = '" + sResult + "'");                           
                    }
                }
                else
                {
                    Log.Msg(Log.Severity.Debug3, GetType() + "::Failed to get coordinateSystem. result ='" + sResult + "'");
                }

                return _coordinateSystem;
            }
            set
            {
                string sResult;
                string coordString = string.Empty;
                switch (value)
                {
                    case CoordinateSystem.Workobject:
                        coordString = "-Coord Wobj";
                        break;
                    case CoordinateSystem.Base:
                        coordString = "-Coord Base";
                        break;
                    case CoordinateSystem.Tool:
                        coordString = "-Coord Tool";
                        break;
                    case CoordinateSystem.World:
                        coordString = "-Coord World";
                        break;
                    default:
                        // Only reached for a value outside the four named members. Tool is a valid
                        // value here even though the position requests map it to World.
                        throw new Exception(GetType() + "CoordinateSystem set{...} unknown CoordinateSystem = '" + value + "'");
                        
                }
                uint res = RCP.Set(Url, "CoordSystem", coordString, out sResult);
                if (res == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    // The cache is updated only on success, so a failed set leaves getters
                    // reporting the previous system.
                    _coordinateSystem = value;
                    if (_coordinateSystemChanged != null)
                    {
                        try
                        {
                            if (_coordinateSystemChanged != null)
                            {
                                _coordinateSystemChanged(this, _coordinateSystem);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e);
                        }
                    }
                }
                else
                {
                    Log.Msg(Log.Severity.Debug3, GetType() + "::Failed to set coordinateSystem. result ='" + sResult + "'");
                }
            }
        }

        private string _task;
        public string Task
        {
            get
            {
                // Cached once a non-empty name arrives. A null or empty reply is asked for again
                // on the next read, and the return code is ignored.
                if (String.IsNullOrEmpty(_task))
                {
                    string result;
                    RCP.Get(Url, "Task", "", out result);
                    _task = result;
                }
                return _task;
            }
        }
        public string Tool
        {
            get
            {
                // Same cached-mode rule as CoordinateSystem: with a ToolChanged subscriber, the
                // last value set or read is returned without a query.
                if (_toolChanged != null)
                {
                    return _tool;
                }

                string result;
                uint res = RCP.Get(Url, "Tool", "", out result);
                if (res == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    _tool = result;
                }
                else
                {
                    Log.Msg(Log.Severity.Debug3, GetType() + "::Failed to get tool. result ='" + result + "'");
                }

                return _tool;
            }
            set
            {
                string result;
                // The tool name is sent to the controller exactly as given.
                uint res = RCP.Set(Url, "Tool", value, out result);
                if (res == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    _tool = value;
                    if (_toolChanged != null)
                    {
                        try
                        {
                            if (_toolChanged != null)
                            {
                                _toolChanged(this, _tool);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e);
                        }
                    }
                }
                else
                {
                    Log.Msg(Log.Severity.Debug3, GetType() + "::Failed to set tool. result ='" + result + "'");
                }
            }
        }

        public string Workobject
        {
            get
            {
                // Returns the cached work object without a query once a WorkobjectChanged
                // subscriber exists.
                if (_workObjectChanged != null)
                {
                    return _workobject;
                }

                string result;
                uint res = RCP.Get(Url, "WObj", "", out result);
                if (res == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    _workobject = result;
                
                }
                else
                {
                    Log.Msg(Log.Severity.Debug3, GetType() + "::Failed to get workobject. result ='" + result + "'");
                }

                return _workobject;
            }
            set
            {
                string result;
                // The work object name is sent as-is, and the cache and event follow only a
                // successful set.
                uint res = RCP.Set(Url, "WObj", value, out result);
                if (res == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    _workobject = value;
                    if (_workObjectChanged != null)
                    {
                        try
                        {
                            if (_workObjectChanged != null)
                            {
                                _workObjectChanged(this, _workobject);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e);
                        }
                    }
                }
                else
                {
                    Log.Msg(Log.Severity.Debug3, GetType() + "::Failed to set workobject. result ='" + result + "'");
                }
            }
        }

        /// <summary>
        /// A plain event. Unlike the three below, subscribing does not deliver the current value.
        /// </summary>
        public event Handler<MechanicalUnit, JoggingMode> JoggingModeChanged;


        /// <summary>
        /// Adding a handler first calls it with the current coordinate system and only then stores
        /// it. Because the getter runs while no subscriber is attached yet, the first subscriber
        /// forces a fresh controller query that fills the cache. After that, reads use the cache.
        /// If this initial call throws, the exception is logged and the handler is still
        /// subscribed.
        /// </summary>
        public event Handler<MechanicalUnit, CoordinateSystem> CoordinateSystemChanged
        {
            add 
            {
                
                try
                {
                    value(this, CoordinateSystem);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
                _coordinateSystemChanged += value;
            }
            remove 
            { 
                _coordinateSystemChanged -= value;
            }
        }

        /// <summary>
        /// Same pattern as CoordinateSystemChanged: the new handler receives the current work
        /// object, read from the controller if this is the first subscriber, before it is stored.
        /// </summary>
        public event Handler<MechanicalUnit, string> WorkobjectChanged
        {
            add
            {
                try
                {
                    value(this, Workobject);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
                _workObjectChanged += value;
            }
            remove
            {
                _workObjectChanged -= value;
            }
        }

        /// <summary>
        /// Delivers the current tool to the new handler before storing it, so later Tool reads come
        /// from the cache kept by the setter.
        /// </summary>
        public event Handler<MechanicalUnit, string> ToolChanged
        {
            add
            {
                try
                {
                    value(this, Tool);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }               
                _toolChanged += value;
            }
            remove 
            { 
                _toolChanged -= value;
            }
        }


        // return cartesian position of the rob tip
        public Math.Transformation CartesianPosition {
            get 
            {
                StringBuilder localPars = new StringBuilder();
                CoordinateSystem cs = CoordinateSystem;
                switch (cs)
                {
                    case CoordinateSystem.Base:
                        localPars.Append("Base");
                        break;
                    case CoordinateSystem.World:
                        localPars.Append("World");
                        break;
                    case CoordinateSystem.Workobject:
                        localPars.Append("Wobj");
                        break;
                    default:
                        localPars.Append("World");
                        break;
                }                
                localPars.Append(' ');
                String tool = Tool;
                if (tool.Length < 1)
                {
                    localPars.Append("<none>");
                }
                else
                {
                    localPars.Append(tool);
                }
                localPars.Append(' ');
                String workobj = Workobject;
                if (workobj.Length < 1)
                {
                    localPars.Append("<none>");
                }
                else
                {
                    localPars.Append(workobj);
                }
                string sResult;
                RCP.Get(Url, "RobotTarget", localPars.ToString(), out sResult);
                return UnpackPosition(sResult);
            }
        }

        /// <summary>
        /// Removes every bracket, then splits on commas, so nested groups flatten into one list. At
        /// least 11 fields are required, otherwise the result is null. Fields 0 to 2 become the
        /// translation, fields 3 to 6 the rotation, and the rest are ignored. For example,
        /// "[[10,20,30],[1,0,0,0],[0,0,0,0]]" yields translation (10,20,30) and rotation (1,0,0,0).
        /// </summary>
        private Math.Transformation UnpackPosition(string value)
        {
            value = value.Replace("[", "");
            value = value.Replace("]", "");
            string[] parts = value.Split(new[] { ',' });
            if (parts.Length < 11)
                return null;

            return new Math.Transformation(
                new Math.Vector(Convert.ToDouble(parts[0]), Convert.ToDouble(parts[1]), Convert.ToDouble(parts[2])),
                new Math.Rotation(Convert.ToDouble(parts[3]), Convert.ToDouble(parts[4]), Convert.ToDouble(parts[5]), Convert.ToDouble(parts[6]))
            );
        }

        public Math.Transformation GetPosition(CoordinateSystem coordinateSystem, string workobject, string tool)
        {
            StringBuilder localPars = new StringBuilder();
            switch (coordinateSystem) {
                case CoordinateSystem.Base:
                    localPars.Append("Base");
                    break;
                case CoordinateSystem.World:
                    localPars.Append("World");
                    break;
                case CoordinateSystem.Workobject:
                    localPars.Append("Wobj");
                    break;
                case CoordinateSystem.Tool:
                    localPars.Append("World");
                    break;
                default:
                    localPars.Append("World");
                    break;
            }  
            localPars.Append(' ');
            if (tool.Length < 1)
            {
                localPars.Append("<none>");
            }
            else
            {
                localPars.Append(tool);
            }
            localPars.Append(' ');
            if (workobject.Length < 1)
            {
                localPars.Append("<none>");
            }
            else
            {
                localPars.Append(workobject);
            }
            string sResult;
            RCP.Get(Url, "RobotTarget", localPars.ToString(), out sResult);
            return UnpackPosition(sResult);
        }

        /// <summary>
        /// Returns null when jointValues is null or has fewer than 6 entries. Only the first six
        /// are sent, and toolFrame must be non-null. The request reads
        /// "-RefJoints&lt;j1,...,j6&gt;-ToolFrame&lt;x,y,z,qw,qx,qy,qz&gt;-RobFixObj&lt;1&gt;-elog&lt;0&gt;".
        /// The reply goes through UnpackPosition, so fewer than 11 fields also gives null.
        /// </summary>
        public Math.Transformation GetPosition(double[] jointValues, Math.Transformation toolFrame)
        {
            if (jointValues == null)
                return null;
            if (jointValues.Length < 6)
                return null;
            StringBuilder pars = new StringBuilder();
            pars.Append("-RefJoints<");
            for (int i = 0; i < 6; i++)
            {
                if (i > 0)
                    pars.Append(",");
                pars.Append(Convert.ToString(jointValues[i], _ValueDigits));
            }
            pars.Append(">-ToolFrame<");
            pars.Append(Convert.ToString(toolFrame.Translation.X, _ValueDigits));
            pars.Append(",");
            pars.Append(Convert.ToString(toolFrame.Translation.Y, _ValueDigits));
            pars.Append(",");
            pars.Append(Convert.ToString(toolFrame.Translation.Z, _ValueDigits));
            pars.Append(",");
            pars.Append(Convert.ToString(toolFrame.Rotation.qw, _ValueDigits));
            pars.Append(",");
            pars.Append(Convert.ToString(toolFrame.Rotation.qx, _ValueDigits));
            pars.Append(",");
            pars.Append(Convert.ToString(toolFrame.Rotation.qy, _ValueDigits));
            pars.Append(",");
            pars.Append(Convert.ToString(toolFrame.Rotation.qz, _ValueDigits));
            pars.Append(">-RobFixObj<1>-elog<0>");
            string result;
            RCP.Get(Url, "CalcJointsFromJoints", pars.ToString(), out result);
            return UnpackPosition(result);
        }


        public UnitType Type
        {
            get 
            {
                // The query repeats while the field equals Unknown. A successful match stores the
                // type so later reads skip the controller, and an unrecognized reply throws a
                // RapFormatException carrying the raw value.
                if (_type == UnitType.Unknown)
                {
                    string value;
                    RCP.Get(Url, "Type", "", out value);
                    switch(value)
                    {
                        case "TCPRobot":
                            _type = UnitType.TcpRobot;
                            break;
                        case "Robot":
                            _type = UnitType.Robot;
                            break;
                        case "Single":
                            _type = UnitType.Single;
                            break;
                        case "None":
                            _type = UnitType.None;
                            break;
                        default:
                            throw new RapFormatException(GetType() + "::Type{get}: Unknown unit type", ExceptionType.Format, value);
                    }
                }
                return _type; 
            }
        }

        public string Model
        {
            get
            {
                // Takes everything from the first digit of Name to the end and parses it as the
                // drive module number. "X_2" gives 2 and "X01" gives 1. A name with no digit makes
                // Substring throw, and characters after the digits make Int32.Parse throw.
                int driveModule = Int32.Parse(Name.Substring(Name.IndexOfAny(new char[] {'0','1','2','3','4','5','6','7','8','9'})));

                // get system info
                XmlDocument systemInfo = Motion.Controller.GetSystemInfo();

                // Looks at each DriveModule element of the system information and compares its
                // Name text case-insensitively with "DriveModule" plus the number. It returns the
                // text of the Category whose descr attribute is "Manipulators", or an empty string
                // when no module matches.
                foreach (XmlNode driveNode in systemInfo.SelectNodes("/SystemProperties/DriveModule"))
                {
                   
                    if (driveNode.SelectSingleNode("Name").InnerText.Equals(string.Format("DriveModule{0}", driveModule), StringComparison.OrdinalIgnoreCase))
                    {
                        return driveNode.SelectSingleNode("Category[@descr='Manipulators']").InnerText;
                    }
                }

                return string.Empty;               
            }
        }

        /// <summary>
        /// Used wherever the unit is shown as text, for example in lists.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Both OK and SYS_CTRL_S_MECSTA_NOT_READY count as usable, and the code is returned so the
        /// caller can tell them apart. Any other code throws, so the out array is only ever set on
        /// those two paths.
        /// </summary>
        public uint GetJointValues(out RobTypeJoint[] robTypeJoints)
        {     
            string result;
            uint res = RCP.Get(Url, "JointTargetAllways", "", out result);
            if (res == RobReturnCodes.SYS_CTRL_S_OK || res == RobReturnCodes.SYS_CTRL_S_MECSTA_NOT_READY)
            {                       
                UnpackGetJointValues(result, out robTypeJoints);
            }
            else
            {
                throw new Exception(GetType() + "Could not get joint values!");
            }
            return res;
        }

        private void UnpackGetJointValues(string result, out RobTypeJoint[] robTypeJoints)
        {
            //RobTypeJoint [6,SEG_MOT]
            var regex = new Regex(@"[-+]?(?:\b[0-9]+(?:\.[0-9]*)?|\.[0-9]+\b)(?:[eE][-+]?[0-9]+\b)?,\w+");
            // Each match is a number, a comma and a word, so "[10.5,SEG_MOT],[-3,SEG_MOT]" gives
            // "10.5,SEG_MOT" and "-3,SEG_MOT". The array has one element per match and is empty
            // when nothing matches.
            var values = regex.Matches(result);
            robTypeJoints = new RobTypeJoint[values.Count];
            for (int i = 0; i < values.Count; i++)
            {             
               robTypeJoints[i] = new RobTypeJoint(values[i].ToString());
            }
        }

        /// <summary>
        /// SMBboard selects "-SMB 0" and Controller selects "-SMB 1". Any other enum value leaves
        /// "-SMB " with no number. A failed set throws, so the returned code is always the success
        /// code.
        /// </summary>
        public uint ClearSMBData(RobSMBControllerData robSMBControllerData)
        {
            string pars = "-SMB ";
            string result = string.Empty;

            switch (robSMBControllerData)
            {
                case RobSMBControllerData.SMBboard:
                    pars += "0";
                    break;
                case RobSMBControllerData.Controller:
                    pars += "1";
                    break;
            }

            uint res = RCP.Set(Url, "ClearSMBData", pars, out result);

            if(res != RobReturnCodes.SYS_CTRL_S_OK)
            {
                throw new Exception(GetType() + "Failed to set ClearSMBData!");
            }
         
            return res;
        }
        /// <summary>
        /// Uses the same selector string as ClearSMBData but writes the "SMBData" property, and it
        /// also throws on any code other than success.
        /// </summary>
        public uint SetSMBData(RobSMBControllerData robSMBControllerData)
        {
            string pars = "-SMB ";
            string result = string.Empty;

            switch (robSMBControllerData)
            {
                case RobSMBControllerData.SMBboard:
                    pars += "0";
                    break;
                case RobSMBControllerData.Controller:
                    pars += "1";
                    break;
            }

            uint res = RCP.Set(Url, "SMBData", pars, out result);

            if (res != RobReturnCodes.SYS_CTRL_S_OK)
            {
                throw new Exception(GetType() + "Failed to set SMBData!");
            }

            return res;
        }
    }
}
