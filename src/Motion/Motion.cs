#region Using Directives
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;

#endregion

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
  /// <summary>
  /// (PUBLISH=CONTROLLER.IRC5.MOTION)
  /// Summary:    Class for handling Motion on IRC5.
  /// </summary>
  public class Motion : RobotClient
    {
        #region Private fields

        Controller _controller;

        /// <summary>
        /// The true argument to Lazy makes creation thread-safe, so only one Jogging is built, on
        /// first access, and then shared.
        /// </summary>
        System.Lazy<Jogging> _jogging;

        //Subscription for mastership
        RobEventSubscription _subscriptionMasterShip;

        #endregion

        #region Internal

        internal Controller Controller
        {
            get { return _controller; }
        }
        #endregion

        #region Public properties

        #region Jogging

        /// <summary>
        /// (USE)
        /// Summary:    This property contains the current Jogging object.
        /// </summary>/// <returns>
        /// Returns:    The value from the current Jogging object.
        /// </returns>/// <history>
        /// 18/04/2013
        /// </history>
        public Jogging Jogging
        {
            get
            {
                #region code

                return _jogging.Value;

                #endregion
            }
        }

    #endregion

        #endregion

        #region Internal constructors

        /// <summary>
        /// Client for the motion system at the controller URL plus "/MOTIONSYSTEM", sharing the
        /// controller's RCP.
        /// </summary>
        internal Motion(Controller controller)
      : base(controller.Url + "/MOTIONSYSTEM", controller.RCP)
    {
        #region code

        // An exception here is logged and not rethrown.
        try
        {
          //Set the client side controller object
          _controller = controller;

          _jogging = new System.Lazy<Jogging>(() =>
          {
              return new Jogging(this);
          }, true);

        }
        catch (Exception ex)
        {
          Log.Exception(ex);
        }

        #endregion
    }

    #endregion

        #region Private fields

        /// <summary>
        /// (IGNORE)
        /// Summary:    Holds the list of Mechanical Units.
        /// </summary>
        List<MechanicalUnit> _mechanicalUnits = new List<MechanicalUnit>();

        #endregion
        #region Public properties

        /// <summary>
        /// (USE)
        /// Summary:    Lists the mechanical units.
        /// </summary>
        /// <returns>
        /// Returns:    List of mechanical units.
        /// </returns>
        public IList<MechanicalUnit> MechanicalUnits
        {
            get
            {
                #region code

                //Lock the list
                lock(_mechanicalUnits)
                {
                    // The list is fetched once. A null child list leaves it empty, and the next
                    // read retries. Each child name is cut at its first ';', e.g. "ROB_1;x" gives
                    // "ROB_1"; a name without ';' makes Substring throw.
                    if (_mechanicalUnits.Count > 0)
                        return _mechanicalUnits.AsReadOnly();

                    string[] names = RCP.GetChildren(Url + "/MECHUNITS");

                    if (names == null)
                        return _mechanicalUnits.AsReadOnly();

                    foreach (string name in names)
                    {
                        _mechanicalUnits.Add(new MechanicalUnit(this, name.Substring(0, name.IndexOf(';')), RCP));
                    }

                    return _mechanicalUnits.AsReadOnly();
                }

                #endregion
            }
        }

        /// <summary>
        /// (USE)
        /// Summary:    Returns a specific mechanical unit.
        /// </summary>
        /// <param name="name">
        /// The parameter (name) is of type String
        /// </param>
        /// <returns>
        /// Returns:    The mechanical unit.
        /// </returns>
        public MechanicalUnit GetMechanicalUnit(string name)
        {
            #region code

            // Case-insensitive, and the first match wins; null if none. Reading MechanicalUnits
            // here may trigger the one-time fetch.
            foreach (MechanicalUnit mu in MechanicalUnits)
                if (mu.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return mu;

            return null;

            #endregion
        }

        /// <summary>
        /// (USE)
        /// Summary:    Request Mastership on Motion domain
        /// </summary>
        /// <returns>
        /// Returns:    True if master has been granted, else false.
        /// </returns>
        public bool RequestMaster()
        {
            uint result;
            // Only the success flag is returned; the controller code is discarded.
            return Controller.RequestMaster(RCP, "MOTION", out result);
        }


        /// <summary>
        /// (USE)
        /// Summary:   Request Mastership on Motion domain
        /// </summary>
        /// <param name="result">
        /// The parameter (result) is of type UInt32
        /// </param>
        /// <returns>
        /// Returns:    True if master has been granted, else false.
        /// </returns>
        public bool RequestMaster(out uint result)
        {
            #region code

            return Controller.RequestMaster(RCP, "MOTION", out result);

            #endregion
        }

        #region MasterChanged, IRobot.MasterChanged

        /// <summary>
        /// Shared delegate for MasterChanged. While it has handlers, a controller subscription is
        /// active.
        /// </summary>
        Handler<Motion, Mastership> _masterChanged;

        event Handler<Motion, Mastership> _MasterChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
              _masterChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
              _masterChanged -= value;
            }
        }

        public event Handler<Motion, Mastership> MasterChanged
        {
            add
            {
                // The first handler creates and registers the controller subscription on
                // "CurrentMasterUid" for the MOTION domain; later handlers are only added to the
                // delegate.
                if (_masterChanged == null || _masterChanged.GetInvocationList().Length < 1)
                {
                    _masterChanged += value;

                    _subscriptionMasterShip = new RobEventSubscription(Url, "CurrentMasterUid", "-Domain MOTION", MasterChangedHandler);
                    RCP.Subscribe(_subscriptionMasterShip);
                }
                else
                    _masterChanged += value;
            }
            remove
            {
                _masterChanged -= value;

                // Once the last handler is removed, the subscription is dropped so no more
                // controller events arrive.
                if (_masterChanged == null || _masterChanged.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_subscriptionMasterShip);
                    _subscriptionMasterShip = null;
                }
            }
        }

        /// <summary>
        /// Turns a CurrentMasterUid event into a Mastership value and raises MasterChanged. The
        /// data is first matched with its Uid, so "-Status HeldLocal -Uid 42" gives status
        /// "HeldLocal" and uid 42. Without a Uid only the status is taken, and uid stays 0.
        /// </summary>
        void MasterChangedHandler(RobotEventData data)
        {
            uint uid = 0;

            //Match for master request granted/denied
            Match match = Regex.Match(data.Data, "-Status (?<Status>[\\D\\d]+) -Uid (?<Uid>\\d+)");

            //Match weather another instance of PaintStudio has been granted mastership
            if (!match.Success)
                match = Regex.Match(data.Data, "-Status (?<Status>[\\D\\d]+)");
            else
                uid = UInt32.Parse(match.Groups["Uid"].Value);

            //If we didn't find a match, then quit...
            if (!match.Success)
            {
                // Data with no status at all is logged as a warning and raises nothing.
                Log.Msg(Log.Severity.WARNING, this.GetType().ToString() + "::" + "MasterChangedHandler(data='" + data.Data + "')");
                return;
            }

            Mastership mastership;
            // Both held states compare the owner uid with this client's CID. A status without Uid
            // therefore counts as Remote unless CID is 0.
            switch (match.Groups["Status"].Value)
            {
                case "HeldLocal":

                    //Verify if we have master
                    if (uid == RCP.CID)
                        mastership = DRAVEVIO.Robotics.Paint.Controller.IRC5.Mastership.Local;
                    else
                        mastership = DRAVEVIO.Robotics.Paint.Controller.IRC5.Mastership.Remote;

                    break;

                case "HeldRemote":

                    if (uid == RCP.CID)
                        mastership = DRAVEVIO.Robotics.Paint.Controller.IRC5.Mastership.Local;
                    else
                        mastership = DRAVEVIO.Robotics.Paint.Controller.IRC5.Mastership.Remote;

                    break;

                case "NoMaster":

                    mastership = DRAVEVIO.Robotics.Paint.Controller.IRC5.Mastership.None;
                    break;

                default:
                    // An unknown status is logged and raises nothing.
                    Log.Msg(Log.Severity.WARNING, this.GetType().ToString() + "::" + "MasterChangedHandler(data='" + data.Data + "'): Unknown status");
                    return;
            }

            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot leave a null delegate to invoke.
            Handler<Motion, Mastership> masterChanged = _masterChanged;
            if (masterChanged != null)
                masterChanged(this, mastership);
        }

        #endregion

        /// <summary>
        /// (USE)
        /// Summary:   Release Mastership on Motion domain
        /// </summary>
        /// <returns>
        /// Returns:    UInt32 - Error code. 0 = success.
        /// </returns>
        public uint ReleaseMaster()
        {
            return Controller.ReleaseMaster(RCP, "MOTION");
        }

        /// <summary>
        /// (USE)
        /// Summary:    Weather we have Motion Mastership or not
        /// </summary>
        /// <returns>
        /// Returns:    True if Master on Motion domain, else false.
        /// </returns>
        public bool IsMaster
        {
            get
            {
                return Controller.IsMaster(RCP, "MOTION");
            }
        }
         
        /// <summary>
        /// (USE)
        /// Summary:   Set the non-motion execution mode. Must have master on Motion domain.
        /// </summary>
        /// <param name="mode">
        /// The parameter (mode) is of type RobNonMotionExecutionMode
        /// </param>
        /// <returns>
        /// Returns:    UInt32 - Error code. 0 = success.
        /// </returns>
        public uint SetNonMotionExecutionMode(RobNonMotionExecutionMode mode)
        {
            string info = string.Empty;
            string strMode = string.Empty;

            // Any mode other than On or Off sends an empty string.
            switch (mode)
            {
                case RobNonMotionExecutionMode.On:
                    strMode = "On";
                    break;
                case RobNonMotionExecutionMode.Off:
                    strMode = "Off";
                    break;
            }

            return RCP.Set(Url, "NonMotionExecution", strMode, out info);
        }

        /// <summary>
        /// (USE)
        /// Summary:   Returns the current non-motion execution mode. Must have master on Motion domain.
        /// </summary>
        /// <returns>
        /// Returns:    The current non-motion execution mode.
        /// </returns>
        public RobNonMotionExecutionMode GetNonMotionExecutionMode()
        {
            string mode = string.Empty;

            RCP.Get(Url, "NonMotionExecution", string.Empty, out mode);

            return UnpackNonMotionExecutionMode(mode);
        }

        /// <summary>
        /// (USE)
        /// Summary:   Unpacks a string for non-motion execution mode into enum.
        /// </summary>
        /// <param name="value">
        /// The parameter (value) is of type String
        /// </param>
        /// <returns>
        /// Returns:    The unpacked non-motion execution mode.
        /// </returns>
        RobNonMotionExecutionMode UnpackNonMotionExecutionMode(string value)
        {
            // Case-insensitive, so "ON" and "on" both map to On; anything else throws.
            switch (value.ToLower())
            {
                case "on":
                    return RobNonMotionExecutionMode.On;
                case "off":
                    return RobNonMotionExecutionMode.Off;
                default:
                    throw new Exception("Unknown NonMotionExecutionMode: '" + value + "'");
            }
        }

        /// <summary>
        /// (USE)
        /// Summary:   Retrieves the cyclic brake check state. This method will retrieve the latest cyclic brake check test
        /// result, status and the drive module id.
        ///           </summary>
        /// <param name="driveModuleIndex">
        /// The parameter (driveModuleIndex) is of type Int32
        /// </param>
        /// <returns>
        /// Returns:    A CBCState object.
        /// </returns>
        public CBCState GetCBCState(int driveModuleIndex)
        {
            string data = string.Empty;
            int state = -1;
            CBCTestResult testResult = CBCTestResult.Undefined;
            CBCStatus status = CBCStatus.Undefined;

            try
            {
                //Format string for getting cbc state
                string info = string.Format("-drive_module {0}", driveModuleIndex);
                // The reply is read without checking the return code, so only its text decides the
                // result.
                Log.Msg(Log.Severity.TRACE, "CyclicBrakeCheckState", info);
                RCP.Get(Url, "CyclicBrakeCheckState", info, out data);
                Log.Msg(Log.Severity.TRACE, data);

                //Unpack data
                string[] unpack = data.Split(" \t".ToCharArray());
                // The reply is split on each single space or tab, so repeated separators produce
                // empty tokens and shift positions. Token 1 is the state, parsed as a double and
                // truncated to int. Tokens 3 and 5 hold test result and status. Example: "a 1 b ok
                // c required" gives state 1, test result OK and status RequireCBC. A reply with
                // fewer than six tokens throws.
                state = (int)DRAVEVIO.Robotics.Paint.Convert.Convert.ToDouble(unpack[1]);

                string[] resultTokens = new string[unpack.Length - 2];
                Array.Copy(unpack, 2, resultTokens, 0, unpack.Length - 2);
                string testRes = resultTokens[1];

                // Unrecognised text maps to Invalid rather than throwing.
                if (testRes.Equals("ok", StringComparison.InvariantCultureIgnoreCase))
                    testResult = CBCTestResult.OK;
                else if (testRes.Equals("warning", StringComparison.InvariantCultureIgnoreCase))
                    testResult = CBCTestResult.Warning;
                else if (testRes.Equals("error", StringComparison.InvariantCultureIgnoreCase))
                    testResult = CBCTestResult.Error;
                else if (testRes.Equals("undefined", StringComparison.InvariantCultureIgnoreCase))
                    testResult = CBCTestResult.Undefined;
                else
                    testResult = CBCTestResult.Invalid;

                string stat = resultTokens[3];

                // Unrecognised text maps to Invalid rather than throwing; "warning" becomes
                // PreWarning and "required" becomes RequireCBC.
                if (stat.Equals("ok", StringComparison.InvariantCultureIgnoreCase))
                    status = CBCStatus.OK;
                else if (stat.Equals("warning", StringComparison.InvariantCultureIgnoreCase))
                    status = CBCStatus.PreWarning;
                else if (stat.Equals("required", StringComparison.InvariantCultureIgnoreCase))
                    status = CBCStatus.RequireCBC;
                else if (stat.Equals("undefined", StringComparison.InvariantCultureIgnoreCase))
                    status = CBCStatus.Undefined;
                else
                    status = CBCStatus.Invalid;

                return new CBCState(state, testResult, status);
            }
            catch (Exception ex)
            {
                // Any failure, including a short reply, is logged and then rethrown unchanged.
                Log.Exception(ex);
                throw;
            }
        }

    #endregion
  }
}
