/*
 * Wraps one connection to a robot controller. The constructor builds a RobotCommunicationProtocol
 * over the given transport, takes a reference on it and prepares subsystem objects that are
 * created lazily and each receive this controller. Most queries and commands go through RCP.Get or
 * RCP.Set with Url, a resource name and a dash-prefixed argument string, and regular expressions
 * parse the text reply into enums, strings or numbers. Change events share one pattern: the first
 * handler creates and subscribes a RobEventSubscription, later handlers join the delegate, and
 * removing the last handler unsubscribes. Create connects and logs on the default user, which sets
 * Initialized, and the finalizer releases the protocol reference.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;

using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    public class Controller
    {
        /// <summary>
        /// Success code that most RCP.Get and RCP.Set replies are compared against; Create also
        /// compares the default-user logon result with it to decide Initialized.
        /// </summary>
        private const uint S_OK = 0x00048000;
        /// <summary>
        /// Returned when this class fails on its own side rather than from a controller reply:
        /// RequestMaster's starting result, ReleaseMaster after an exception, AcknowledgeModeChange
        /// and RequestManualModePrivileges when there is nothing to send.
        /// </summary>
        private const uint E_FAIL = 0xC004FFFE;
        /// <summary>
        /// RequestMaster treats this reply code as success and returns true, the same as for S_OK.
        /// </summary>
        private const uint RPC_MASTER_RESOURCE_ALREADY_ACQUIRED = 0xC0048410;

        #region Properties

        /// <summary>
        /// Host name
        /// </summary>
        public string Host
        {
            // Read through from the protocol object on every access; ToString returns the same
            // value.
            get { return RCP.Host; }
        }

        /// <summary>
        /// Connection
        /// </summary>
        public bool Connected
        {
            get { return RCP.Connected; }
        }

        /// <summary>
        /// Controller initialized
        /// </summary>
        /// <remarks>
        /// Some content will not be available before this property is True
        /// </remarks>
        public bool Initialized
        {
            // Set only in Create, from whether the default-user logon returned S_OK, so a
            // Controller built directly through the internal constructor keeps the default false.
            get { return _initialized; }
        }
        private bool _initialized;


        /// <summary>
        /// Held in a field so that the delegate registered with RCP.AddConnectionChanged on the
        /// thread pool is a stored instance.
        /// </summary>
        private event Handler<ITransport, bool> _connectionChangedHandler;

        /// <summary>
        /// Relays RCP timeout notifications with this controller as sender. The RCP-side handler is
        /// attached when the first local handler is added and detached once the last one is
        /// removed, so RCP carries this class's handler only while local handlers exist.
        /// </summary>
        public event Handler<Controller, CommunicationTimedOutException> CommunicationTimedOut
        {
            add
            {
                // The check runs before the new handler is added, because afterwards the list
                // would never be empty and the RCP handler would not be attached.
                if (_communicationTimedOut == null || _communicationTimedOut.GetInvocationList().Length < 1)
                    RCP.CommunicationTimedOut += new Handler<CommunicationTimedOutException>(RCP_CommunicationTimedOut);
                _communicationTimedOut += value;
            }
            remove
            {
                // Removed first so that the emptiness check below sees the list without this
                // handler.
                _communicationTimedOut -= value;
                if (_communicationTimedOut == null || _communicationTimedOut.GetInvocationList().Length < 1)
                    RCP.CommunicationTimedOut -= RCP_CommunicationTimedOut;
            }
        }

        /// <summary>
        /// Forwards the protocol's exception object to local handlers as one multicast call, so an
        /// exception from one handler stops the rest.
        /// </summary>
        void RCP_CommunicationTimedOut(CommunicationTimedOutException sender)
        {
            if (_communicationTimedOut != null)
                _communicationTimedOut(this, sender);
        }

        private event Handler<Controller, CommunicationTimedOutException> _communicationTimedOut;

        /// <summary>
        /// Connection event
        /// </summary>
        public event Handler<Controller, bool> ConnectionChanged
        {
            // Besides registering, calls the new handler at once with the current Connected value,
            // so a subscriber learns the present state without waiting for a change. An exception
            // from that immediate call is logged and swallowed, and the handler stays registered.
            add
            {
                _connectionChanged += value;
                try
                {
                    value(this, Connected);
                }
                catch (Exception x)
                {
                    Logging.Log.Exception(x);
                }
            }
            remove { _connectionChanged -= value; }
        }
        private event Handler<Controller, bool> _connectionChanged;




        /// <summary>
        /// Handlers for EnergyStateChanged; the subscription field below is created with the first
        /// handler and dropped with the last.
        /// </summary>
        private event Handler<RobSysEnergyState> _energyState;
        private RobEventSubscription _eventSubscriptionEnergyState;
        /// <summary>
        /// Set in EnergyStateChanged to the negation of RCP.Subscribe's result, so it becomes true
        /// when that call returns false.
        /// </summary>
        private bool _subscriptionInProgress = false;
        /// <summary>
        /// Virtual, so a subclass can supply another protocol object; the members of this class
        /// reach the controller through this property rather than through _rcp, apart from the
        /// constructor's own setup.
        /// </summary>
        internal virtual RobotCommunicationProtocol RCP
        {
            get { return _rcp; }
        }

        /// <summary>
        /// Recomputed on each read; for example host "ctrl1" gives "/ctrl1", the path passed to the
        /// Get, Set and subscription calls here.
        /// </summary>
        internal virtual string Url
        {
            get { return GetUrl(RCP); }
        }

        /// <summary>
        /// Static so that the master helpers, which receive a protocol object rather than a
        /// Controller, build the same path.
        /// </summary>
        internal static string GetUrl(RobotCommunicationProtocol rcp)
        {
            return "/" + rcp.Host;
        }
        #endregion
        #region Constructor

        private RobotCommunicationProtocol _rcp;

        /// <summary>
        /// Every subsystem is wrapped in a Lazy with thread-safe initialization, so each is created
        /// once, on first access, and receives this controller; nothing is sent to the controller
        /// for them here. The protocol object is created and referenced before Configuration, the
        /// one subsystem built eagerly. Registration for connection changes is queued to the thread
        /// pool and can therefore happen after the constructor has returned.
        /// </summary>
        internal Controller(ITransport transport)
        {
            try
            {
                _eventLog = new Lazy<EventLog.EventLog>(() => new EventLog.EventLog(this), true);
                _motion = new Lazy<Motion.Motion>(() => new Motion.Motion(this), true);
                _ioSystem = new Lazy<IOSystem.IOSystem>(() => new IOSystem.IOSystem(this), true);
                _rapid = new Lazy<Rapid.Rapid>(() => new Rapid.Rapid(this), true);
                // The UAS instance starts with its User set to String.Empty.
                _uas = new Lazy<UAS.UAS>(() => { return new UAS.UAS(this) { User = String.Empty }; }, true);
                _eps = new Lazy<EPS.EPS>(() => new EPS.EPS(this), true);
                _ipc = new Lazy<Messaging.IPC>(() => new Messaging.IPC(this), true);

                _operatorIO = new Lazy<UIInstructions.RobUIInstructions>(() => new UIInstructions.RobUIInstructions(this), true);
                _devices = new Lazy<Devices.Devices>(() => new Devices.Devices(this), true);
                _safety = new Lazy<Safety.Safety>(() => new Safety.Safety(this), true);

                // Creating the file helper needs FTP credentials, so first use of FileSystem also
                // queries RobAPIPwd through GetRobAPIPwd; when that query fails, the default pair,
                // with a null name and null password, is passed to SetFtpCredentials.
                _fileSystem = new Lazy<FileSystemHelper>(() =>
                {
                    KeyValuePair<string, string> cred = GetRobAPIPwd();
                    FileSystemHelper fs = new FileSystemHelper(RCP);
                    fs.SetFtpCredentials(cred.Key, cred.Value);
                    return fs;
                }, true);

                // AddRef here pairs with the Release in the finalizer.
                _rcp = new RobotCommunicationProtocol(transport);
                _rcp.AddRef();
                // Built eagerly, after _rcp has been assigned, unlike the Lazy subsystems above.
                _configuration = new Configuration.Configuration(this);
            }
            catch
            {
                throw;
            }

            try
            {
                // Runs on a pool thread, so connection changes that occur before this work item
                // executes are not relayed to ConnectionChanged subscribers.
                ThreadPool.QueueUserWorkItem(delegate(object x)
                {
                    _connectionChangedHandler = new Handler<ITransport, bool>(RCP_ConnectionChanged);
                    if (RCP != null)
                        RCP.AddConnectionChanged(_connectionChangedHandler);
                });
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Connects to a controller that <see cref="NetScanner"/> found and logs on as the default local user.
        /// </summary>
        public static Controller Create(ControllerInfo info)
        {
            // Steps run in order: the transport is built from the scanned host, port and GUID,
            // Connect opens it, and then the default user is logged on. The logon is attempted
            // whatever Connect returns, and Initialized ends up true only when that logon returns
            // S_OK.
            Controller controller = new Controller(new TcpTransport(info.Host, info.Port, info.GUID));
            controller.Connect();
            controller._initialized = controller.LoginDefaultUserAsLocal() == S_OK;
            return controller;
        }

        #endregion

        #region Node subsystems

        /// <summary>
        /// Each subsystem property forces its Lazy on the first read; later reads return that same
        /// instance.
        /// </summary>
        public Motion.Motion Motion
        {
            get { return _motion.Value; }
        }
        public virtual IOSystem.IOSystem IOSystem
        {
            get { return _ioSystem.Value; }
        }


        public EventLog.EventLog EventLog
        {
            get { return _eventLog.Value; }

        }
        public Rapid.Rapid Rapid
        {
            get { return _rapid.Value; }
        }

        internal EPS.EPS EPS
        {
            get { return _eps.Value; }
        }

        private Lazy<Motion.Motion> _motion;
        private Lazy<IOSystem.IOSystem> _ioSystem;
        private Lazy<EventLog.EventLog> _eventLog;
        private Lazy<Rapid.Rapid> _rapid;
        private Lazy<EPS.EPS> _eps;
        private Lazy<Messaging.IPC> _ipc;
        public Messaging.IPC IPC
        {
            get { return _ipc.Value; }
        }
        internal virtual UAS.UAS UAS
        {
            get { return _uas.Value; }
        }
        private Lazy<UAS.UAS> _uas;
        private Configuration.Configuration _configuration;
        /// <summary>
        /// Created in the constructor, so reading this property never constructs anything.
        /// </summary>
        public Configuration.Configuration Configuration
        {
            get { return _configuration; }
        }

        #endregion

        #region Operator's window instructions

        private Lazy<UIInstructions.RobUIInstructions> _operatorIO;

        /// <summary>
        /// Get the operator's window instructions <seealso cref="DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions.RobUIInstructions"/>
        /// </summary>
        public UIInstructions.RobUIInstructions UIInstructions
        {
            get { return _operatorIO.Value; }
        }

        #endregion

        #region HardwareOptions

        private Lazy<Devices.Devices> _devices;

        public Devices.Devices Devices
        {
            get { return _devices.Value; }
        }

        #endregion

        #region Safety

        private Lazy<Safety.Safety> _safety;

        public Safety.Safety Safety
        {
            get { return _safety.Value; }
        }

        #endregion

        /// <summary>
        /// GUID
        /// </summary>
        public string GUID
        {
            get
            {
                return RCP.GUID;
            }
        }
        /// <summary>
        /// Get version name
        /// </summary>
        /// <returns>Controller version name</returns>
        public string GetVersionName()
        {
            // Reads the VersionName resource and keeps the text after "-Name "; a code other than
            // S_OK throws, while an S_OK reply in another format gives an empty string.
            string result;
            uint hr = RCP.Get(Url, "VersionName", "", out result);
            if (hr == S_OK)
                return UnpackVersionName(result);

            throw new System.Exception(GetType().ToString() + "GetVersionName failed.");
        }
        private string UnpackVersionName(string result)
        {
            // Captures the rest of the line after "-Name ", since . stops at a newline; for
            // example "-Name Alpha X" gives "Alpha X".
            Match m = Regex.Match(result, @"-Name (?<VERSION>\w*.*)");
            if (!m.Success)
                return string.Empty;
            return m.Groups["VERSION"].Value;
        }

        /// <summary>
        /// Get controller state
        /// </summary>
        /// <returns>Controller state</returns>
        public virtual ControllerState State
        {
            // While StateChanged has handlers, returns the cached _state that the subscription
            // callback keeps current, with no round trip. Otherwise it queries the State resource;
            // any exception from the query or unpacking is logged and the getter returns Unknown
            // instead of throwing.
            get
            {
                if (_stateChanged != null)
                {
                    return _state;
                }
                else
                {
                    try
                    {
                        string result;
                        RCP.Get(Url, "State", "", out result);
                        return UnpackControllerState(result);
                    }
                    catch (System.Exception x)
                    {
                        Logging.Log.Exception(x);
                    }
                    return ControllerState.Unknown;
                }
            }
        }
        /// <summary>
        /// Maps the controller's state word to flags. Both reset words give EmergencyStop with
        /// NotAcknowledged, STAND_BY and POWER_OFF both give MotorsOff, RUN and POWER_ON both give
        /// MotorsOn, and any other text, null included, gives Unknown.
        /// </summary>
        private ControllerState UnpackControllerState(string value)
        {
            switch (value)
            {
                case "STAND_BY": return ControllerState.MotorsOff;
                case "RUN": return ControllerState.MotorsOn;
                case "INIT": return ControllerState.Init;
                case "GUARD_STOP": return ControllerState.GuardStop;
                case "GRD_EM_RESET": return ControllerState.EmergencyStop | ControllerState.NotAcknowledged;
                case "STB_EM_RESET": return ControllerState.EmergencyStop | ControllerState.NotAcknowledged;
                case "EM_STOP": return ControllerState.EmergencyStop;
                case "SYS_FAIL": return ControllerState.SysFail;
                case "POWER_OFF": return ControllerState.MotorsOff;
                case "POWER_ON": return ControllerState.MotorsOn;
                default: return ControllerState.Unknown;
            }
        }
        /// <summary>
        /// State change event
        /// </summary>
        public virtual event Handler<Controller, ControllerState> StateChanged
        {
            // For the first handler, the current State is read before the handler joins, then the
            // subscription is created. A handler added while others exist is called at once with
            // the cached state; the first handler gets no immediate call, because the list then
            // holds only one entry.
            add
            {
                if (_stateChanged == null || _stateChanged.GetInvocationList().Length < 1)
                {
                    // Must come before the += below: once _stateChanged is non-null, State returns
                    // the cache, which at this point has not been filled.
                    _state = State;
                    _stateChanged += value;
                    _subscriptionControllerState = new RobEventSubscription(Url, "State", "", _ControllerStateChanged);
                    RCP.Subscribe(_subscriptionControllerState);
                }
                else
                    _stateChanged += value;
                if (_stateChanged.GetInvocationList().Length > 1)
                    value(this, _state);
            }
            remove
            {
                // The subscription is unsubscribed and cleared once no handler remains; the null
                // check means a further remove on an empty list does nothing more.
                _stateChanged -= value;
                if (_stateChanged == null || _stateChanged.GetInvocationList().Length < 1)
                {
                    if (_subscriptionControllerState != null)
                    {
                        RCP.Unsubscribe(_subscriptionControllerState);
                        _subscriptionControllerState.Clear();
                        _subscriptionControllerState = null;
                    }
                }
            }
        }
        private RobEventSubscription _subscriptionControllerState;
        private ControllerState _state;
        private event Handler<Controller, ControllerState> _stateChanged;
        /// <summary>
        /// Callback for the State subscription. If unpacking throws, the error is logged, the
        /// previous _state is kept, and handlers are still called with it.
        /// </summary>
        private void _ControllerStateChanged(RobotEventData data)
        {
            try
            {
                _state = UnpackControllerState(data.Data);
            }
            catch (Exception x)
            {
                Logging.Log.Exception(x);
            }
            // Iterates a snapshot of the invocation list and calls each handler in its own try
            // block, so one failing handler does not stop the others.
            Handler<Controller, ControllerState> handler = _stateChanged;
            if (handler != null)
                foreach (Delegate d in handler.GetInvocationList())
                {
                    try
                    {
                        (d as Handler<Controller, ControllerState>)(this, _state);
                    }
                    catch (Exception x)
                    {
                        Logging.Log.Exception(x);
                    }
                }
        }

        /// <summary>
        /// Get mode
        /// </summary>
        /// <returns>Mode</returns>
        public ControllerMode Mode
        {
            // Cached while ModeChanged has handlers, otherwise queried. Unlike State, an unknown
            // mode word is not mapped to a fallback: UnpackControllerMode throws
            // RapFormatException, and that exception leaves this getter.
            get
            {
                if (_modeChanged != null)
                {
                    return _mode;
                }
                else
                {
                    string result;
                    RCP.Get(Url, "Mode", "", out result);
                    return UnpackControllerMode(result).ControllerMode;
                }
            }
        }

        /// <summary>
        /// Result of parsing a Mode reply: the mode flags plus any pending auto-condition requests,
        /// which stay null when the reply carries none.
        /// </summary>
        private class ControllerModeChangeData
        {
            public ControllerMode ControllerMode;
            public AutoConditionRequest[] AutoConditionEvents;

            public ControllerModeChangeData()
            {
                ControllerMode = ControllerMode.Undefined;
                AutoConditionEvents = null;
            }
        }

        /// <summary>
        /// A reply is the mode word, optionally followed by NUL-separated condition data. For
        /// example "AUTO_CH\0-auto_ch 1 -noelts 2\tA;1;5\tB;0;7" splits into AUTO_CH, which gives
        /// Automatic with NotAcknowledged, and a second part whose -noelts 2 sizes an array that
        /// the two tab-led entries fill with AutoConditionRequest objects.
        /// </summary>
        private ControllerModeChangeData UnpackControllerMode(string value)
        {
            ControllerModeChangeData ret = new ControllerModeChangeData();

            string[] data = null;
            // A null or empty reply is not split; the switch below then tests the raw value,
            // matches no case and throws RapFormatException.
            if (!String.IsNullOrEmpty(value))
                data = value.Split(new char[] { '\0' });
            // Conditions are parsed only when a NUL produced at least two parts.
            if (data != null && data.Length > 1)
            {
                string tmp = string.Empty;
                if (!String.IsNullOrEmpty(value))
                    tmp = value;

                Logging.Log.Msg(Logging.Log.Severity.DebugInfo, "UnpackControllerMode::val=('" + tmp + "')");

                // mode with condition(s), get those.
                Match m = Regex.Match(data[1], @"-auto_ch [\d]+ -noelts (?<Elements>[\d]+)");
                // The array length is taken from -noelts, and entries are stored in match order
                // from index 0.
                if (m.Success)
                {
                    int elements = int.Parse(m.Groups["Elements"].Value);
                    ret.AutoConditionEvents = new AutoConditionRequest[elements];
                    int j = 0;
                    m = Regex.Match(data[1], @"\t(?<AutoCondition>[\w]+);(?<Acknowledgeable>[\d]);(?<ID>[\d]+)");
                    while (m.Success)
                    {
                        ret.AutoConditionEvents[j++] = new AutoConditionRequest(m);
                        m = m.NextMatch();
                    }
                }
                else
                {
                    // When the second part lacks the -auto_ch header, the text is only logged and
                    // AutoConditionEvents stays null; the mode word is still parsed below.
                    tmp = string.Empty;
                    if (!String.IsNullOrEmpty(value))
                        tmp = value;
                    Logging.Log.Msg(Logging.Log.Severity.Info, GetType().ToString() + "::UnpackControllerMode:RegularExpressions does not match expression: '-auto_ch [\\d]+ -noelts (?<Elements>[\\d]+)' " + tmp);
                }
            }
            else
                ret.AutoConditionEvents = null;

            // The mode word is the part before the first NUL when splitting took place, otherwise
            // the whole value.
            switch (data != null ? data[0] : value)
            {
                case "AUTO":
                    ret.ControllerMode = ControllerMode.Automatic;
                    break;
                case "INIT":
                    ret.ControllerMode = ControllerMode.Init;
                    break;
                case "MANR":
                    ret.ControllerMode = ControllerMode.Manual;
                    break;
                case "MANF":
                    ret.ControllerMode = ControllerMode.ManualFullSpeed;
                    break;
                case "AUTO_CH":
                    ret.ControllerMode = ControllerMode.Automatic | ControllerMode.NotAcknowledged;
                    break;
                case "MANF_CH":
                    ret.ControllerMode = ControllerMode.ManualFullSpeed | ControllerMode.NotAcknowledged;
                    break;
                case "UNDEF":
                    ret.ControllerMode = ControllerMode.Undefined;
                    break;
                default:
                    throw new RapFormatException(GetType().ToString() + "::UnpackControllerMode(...): Unknown controller mode", ExceptionType.Format, "value='" + value + "'");
            }
            return ret;
        }
        /// <summary>
        /// Mode changed event
        /// </summary>
        public virtual event Handler<Controller, ControllerMode, AutoConditionRequest[]> ModeChanged
        {
            // The current Mode is read before the first handler joins, for the same reason as in
            // StateChanged. Later handlers are called at once with the cached mode and a null
            // condition array, because pending conditions are not cached.
            add
            {
                if (_modeChanged == null || _modeChanged.GetInvocationList().Length < 1)
                {
                    _mode = Mode;
                    _modeChanged += value;
                    _subscriptionControllerMode = new RobEventSubscription(Url, "Mode", "", _ControllerModeChanged);
                    RCP.Subscribe(_subscriptionControllerMode);
                }
                else
                    _modeChanged += value;
                if (_modeChanged.GetInvocationList().Length > 1)
                    value(this, _mode, null);
            }
            remove
            {
                // Some events may already be added for a new client due
                //  to the time gap, no need for an lock yet
                _modeChanged -= value;
                if (_modeChanged == null || _modeChanged.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_subscriptionControllerMode);
                    _subscriptionControllerMode.Clear();
                    _subscriptionControllerMode = null;
                }
            }
        }
        private RobEventSubscription _subscriptionControllerMode;
        private ControllerMode _mode;
        private event Handler<Controller, ControllerMode, AutoConditionRequest[]> _modeChanged;
        /// <summary>
        /// If unpacking throws, for example on an unknown mode word, the error is logged, _mode
        /// keeps its old value and no handler runs. On success each handler, called separately over
        /// a snapshot, receives the new mode and the conditions parsed from this event.
        /// </summary>
        private void _ControllerModeChanged(RobotEventData data)
        {
            ControllerModeChangeData ret = null;

            try
            {
                ret = UnpackControllerMode(data.Data);
                _mode = ret.ControllerMode;
            }
            catch (Exception x)
            {
                Logging.Log.Exception(x);
                return;
            }
            Handler<Controller, ControllerMode, AutoConditionRequest[]> handler = _modeChanged;
            if (handler != null)
                foreach (Delegate d in handler.GetInvocationList())
                {
                    try
                    {
                        (d as Handler<Controller, ControllerMode, AutoConditionRequest[]>)(this, _mode, ret.AutoConditionEvents);
                    }
                    catch (Exception x)
                    {
                        Logging.Log.Exception(x);
                    }
                }
        }

        /// <summary>
        /// System clock
        /// </summary>
        public DateTime Time
        {
            // Parses the -time_t count of seconds and adds it to the Unix epoch; for example
            // "-time_t 86400" gives one day after the epoch. The DateTime built here has
            // unspecified Kind, whereas UnpackSystemClock marks its result as UTC. A reply without
            // -time_t throws.
            get
            {
                string result;
                RCP.Get(Url, "SystemClock", "", out result);

                Match m;
                m = Regex.Match(result, @"-time_t (?<Time>[\d]+)");
                if (m.Success)
                {
                    long time_t = long.Parse(m.Groups["Time"].Value);
                    return new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(time_t);
                }
                throw new System.Exception(GetType().ToString() + "Time failed.");
            }
            // Converts the value to seconds since the epoch; the cast to long drops any fractional
            // second. The reply text and return code are not used.
            set
            {
                string result;
                string request = string.Format("-time_t {0}", ((long)(value - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString());
                RCP.Set(Url, "SystemClock", request, out result);
            }
        }

        /// <summary>
        /// Time zone
        /// </summary>
        /// <returns>Time zone</returns>
        public string GetTimeZone()
        {
            // Follows the same pattern as GetVersionName: a code other than S_OK throws, and an
            // S_OK reply without the -timezone prefix gives an empty string.
            string result;
            uint hr = RCP.Get(Url, "TimeZone", "", out result);
            if (hr == S_OK)
                return UnpackTimeZone(result);

            throw new System.Exception(GetType().ToString() + "GetTimeZone failed.");
        }
        private string UnpackTimeZone(string result)
        {
            // Takes the rest of the line after "-timezone "; for example "-timezone UTC+1" gives
            // "UTC+1".
            Match m = Regex.Match(result, @"-timezone (?<TZ>\w*.*)");
            if (!m.Success)
                return string.Empty;
            return m.Groups["TZ"].Value;
        }
        /// <summary>
        /// Set controller time zone
        /// </summary>
        /// <param name="timeZone">Timezone to set</param>
        /// <returns>S_OK on success. Otherwise an error code</returns>
        public uint SetTimeZone(string timeZone)
        {
            // Returns S_OK only; any other code becomes an exception carrying the reply text, so a
            // caller never receives a failure code despite the uint return type.
            string result;
            string request = string.Format("-timezone {0}", timeZone);
            uint hr = RCP.Set(Url, "TimeZone", request, out result);
            if (hr == S_OK)
                return hr;
            throw new System.Exception(GetType().ToString() + "SetTimeZone failed. " + result);
        }

        /// <summary>
        /// Get time server
        /// </summary>
        /// <returns>Time server</returns>
        public string GetTimeServer()
        {
            // A code other than S_OK throws; an S_OK reply without the -timeserver prefix gives an
            // empty string.
            string result;
            uint hr = RCP.Get(Url, "TimeServer", "", out result);
            if (hr == S_OK)
                return UnpackTimeServer(result);

            throw new System.Exception(GetType().ToString() + "GetTimeServer failed.");
        }
        private string UnpackTimeServer(string result)
        {
            Match m = Regex.Match(result, @"-timeserver (?<TZ>\w*.*)");
            if (!m.Success)
                return string.Empty;
            return m.Groups["TZ"].Value;
        }
        /// <summary>
        /// Set time server
        /// </summary>
        /// <param name="timeServer">Time server to set</param>
        /// <returns>S_OK on success. Otherwise an error code</returns>
        public uint SetTimeServer(string timeServer)
        {
            // Like SetTimeZone, any code other than S_OK becomes an exception with the reply text
            // appended.
            string result;
            string request = string.Format("-timeserver {0}", timeServer);
            uint hr = RCP.Set(Url, "TimeServer", request, out result);
            if (hr == S_OK)
                return hr;
            throw new System.Exception(GetType().ToString() + "SetTimeServer failed. " + result);
        }

        /// <summary>
        /// Test a time server
        /// </summary>
        /// <returns>System clock</returns>
        public bool TestTimeServer(string timeServer, ref DateTime dateTime)
        {
            // Sends the server name to TestTimeServer. On S_OK the reply's -time_t value is
            // written to dateTime and true is returned, and a reply that cannot be unpacked
            // becomes an exception with the reply text. Any other code returns false and leaves
            // dateTime unchanged.
            string result;
            string request = string.Format("-timeserver {0}", timeServer);
            uint hr = RCP.Set(Url, "TestTimeServer", request, out result);
            if (hr == S_OK)
            {
                try
                {
                    dateTime = UnpackTestTimeServer(result);
                    return true;
                }
                catch
                {
                    throw new System.Exception(GetType().ToString() + "TestTimeServer failed. " + result);
                }
            }
            return false;
        }

        /// <summary>
        /// The test reply uses the same -time_t format as the system clock, so parsing is
        /// delegated.
        /// </summary>
        private DateTime UnpackTestTimeServer(string result)
        {
            try
            {
                return UnpackSystemClock(result);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The result is marked as UTC; for example "-time_t 3600" gives one hour after the epoch.
        /// long.Parse throws OverflowException on a digit run too large for a long, and AddSeconds
        /// throws when the result lies outside DateTime's range.
        /// </summary>
        private DateTime UnpackSystemClock(string result)
        {
            Match m = Regex.Match(result, @"-time_t (?<Time>[\d]+)");
            if (m.Success)
            {
                string s = m.Groups["Time"].Value;
                long time_t = long.Parse(s);
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time_t);
            }
            throw new System.Exception("UnpackSystemClock failed!");
        }



        /// <summary>
        /// Both documents are fetched on the first request and reused for the lifetime of this
        /// object, so later changes on the controller are not seen through them.
        /// </summary>
        private XmlDocument _xmlSystemInfo;
        private XmlDocument _xmlReleaseInfo;

        internal XmlDocument GetSystemInfo()
        {
            if (_xmlSystemInfo == null)
                _xmlSystemInfo = GetVersionInfo("System");
            return _xmlSystemInfo;
        }

        internal XmlDocument GetReleaseInfo()
        {
            if (_xmlReleaseInfo == null)
                _xmlReleaseInfo = GetVersionInfo("Release");
            return _xmlReleaseInfo;
        }

        /// <summary>
        /// The Get return code is not checked; LoadXml throws when the reply is not well-formed
        /// XML, and in that case the callers above cache nothing and retry on the next request.
        /// </summary>
        private XmlDocument GetVersionInfo(string type)
        {
            string result;
            RCP.Get(Url, "VersionInfo", "-Type " + type, out result);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            return doc;
        }

        /// <summary>
        /// Same query, returned as raw text; Options uses it and so makes a new request on every
        /// read instead of using the cached document.
        /// </summary>
        private string GetVersionInfoText(string type)
        {
            string result;
            RCP.Get(Url, "VersionInfo", "-Type " + type, out result);
            return result;
        }

        /// <summary>
        /// Get the system properties (system build information)
        /// </summary>
        /// <returns></returns>
        public SystemProperties.SystemProperties GetSystemProperties()
        {
            // Returns null when the cached System document has no SystemProperties root element.
            XmlDocument doc = GetSystemInfo();
            XmlNodeList nodeProperties = doc.SelectNodes("/SystemProperties");
            if (nodeProperties.Count == 0)
                return null;
            return new SystemProperties.SystemProperties(nodeProperties);
        }

        /// <summary>
        /// Get all options in controller.
        /// </summary>
        public Option[] Options
        {
            // Collects every Option element and then every SubOption element, at any depth, into
            // one flat array, Options first and SubOptions after them, each group in document
            // order.
            get
            {
                List<Option> options = new List<Option>();
                System.IO.TextReader reader = new System.IO.StringReader(GetVersionInfoText("System"));
                XDocument doc = XDocument.Load(reader);
                IEnumerable<XElement> elements1 = from c in doc.Descendants("Option")
                                                  select c;
                IEnumerable<XElement> elements2 = from c in doc.Descendants("SubOption")
                                                  select c;
                foreach (XElement xe in elements1)
                {
                    options.Add(new Option(xe));
                }
                foreach (XElement xe in elements2)
                {
                    options.Add(new Option(xe));
                }
                return options.ToArray();
            }
        }

        /// <summary>
        /// Get drive module installed options in the controller
        /// </summary>
        public Option[] OptionsDriveModule
        {
            get
            {
                // Uses the cached document; only Option elements directly under
                // SystemProperties/DriveModule are included, and an empty array is returned when
                // there are none.
                XmlDocument doc = GetSystemInfo();
                XmlNodeList nodes = doc.SelectNodes("/SystemProperties/DriveModule/Option");
                if (nodes.Count == 0)
                    return new Option[0];
                Option[] options = new Option[nodes.Count];
                int i = 0;
                foreach (XmlNode xn in nodes)
                {
                    options[i++] = new Option(xn);
                }
                return options;
            }
        }

        /// <summary>
        /// Get additional options installed in the controller
        /// </summary>
        public Option[] OptionsAdditional
        {
            get
            {
                XmlDocument doc = GetSystemInfo();
                // Same as OptionsDriveModule, but for Option elements directly under
                // SystemProperties/AdditionalOption.
                XmlNodeList nodes = doc.SelectNodes("/SystemProperties/AdditionalOption/Option");
                if (nodes.Count == 0)
                    return new Option[0];
                Option[] options = new Option[nodes.Count];
                int i = 0;
                foreach (XmlNode xn in nodes)
                {
                    options[i++] = new Option(xn);
                }
                return options;
            }
        }

        /// <summary>
        /// Version
        /// </summary>
        /// <returns>Controller software version</returns>
        public string Version
        {
            get
            {
                // Reads the version attribute of the first Media element under UsedMedia in the
                // cached document; when that element or attribute is missing, the chain throws
                // NullReferenceException.
                XmlDocument doc = GetSystemInfo();
                return ((XmlElement)doc.SelectSingleNode("/SystemProperties/UsedMedia/Media")).Attributes["version"].Value;
            }
        }


        /// <summary>
        /// Get the currently loaded system name.
        /// </summary>
        public string SystemName
        {
            get
            {
                // Returns the text after "-Name ", or an empty string when the call does not
                // return S_OK or the reply has another prefix; for example "-Name SysA" gives
                // "SysA".
                string result = String.Empty;
                if (RCP.Get(Url, "SystemName", "", out result) != S_OK)
                    result = String.Empty;
                else if (result.StartsWith("-Name "))
                    result = result.Substring("-Name ".Length);
                else
                    result = String.Empty;
                return result;
            }
        }

        /// <summary>
        /// Get the system names fo all systems present in the controller
        /// </summary>
        public List<string> GetSystemNameList()
        {
            // Each stage is wrapped in its own try, so a failed query or parse yields an empty or
            // partial list instead of an exception; a failed query is treated as an empty reply.
            string sNoOfElements = "";
            string sSystemNameList = "";
            List<string> systemNames = new List<string>();
            string sResult;
            string sSystemName;

            try
            {
                RCP.Get(Url, "SystemList", "", out sResult);
            }
            catch
            {
                sResult = "";
            }

            try
            {
                // For example "-noofelements 2 -names sysA,sysB" captures the count "2" and the
                // list "sysA,sysB". When the pattern does not match, both groups give empty
                // strings and the list below stays empty.
                Regex sr = new Regex(@"-noofelements[\s]+(?<NoOfElements>[\d]+)[\s]+-names[\s]+(?<NameList>.+)", RegexOptions.IgnoreCase);
                sNoOfElements = sr.Match(sResult).Groups["NoOfElements"].Value;
                sSystemNameList = sr.Match(sResult).Groups["NameList"].Value;
            }
            catch
            {
            }


            try
            {
                // Each run of characters other than space and comma becomes one name, so "sysA,
                // sysB" and "sysA sysB" both give two names.
                Regex sr = new Regex(@"[^ ,]+", RegexOptions.IgnoreCase);
                for (Match m = sr.Match(sSystemNameList); m.Success; m = m.NextMatch())
                {
                    sSystemName = m.Value;
                    systemNames.Add(sSystemName);
                }
            }
            catch
            {
            }

            try
            {
                // A difference between the stated count and the number of names found is only
                // logged; a count that is not a number makes Convert.ToInt32 throw inside this
                // try, where it is ignored.
                if (System.Convert.ToInt32(sNoOfElements) != systemNames.Count)
                {
                    Logging.Log.Msg(Logging.Log.Severity.Warning, "::GetSystemNameList(). NoOfElements does not match list");
                }
            }
            catch
            {
            }

            return systemNames;
        }

        /// <summary>
        /// Get controller identity
        /// </summary>
        public string CtrlID
        {
            get
            {
                // Removes the "-ID " prefix and any double quotes at either end; for example a
                // reply of -ID "12-345" gives 12-345. A failed call or another prefix gives an
                // empty string.
                string result = String.Empty;
                if (RCP.Get(Url, "CtrlID", "", out result) != S_OK)
                    result = String.Empty;
                else if (result.StartsWith("-ID "))
                    result = result.Substring("-ID ".Length).Trim(new char[] { '\"' });
                else
                    result = String.Empty;
                return result;
            }
        }

        #region SystemName, CtrlName

        /// <summary>
        /// Get controller name
        /// </summary>
        public string GetName()
        {
            // The reply must start with -Name followed by a quote and end with a quote; the text
            // between them is returned, so -Name "Cell 1" gives Cell 1. Any other shape, or a code
            // other than S_OK, gives an empty string.
            string result = string.Empty;
            if (RCP.Get(Url, "CtrlName", "", out result) != S_OK)
                result = string.Empty;
            else if (result.StartsWith("-Name \"") && result.EndsWith("\""))
                result = result.Substring("-Name \"".Length, result.Length - "-Name \"".Length - 1);
            else
                result = string.Empty;
            return result;
        }

        #endregion

        #region FileServices

        /// <summary>
        /// File services on the controller
        /// </summary>
        public FileServices FileServices
        {
            // The first read creates the file helper, which also queries the RobAPIPwd
            // credentials.
            get { return FileSystem.FileServices; }
        }

        internal FileSystemHelper FileSystem
        {
            get { return _fileSystem.Value; }
        }
        private Lazy<FileSystemHelper> _fileSystem;


        #endregion

        #region Connect
        /// <summary>
        /// Registered with RCP on a pool thread by the constructor; logs the new state and relays
        /// it with this controller as sender, as one multicast call.
        /// </summary>
        private void RCP_ConnectionChanged(ITransport sender, bool value)
        {
            Logging.Log.Msg(Logging.Log.Severity.DebugInfo, GetType().ToString() + "::RCP_ConnectionChanged Connection='" + value.ToString() + "'");

            if (_connectionChanged != null)
#pragma warning disable RECS0018
                _connectionChanged(this, value);
#pragma warning restore RECS0018
        }
        #endregion


        /// <summary>
        /// Releases the reference taken by AddRef in the constructor. It runs on the finalizer
        /// thread when the garbage collector reclaims this object, not at a point the caller
        /// controls.
        /// </summary>
        ~Controller()
        {
            Logging.Log.Msg(Logging.Log.Severity.DebugInfo, GetType().ToString() + "::~Controller()");
            if (RCP != null)
                RCP.Release();
            _fileSystem = null;
        }

        /// <summary>
        /// Also serves as the lock object for Languages; nothing in this class clears it, so once
        /// filled it is reused for this object's lifetime.
        /// </summary>
        private List<Language> _lstLanguages = new List<Language>();
        public IList<Language> Languages
        {
            get
            {
                // The list is built under the lock, so concurrent first reads do not scan twice.
                // Once it holds entries, later reads return a read-only view at once; if no
                // language qualifies, it stays empty and the scan repeats on every read.
                lock (_lstLanguages)
                {
                    if (_lstLanguages.Count > 0)
                        return _lstLanguages.AsReadOnly();

                    ICollection<FileInfo> dirs = FileSystem.FileServices.GetDirectories(FileSystem.TranslatePath("%RELEASE%/language"));
                    // Enumerable.Reverse buffers the sequence before yielding anything, which is
                    // what allows entries to be removed from dirs inside this loop.
                    foreach (FileInfo info in dirs.Reverse())
                    {
                        // Names of one or two characters are kept, for example "en"; longer names
                        // such as "backup" are removed. "." and ".." are tested explicitly because
                        // their lengths pass the length test.
                        if (info.Name.Equals(".") || info.Name.Equals("..") || info.Name.Length > 2)
                            dirs.Remove(info);
                    }
                    foreach (FileInfo info in dirs)
                    {
                        if (FileSystem.FileServices.FileExists(FileSystem.TranslatePath("%RELEASE%/language/" + info.Name + "/Controller/elog/domain_elogtitles.xml")))
                            _lstLanguages.Add(new Language(info.Name));
                    }
                    return _lstLanguages.AsReadOnly();
                }
            }
        }


        /// <summary>
        /// Returns the Languages entry whose name equals the controller's language, ignoring case,
        /// or null when none matches; GetControllerLanguage is evaluated again for each entry
        /// compared.
        /// </summary>
        public Language GetLanguage()
        {
            foreach (Language lang in Languages)
            {
                if (lang.Name.Equals(GetControllerLanguage(), StringComparison.OrdinalIgnoreCase))
                    return lang;
            }
            return null;
        }

        private string GetControllerLanguage()
        {
            // Prefers the file helper's current language, then the LANGUAGE environment variable,
            // and falls back to "en" only when that variable is null. FileSystem.GetLanguage is
            // called twice: once for the null test and once for the name.
            return FileSystem.GetLanguage() != null ? FileSystem.GetLanguage().Name : GetEnvironmentVariable("LANGUAGE") ?? "en";
        }

        /// <summary>
        /// Get Environment var
        /// </summary>
        /// <param name="name">Name of environment variable</param>
        public string GetEnvironmentVariable(string name)
        {
            // Delegates to the file helper, which is created on first use.
            return FileSystem.GetEnvironmentVariable(name);
        }

        /// <summary>
        /// Set controller language
        /// </summary>
        /// <param name="value">
        /// New language as <see cref="DRAVEVIO.Robotics.Paint.Controller.IRC5.Language"/>
        /// </param>
        /// <returns>
        /// S_OK as DWORD on success. Otherwise an error code
        /// </returns>
        public uint SetLanguage(Language value)
        {
            // Sends the name in quotes, for example -Language "en". When the code is S_OK or zero,
            // the file helper, event log, devices and UAS are switched to the same language;
            // reading those properties creates the subsystems if they were not yet used. Any other
            // code is only logged and then returned.
            StringBuilder sb = new StringBuilder();
            sb.Append("-Language \"");
            sb.Append(value.Name);
            sb.Append("\"");
            string result;
            uint hr = RCP.Set(Url, "Language", sb.ToString(), out result);
            if (hr == S_OK || hr == 0)
            {
                FileSystem.SetLanguage(value);
                if (EventLog != null)
                    EventLog.SetLanguage(value);
                if (_devices != null)
                    Devices.SetLanguage(value);
                UAS.SetLanguage(value);
            }
            else
            {
                Logging.Log.Msg(Logging.Log.Severity.Warning, GetType().ToString() + string.Format(" Failed to set language! {0}", result));
            }
            return hr;
        }

        /// <summary>
        /// Check whether the request for master is successfull, and return whether
        /// the connection already holds the controller.
        /// </summary>
        /// <param name="rcp">RobotCommunicationProtocol as <see cref="DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobotCommunicationProtocol"/></param>
        /// <param name="resource">
        /// The resource on the controller to check for master exclusion.
        /// System servics use the value "EventLog"
        /// </param>
        /// <param name="result">
        /// The result from Master Request as HRESULT
        /// </param>
        /// <returns>
        /// True if the connection already holds the resource, otherwise false
        /// </returns>
        internal static bool RequestMaster(RobotCommunicationProtocol rcp, string resource, out uint result)
        {
            // Sends "-Domain resource -Uid CID", for example "-Domain EventLog -Uid 42", to
            // RequestMaster2. S_OK and the already-acquired code return true. Any other code is
            // logged, with NUL characters shown as \0, and returns false. An exception is logged
            // and returns false, and result then stays E_FAIL when Set itself threw.
            result = E_FAIL;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("-Domain ");
                sb.Append(resource);
                sb.Append(" -Uid ");
                sb.Append(rcp.CID);
                string output;
                result = rcp.Set(GetUrl(rcp), "RequestMaster2", sb.ToString(), out output);
                if (result != S_OK)
                {
                    if (result == RPC_MASTER_RESOURCE_ALREADY_ACQUIRED)
                        return true;
                    Logging.Log.Msg(Logging.Log.Severity.Info, "DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller::RequestMaster(rcp, resource='" + resource + "'): result='" + output.Replace("\0", "\\0") + "': Failed to get master hr=0x" + result.ToString("X"));
                    return false;
                }
                return true;
            }
            catch (System.Exception x)
            {
                Logging.Log.Exception(x);
            }
            return false;
        }

        /// <summary>
        /// Release mastership
        /// </summary>
        /// <param name="rcp">RobotCommunicationProtocol as <see cref="DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobotCommunicationProtocol"/></param>
        /// <param name="resource">The resource on the controller to check for master exclusion</param>
        /// <returns>
        /// S_OK as DWORD on success. Otherwise an error code.
        /// </returns>
        internal static uint ReleaseMaster(RobotCommunicationProtocol rcp, string resource)
        {
            // Uses the same argument format as RequestMaster, sent to ReleaseMaster2. It returns
            // the controller's code unchanged, logs codes other than S_OK, and returns E_FAIL
            // after a logged exception.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("-Domain ");
                sb.Append(resource);
                sb.Append(" -Uid ");
                sb.Append(rcp.CID);
                string result;
                uint hr = rcp.Set(GetUrl(rcp), "ReleaseMaster2", sb.ToString(), out result);
                if (hr != S_OK)
                    Logging.Log.Msg(Logging.Log.Severity.DebugInfo, "DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller::ReleaseMaster(rcp, resource='" + resource + "'): result='" + result.Replace("\0", "\\0") + "'");
                return hr;
            }
            catch (System.Exception x)
            {
                Logging.Log.Exception(x);
            }
            return E_FAIL;
        }

        /// <summary>
        /// Is the host holding master
        /// </summary>
        /// <param name="rcp">RobotCommunicationProtocol as <see cref="DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobotCommunicationProtocol"/></param>
        /// <param name="resource">The resource on the controller to check for master exclusion</param>
        /// <returns>
        /// True if the connection rcp already holds the resource, otherwise false
        /// </returns>
        internal static bool IsMaster(RobotCommunicationProtocol rcp, string resource)
        {
            // True only when CurrentMaster2 reports a Uid equal to this connection's CID. When no
            // master is reported, uid stays 0 and the comparison is against 0. Any exception is
            // logged and gives false.
            try
            {
                bool remote;
                int uid;
                string application;
                string location;
                string alias;
                GetCurrentMaster(rcp, resource, out remote, out uid, out application, out location, out alias);
                return uid == rcp.CID;
            }
            catch (System.Exception x)
            {
                Logging.Log.Exception(x);
            }
            return false;
        }

        /// <summary>
        /// Outputs start at their defaults. A reply with no -Status, or with -Status NoMaster,
        /// leaves all of them at the defaults. Otherwise remote is true only for HeldRemote, and
        /// the Uid, app, loc and alias fields are each taken when present. The quoted fields match
        /// word characters only, so a value containing spaces or dots stays empty. For example
        /// -Status HeldRemote -Uid 7 -app "Tool" gives remote true, uid 7 and application Tool.
        /// </summary>
        internal static void GetCurrentMaster(RobotCommunicationProtocol rcp, string resource, out bool remote, out int uid, out string application, out string location, out string alias)
        {
            uid = 0;
            application = string.Empty;
            location = string.Empty;
            alias = string.Empty;
            remote = false;

            string result;
            StringBuilder sb = new StringBuilder();
            sb.Append("-Domain ");
            sb.Append(resource);
            rcp.Get(GetUrl(rcp), "CurrentMaster2", sb.ToString(), out result);
            Match m = Regex.Match(result, @"-Status (?<Status>\w+)");
            if (!m.Success)
                return;
            if (m.Groups["Status"].Value.Equals("NoMaster"))
                return;
            remote = m.Groups["Status"].Value.Equals("HeldRemote");
            m = Regex.Match(result, @"-Uid (?<Uid>\w+)");
            if (m.Success)
                uid = int.Parse(m.Groups["Uid"].Value);
            m = Regex.Match(result, "-app \"(?<app>\\w+)\"");
            if (m.Success)
                application = m.Groups["app"].Value;
            m = Regex.Match(result, "-loc \"(?<loc>\\w+)\"");
            if (m.Success)
                location = m.Groups["loc"].Value;
            m = Regex.Match(result, "-alias \"(?<alias>\\w+)\"");
            if (m.Success)
                alias = m.Groups["alias"].Value;
        }

        /// <summary>
        /// Acknowledge a request for a change of mode to automatic or manual
        /// </summary>
        public uint AcknowledgeModeChange()
        {
            // Only the two not-acknowledged modes need an answer: Automatic with NotAcknowledged
            // sends AUTO and ManualFullSpeed with NotAcknowledged sends MANF to the Ack resource.
            // Any other mode is logged and E_FAIL is returned without sending Ack. Mode is read up
            // to three times here, and each read is a query when ModeChanged has no handlers.
            string result;
            string request;
            if (Mode == (ControllerMode.Automatic | ControllerMode.NotAcknowledged))
                request = "AUTO";
            else if (Mode == (ControllerMode.ManualFullSpeed | ControllerMode.NotAcknowledged))
                request = "MANF";
            else
            {
                Logging.Log.Msg(Logging.Log.Severity.DebugInfo, GetType().ToString() + "::AcknowledgeModeChange(): No need to acknowledge mode '" + Mode.ToString() + "'");
                return E_FAIL;
            }
            uint hr = RCP.Set(Url, "Ack", request, out result);
            return hr;
        }

        /// <summary>
        /// Speed ratio in percent. Must be an interger betwwen 1 and 100
        /// </summary>
        public int SpeedRatio
        {
            // Parses the whole reply as an integer, so a reply that is not plain digits,
            // optionally surrounded by whitespace, throws FormatException.
            get
            {
                string result;
                RCP.Get(Url, "SpeedAdjust", "", out result);
                return int.Parse(result);
            }
            // Sends "-Value n", for example "-Value 50", as given; the reply and its code are not
            // used.
            set
            {
                string result;
                RCP.Set(Url, "SpeedAdjust", "-Value " + value.ToString(), out result);
            }
        }
        /// <summary>
        /// Speed ratio changed event
        /// </summary>
        public event Handler<Controller, int> SpeedRatioChanged
        {
            // The current ratio is queried before anything is registered, and every new handler,
            // the first included, is then called with it, unlike StateChanged, where the first
            // handler gets no immediate call. If that query throws, the handler is not registered.
            add
            {
                int speedRatio = SpeedRatio;
                if (_speedRatioChanged == null || _speedRatioChanged.GetInvocationList().Length < 1)
                {
                    _speedRatioChanged += value;
                    _subscriptionSpeedRatio = new RobEventSubscription(Url, "SpeedAdjust", "", SpeedRatioChangedHandler);
                    RCP.Subscribe(_subscriptionSpeedRatio);
                }
                else
                    _speedRatioChanged += value;
                value(this, speedRatio);
            }
            remove
            {
                _speedRatioChanged -= value;
                if (_speedRatioChanged == null || _speedRatioChanged.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_subscriptionSpeedRatio);
                    _subscriptionSpeedRatio = null;
                }
            }
        }
        private RobEventSubscription _subscriptionSpeedRatio;
        private event Handler<Controller, int> _speedRatioChanged;
        /// <summary>
        /// The event data is parsed as a plain integer, and handlers run as one multicast call, so
        /// a parse error or a handler's exception propagates out of this callback and stops the
        /// remaining handlers.
        /// </summary>
        private void SpeedRatioChangedHandler(RobotEventData data)
        {
            int speedRatio = int.Parse(data.Data);
            if (_speedRatioChanged != null)
                _speedRatioChanged(this, speedRatio);
        }


        /// <summary>
        /// Translates a path to a path with expanded system variable
        /// </summary>
        /// <param name="path">The path to translate</param>
        /// <returns>Translated path</returns>
        public string TranslatePath(string path)
        {
            // Delegates to the file helper; first use creates it and queries the RobAPIPwd
            // credentials.
            return FileSystem.TranslatePath(path);
        }


        /// <summary>
        /// Restart the controller
        /// </summary>
        /// <param name="mode">Restart mode</param>
        /// <returns>S_OK as DWORD on success. Otherwise an error code.</returns>
        public uint ResetController(RestartMode mode)
        {
            // Maps each of the seven restart modes to the word sent to the Restart resource; for
            // example WarmStart sends WARM. Any other enum value throws before anything is sent.
            // The controller's code is returned unchanged.
            string value;
            switch (mode)
            {
                case RestartMode.BStart: value = "B_START"; break;
                case RestartMode.ColdStart: value = "COLD"; break;
                case RestartMode.IStart: value = "I_START"; break;
                case RestartMode.PStart: value = "P_START"; break;
                case RestartMode.SStart: value = "S_START"; break;
                case RestartMode.WarmStart: value = "WARM"; break;
                case RestartMode.XStart: value = "X_START"; break;
                default:
                    throw new System.Exception(GetType().ToString() + "::ResetController(mode=" + mode.ToString() + ") unknown mode");
            }
            string result;
            uint hr = RCP.Set(Url, "Restart", value, out result);
            return hr;
        }


        /// <summary>
        /// Acknowledge auto condition
        /// </summary>
        /// <param name="request">
        /// The accosiated AutoConditionRequest as <see cref="DRAVEVIO.Robotics.Paint.Controller.IRC5.AutoConditionRequest"/>
        /// </param>
        /// <param name="acknowlegde">
        /// The parameter to send to controller as <see cref="DRAVEVIO.Robotics.Paint.Controller.IRC5.AutoConditionAcknowledge"/>
        /// </param>
        /// <returns>
        /// S_OK as DWORD on success. Otherwise an error code.
        /// </returns>
        public uint AcknowledgeAutoCondition(AutoConditionRequest request, AutoConditionAcknowledge acknowlegde)
        {
            // Builds the acknowledge word and the request's ID; for example Keep for ID 5 gives
            // "-AutoCondAck Keep -ID 5". An unknown acknowledge value throws before anything is
            // sent, and the controller's code is returned.
            StringBuilder sb = new StringBuilder();
            sb.Append("-AutoCondAck ");
            string result;
            switch (acknowlegde)
            {
                case AutoConditionAcknowledge.Reset: sb.Append("Reset"); break;
                case AutoConditionAcknowledge.Keep: sb.Append("Keep"); break;
                default:
                    throw new System.Exception(GetType().ToString() + "::AcknowledgeAutoCondition(...): Unknown AutoConditionAcknowledge");
            }
            sb.Append(" -ID ");
            sb.Append(request.ID.ToString());
            uint hr = RCP.Set(Url, "AutoCondAck", sb.ToString(), out result);
            return hr;
        }

        /// <summary>
        /// Get the controller's LAN information
        /// </summary>
        /// <param name="IPAddress">Controller's IP address in dot syntax</param>
        /// <param name="Subnetmask">Controller's Subnetmask in dot syntax</param>
        /// <param name="Gateway">Controller's Gateway in dot syntax</param>
        /// <param name="Mac">Controller's Mac address in colon syntax</param>
        public void GetLANAdapterInfo(out string IPAddress, out string Subnetmask, out string Gateway, out string Mac)
        {
            // All four outputs start empty and stay empty when the query throws or the reply does
            // not match the expected layout.
            IPAddress = "";
            Subnetmask = "";
            Gateway = "";
            Mac = "";

            string Info;

            try
            {
                RCP.Get(Url, "LANAdaptorInfo", "", out Info);
            }
            catch
            {
                Info = "";
            }

            try
            {
                // Expects -Address, -Submask, -Gateway and -Mac in that order, separated by
                // whitespace, ignoring case; the MAC group accepts hex digits and colons. The
                // pattern is matched once for each output.
                Regex sr = new Regex(@"-Address[\s]+(?<IPAddress>[.\d]+)[\s]+-Submask[\s]+(?<Submask>[.\d]+)[\s]+-Gateway[\s]+(?<Gateway>[.\d]+)[\s]+-Mac[\s]+(?<Mac>[:abcdef\d]+)", RegexOptions.IgnoreCase);
                IPAddress = sr.Match(Info).Groups["IPAddress"].Value;
                Subnetmask = sr.Match(Info).Groups["Submask"].Value;
                Gateway = sr.Match(Info).Groups["Gateway"].Value;
                Mac = sr.Match(Info).Groups["Mac"].Value;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends the quoted target path to the Backup resource. The reply and code are not used, so
        /// this method reports nothing about the outcome; GetBackupState and BackupEvent report
        /// progress and results.
        /// </summary>
        public void Backup(string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-Path \"");
            sb.Append(path);
            sb.Append("\"");
            string result;
            RCP.Set(Url, "Backup", sb.ToString(), out result);
        }

        /// <summary>
        /// Builds the arguments from the enums' integer values, with the flag as 1 or 0; for
        /// example path /bck with include 3, ignore 0 and deleteDirectory true gives -Path "/bck"
        /// -Include 3 -Ignore 0 -DeleteDir 1. The controller's code is returned.
        /// </summary>
        public uint Restore(string path, RestoreInclude include, RestoreIgnoreMismatch ignore, bool deleteDirectory)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-Path \"");
            sb.Append(path);
            sb.Append("\"");

            sb.Append(" -Include ");
            sb.Append(((int)include).ToString());

            sb.Append(" -Ignore ");
            sb.Append(((int)ignore).ToString());

            sb.Append(" -DeleteDir ");
            if (deleteDirectory)
                sb.Append("1");
            else
                sb.Append("0");

            string result;
            return RCP.Set(Url, "Restore", sb.ToString(), out result, 600000);
        }

        public BackupState GetBackupState()
        {
            string result;
            RCP.Get(Url, "GetBackupState", "", out result);
            return UnpackBackupState(result);
        }

        /// <summary>
        /// Only None and InProgress are recognised; a reply without -BackupState, or with any other
        /// word, throws RapFormatException carrying the reply.
        /// </summary>
        private BackupState UnpackBackupState(string value)
        {
            Match m = Regex.Match(value, @"-BackupState (?<State>[\w]+)");
            if (!m.Success)
                throw new RapFormatException(GetType().ToString() + "::UnpackBackupState(value='" + value + "'): no regex match", ExceptionType.Format, value);
            switch (m.Groups["State"].Value)
            {
                case "None":
                    return BackupState.None;
                case "InProgress":
                    return BackupState.InProgress;
            }
            throw new RapFormatException(GetType().ToString() + "::UnpackBackupState(value='" + value + "'): unknown state", ExceptionType.Format, value);
        }

        /// <summary>
        /// Subscribes to BackupSub on Url with a trailing slash appended, unlike the other
        /// subscriptions here. New handlers get no immediate call, because no backup result is
        /// cached.
        /// </summary>
        public event Handler<Controller, BackupResult> BackupEvent
        {
            add
            {
                if (_backupEvent == null || _backupEvent.GetInvocationList().Length < 1)
                {
                    _backupEvent += value;
                    _subscriptionBackupState = new RobEventSubscription(Url + "/", "BackupSub", "", _ControllerBackupEvent);
                    RCP.Subscribe(_subscriptionBackupState);
                }
                else
                    _backupEvent += value;
            }
            remove
            {
                _backupEvent -= value;
                if (_backupEvent == null || _backupEvent.GetInvocationList().Length < 1)
                {
                    if (_subscriptionBackupState != null)
                    {
                        RCP.Unsubscribe(_subscriptionBackupState);
                        _subscriptionBackupState.Clear();
                        _subscriptionBackupState = null;
                    }
                }
            }
        }

        private RobEventSubscription _subscriptionBackupState;
        private event Handler<Controller, BackupResult> _backupEvent;
        /// <summary>
        /// An event that fails to unpack is logged and no handler runs; otherwise each handler is
        /// called separately over a snapshot of the list, and its exceptions are logged.
        /// </summary>
        private void _ControllerBackupEvent(RobotEventData data)
        {
            try
            {
                BackupResult backupResult = UnpackBackupEvent(data.Data);
                Handler<Controller, BackupResult> handler = _backupEvent;
                if (handler != null)
                    foreach (Delegate d in handler.GetInvocationList())
                    {
                        try
                        {
                            (d as Handler<Controller, BackupResult>)(this, backupResult);
                        }
                        catch (Exception x)
                        {
                            Logging.Log.Exception(x);
                        }
                    }
            }
            catch (Exception x)
            {
                Logging.Log.Exception(x);
            }
        }
        private BackupResult UnpackBackupEvent(string value)
        {
            // The state word must be followed by -SeqNo and a number; for example "-BackupEvent
            // Finished -SeqNo 3" gives Finished, and a state other than Finished or Error throws.
            Match m = Regex.Match(value, @"-BackupEvent (?<State>[\w]+) -SeqNo \d+");
            if (!m.Success)
                throw new RapFormatException(GetType().ToString() + "::UnpackBackupEvent(value='" + value + "'): no regex match", ExceptionType.Format, value);
            switch (m.Groups["State"].Value)
            {
                case "Finished":
                    return BackupResult.Finished;
                case "Error":
                    return BackupResult.Error;
            }
            throw new RapFormatException(GetType().ToString() + "::UnpackBackupEvent(value='" + value + "'): unknown state", ExceptionType.Format, value);
        }


        #region RMMP

        /// <summary>
        /// Follows the pattern of subscribing on the first add and unsubscribing on the last
        /// remove, using the RMMPRequest resource; handlers get no immediate call.
        /// </summary>
        public event Handler<Controller, RemoteRequest> OnRemoteRequest
        {
            add
            {
                if (_remoteRequest == null || _remoteRequest.GetInvocationList().Length < 1)
                {
                    _remoteRequest += value;
                    _subscriptionRemoteRequest = new RobEventSubscription(Url, "RMMPRequest", "", _MasterRequestPendingHandler);
                    RCP.Subscribe(_subscriptionRemoteRequest);
                }
                else
                    _remoteRequest += value;
            }
            remove
            {
                _remoteRequest -= value;

                if (_remoteRequest == null || _remoteRequest.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_subscriptionRemoteRequest);
                    _subscriptionRemoteRequest = null;
                }
            }
        }
        private RobEventSubscription _subscriptionRemoteRequest;
        private event Handler<Controller, RemoteRequest> _remoteRequest;
        /// <summary>
        /// Two reply shapes are tried in order. A cancel, for example "-Uid 7 -Req cancel -Count
        /// -1", has no app, loc or alias fields and produces a request with empty texts, that Uid
        /// and Privileges.None. Text matching neither shape is logged and not relayed. Handlers run
        /// as one multicast call.
        /// </summary>
        private void _MasterRequestPendingHandler(RobotEventData data)
        {
            Match m = Regex.Match(data.Data, @"-Uid (?<Uid>[\d]+) -Req cancel -Count (?<Count>[+-]?[\d]+)");
            if (m.Success)
            {
                RemoteRequest request = new RemoteRequest(string.Empty, string.Empty, string.Empty, int.Parse(m.Groups["Uid"].Value), Privileges.None);
                if (_remoteRequest != null)
                    _remoteRequest(this, request);
                return;
            }
            // For example -Uid 7 -Req modify -app "Tool" -loc "Bench 2" -alias "Op" -Count 1 gives
            // a Modify request from user 7 with alias Op, location Bench 2 and application Tool.
            // Request words other than modify and execute return without raising the event.
            m = Regex.Match(data.Data, @"-Uid (?<Uid>[\d]+) -Req (?<Req>[\w]+) -app ""(?<app>[\w \d.]*)"" -loc ""(?<loc>[-\w\d. ]+)"" -alias ""(?<alias>[\w \d.]+)"" -Count (?<Count>[+-]?[\d]+)");
            if (m.Success)
            {
                Privileges privileges;
                switch (m.Groups["Req"].Value)
                {
                    case "modify": privileges = Privileges.Modify; break;
                    case "execute": privileges = Privileges.Execute; break;
                    default:
                        return;
                }
                RemoteRequest request = new RemoteRequest(m.Groups["alias"].Value, m.Groups["loc"].Value, m.Groups["app"].Value, int.Parse(m.Groups["Uid"].Value), privileges);
                if (_remoteRequest != null)
                    _remoteRequest(this, request);
                return;
            }
            Logging.Log.Msg(Logging.Log.Severity.Warning, GetType().ToString() + "::_MasterRequestPendingHandler(data='" + data.ToString() + "'): No regex match");
        }

        /// <summary>
        /// Changes the passed request's privileges to None, then sends it through GrantRequest,
        /// which turns None into the deny command; the caller's object keeps the changed value
        /// afterwards.
        /// </summary>
        public uint DenyRequest(RemoteRequest request)
        {
            request.Privileges = Privileges.None;
            return GrantRequest(request);
        }

        /// <summary>
        /// Sends "-Uid n -Cmd word" to RMMPCmdResp, the word chosen from request.Privileges; for
        /// example user 7 with Modify sends "-Uid 7 -Cmd accept_mod". Any privilege value other
        /// than Execute, Modify or None throws before sending.
        /// </summary>
        public uint GrantRequest(RemoteRequest request)
        {
            string result;
            StringBuilder sb = new StringBuilder();
            sb.Append("-Uid ");
            sb.Append(request.UserID);
            sb.Append(" -Cmd ");
            switch (request.Privileges)
            {
                case Privileges.Execute:
                    sb.Append("accept_exec");
                    break;
                case Privileges.Modify:
                    sb.Append("accept_mod");
                    break;
                case Privileges.None:
                    sb.Append("deny");
                    break;
                default:
                    throw new System.Exception("Not implemented");
            }
            return RCP.Set(Url, "RMMPCmdResp", sb.ToString(), out result);
        }

        /// <summary>
        /// Subscribes to RMMPStateUid, the same resource that ManualModePrivilegesChanged uses, but
        /// with its own subscription object and handler list.
        /// </summary>
        public event Handler<Controller, RemoteRequest> OnRemoteState
        {
            add
            {
                if (_remoteState == null || _remoteState.GetInvocationList().Length < 1)
                {
                    _remoteState += value;
                    _subscriptionRemoteState = new RobEventSubscription(Url, "RMMPStateUid", "", _RequestStateChangedHandler);
                    RCP.Subscribe(_subscriptionRemoteState);
                }
                else
                    _remoteState += value;
            }
            remove
            {
                _remoteState -= value;
                if (_remoteState == null || _remoteState.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_subscriptionRemoteState);
                    _subscriptionRemoteState = null;
                }
            }
        }
        private RobEventSubscription _subscriptionRemoteState;
        private event Handler<Controller, RemoteRequest> _remoteState;
        /// <summary>
        /// Uses the Uid when the reply has one, otherwise 0. States none, mod and exe become None,
        /// Modify and Execute and are relayed. pend_mod, any other state, and a reply matching
        /// neither pattern, whose State group is then empty, return without raising the event.
        /// </summary>
        private void _RequestStateChangedHandler(RobotEventData data)
        {
            Match m;
            int uid = 0;
            m = Regex.Match(data.Data, @"-State (?<State>[\w]+) -Uid (?<Uid>[\d]+)");
            if (m.Success)
            {
                uid = int.Parse(m.Groups["Uid"].Value);
            }
            else
            {
                m = Regex.Match(data.Data, @"-State (?<State>[\w]+)");
                if (!m.Success)
                    Logging.Log.Msg(Logging.Log.Severity.Warning, GetType().ToString() + "::_RequestStateChangedHandler(data='" + data.ToString() + "'): No regex match");
            }
            Privileges privileges;
            switch (m.Groups["State"].Value)
            {
                case "none":
                    privileges = Privileges.None;
                    break;
                case "mod":
                    privileges = Privileges.Modify;
                    break;
                case "exe":
                    privileges = Privileges.Execute;
                    break;
                case "pend_mod":
                    return;
                default:
                    return;
            }
            RemoteRequest request = new RemoteRequest(string.Empty, string.Empty, string.Empty, uid, privileges);
            if (_remoteState != null)
                _remoteState(this, request);
        }

        /// <summary>
        /// Starts saving diagnostics to the quoted path and treats S_OK or zero as success;
        /// GetDiagnosticsInfoStatusFinished reads the status of the same resource.
        /// </summary>
        public bool SaveSystemDiagnostics(string path)
        {
            uint hr;
            string result;
            StringBuilder sb = new StringBuilder();
            sb.Append("-Path \"");
            sb.Append(path);
            sb.Append("\"");
            hr = RCP.Set(Url, "SystemDiagnostics", sb.ToString(), out result);
            return hr == S_OK || hr == 0;
        }
        /// <summary>
        /// Returns false only while the -pstatus value equals the pending code; any other status,
        /// or a reply without the -pstatus prefix, counts as finished. uint.Parse throws when the
        /// text after the prefix is not a plain number.
        /// </summary>
        public bool GetDiagnosticsInfoStatusFinished()
        {
            string result;
            RCP.Get(Url, "SystemDiagnostics", "", out result);
            if (result.StartsWith("-pstatus ", StringComparison.OrdinalIgnoreCase))
            {
                uint pstatus = uint.Parse(result.Substring("-pstatus ".Length));
                return pstatus != RobReturnCodes.SYS_CTRL_S_PENDING;
            }
            return true;
        }
        #endregion

        public override string ToString()
        {
            return Host;
        }

        /// <summary>
        /// Searches each option's Description for the text as a case-insensitive substring,
        /// recursing into Children, and returns on the first hit; for example "weld" matches a
        /// Description of "Spot Weld Interface".
        /// </summary>
        public static bool HasOption(Option[] options, string text)
        {
            foreach (Option option in options)
            {
                if (option.Description.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1)
                    return true;
                if (option.Children != null && option.Children.Length > 0 && Controller.HasOption(option.Children, text))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sends -Req execute or -Req modify to RMMPRequest; None or any other privilege value
        /// returns E_FAIL without sending.
        /// </summary>
        public uint RequestManualModePrivileges(Privileges privileges)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-Req ");
            string result;
            switch (privileges)
            {
                case Privileges.Execute:
                    sb.Append("execute");
                    break;
                case Privileges.Modify:
                    sb.Append("modify");
                    break;
                default:
                    return E_FAIL;
            }
            return RCP.Set(Url, "RMMPRequest", sb.ToString(), out result);
        }

        /// <summary>
        /// Sends an empty argument to RMMPCancel and returns the controller's code.
        /// </summary>
        public uint CancelManualModePrivileges()
        {
            string result;
            return RCP.Set(Url, "RMMPCancel", "", out result);
        }

        /// <summary>
        /// Reports only privileges held by this connection's CID; see UnpackManualModePrivileges.
        /// </summary>
        public Privileges GetManualModePrivileges()
        {
            string result;
            RCP.Get(Url, "RMMPState", "", out result);
            return UnpackManualModePrivileges(result);
        }

        /// <summary>
        /// Here the handler joins after the subscription is created, in both cases. The
        /// subscription uses RMMPStateUid, with a subscription object separate from
        /// OnRemoteState's.
        /// </summary>
        public event Handler<Controller, Privileges> ManualModePrivilegesChanged
        {
            add
            {
                if (_manualModePrivilegesChanged == null || _manualModePrivilegesChanged.GetInvocationList().Length < 1)
                {
                    _subscriptionManualModePrivileges = new RobEventSubscription(Url, "RMMPStateUid", "", _ManualModePrivilegesChanged);
                    RCP.Subscribe(_subscriptionManualModePrivileges);
                }
                _manualModePrivilegesChanged += value;
            }
            remove
            {
                _manualModePrivilegesChanged -= value;
                if (_manualModePrivilegesChanged == null || _manualModePrivilegesChanged.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_subscriptionManualModePrivileges);
                    _subscriptionManualModePrivileges = null;
                }
            }
        }
        private RobEventSubscription _subscriptionManualModePrivileges;
        private event Handler<Controller, Privileges> _manualModePrivilegesChanged;
        /// <summary>
        /// Unmatched text is mapped to None rather than thrown; handlers run as one multicast call,
        /// so one handler's exception stops the rest.
        /// </summary>
        private void _ManualModePrivilegesChanged(RobotEventData data)
        {
            Privileges privileges = UnpackManualModePrivileges(data.Data);
            if (_manualModePrivilegesChanged != null)
                _manualModePrivilegesChanged(this, privileges);
        }

        /// <summary>
        /// Tries "-State s -Uid n" first, then "-State s" alone with uid 0. mod and exe give Modify
        /// or Execute only when the Uid equals RCP.CID; for example "-State exe -Uid 12" gives
        /// Execute with CID 12 but None with CID 13. Held by another connection, pending, none and
        /// unknown states all give None, and unknown states are also logged.
        /// </summary>
        private Privileges UnpackManualModePrivileges(string data)
        {
            Match m;
            uint uid = 0;
            m = Regex.Match(data, @"-State (?<State>[\d\D]+) -Uid (?<Uid>[\d]+)");
            if (!m.Success)
                m = Regex.Match(data, @"-State (?<State>[\d\D]+)");
            else
                uid = uint.Parse(m.Groups["Uid"].Value);
            if (!m.Success)
            {
                Logging.Log.Msg(Logging.Log.Severity.Warning, GetType().ToString() + "::UnpackManualModePrivileges(data='" + data + "') Unknown data format");
                return Privileges.None;
            }
            Privileges privileges = Privileges.None;
            switch (m.Groups["State"].Value)
            {
                case "none":
                case "pend_mod":
                case "pend_exe":
                    break;
                case "mod":
                    if (uid == RCP.CID)
                        privileges = Privileges.Modify;
                    break;
                case "exe":
                    if (uid == RCP.CID)
                        privileges = Privileges.Execute;
                    break;
                default:
                    Logging.Log.Msg(Logging.Log.Severity.Warning, GetType().ToString() + "::UnpackManualModePrivileges(data='" + data + "') Unknown State");
                    break;
            }
            return privileges;
        }
        /// <summary>
        /// Parses the UASUsers reply as XML and returns the name of each /UserList/User element
        /// whose enabled attribute is "true" in any letter case; elements missing either attribute
        /// are skipped. LoadXml throws when the reply is not XML.
        /// </summary>
        public string[] Users
        {
            get
            {
                string result;
                RCP.Get(Url, "UASUsers", "", out result);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result);
                List<string> users = new List<string>();
                foreach (XmlNode node in doc.SelectNodes("/UserList/User"))
                {
                    XmlElement element = node as XmlElement;
                    if (element != null && element.HasAttribute("name") && element.HasAttribute("enabled") && element.GetAttribute("enabled").Equals("true", StringComparison.OrdinalIgnoreCase))
                        users.Add(element.GetAttribute("name"));
                }
                return users.ToArray();
            }
        }

        /// <summary>
        /// The reply is tab-separated: a "-noelts n" header and then one field per device. At most
        /// the smaller of n and the number of following fields is parsed, so "-noelts 3" with two
        /// fields parses two. Each entry has its own try, so a bad one is logged and skipped, and
        /// the list is sorted with StorageDevice's own ordering. A reply without the header gives
        /// an empty array.
        /// </summary>
        public StorageDevice[] StorageDevices
        {
            get
            {
                string result;
                List<StorageDevice> lst = new List<StorageDevice>();
                RCP.Get(Url, "StorageDevice", "", out result);
                string[] strdev = result.Split(new char[] { '\t' });
                if (!strdev[0].StartsWith("-noelts"))
                    return new StorageDevice[0];
                int noelts = int.Parse(strdev[0].Substring("-noelts".Length).Trim(new char[] { ' ' }));
                for (int i = 0; i < System.Math.Min(noelts, strdev.Length - 1); i++)
                {
                    try
                    {
                        lst.Add(new StorageDevice(strdev[i + 1]));
                    }
                    catch (Exception x)
                    {
                        Logging.Log.Exception(x);
                    }
                }
                lst.Sort();
                return lst.ToArray();
            }
        }

        /// <summary>
        /// Logs on through UAS with the default user's name and password; Create uses the returned
        /// code to set Initialized.
        /// </summary>
        internal uint LoginDefaultUserAsLocal()
        {
            UAS.User defaultUser = IRC5.UAS.User.DefaultUser;
            return UAS.LogonAsLocal(defaultUser.Name, defaultUser.Password);
        }
        /// <summary>
        /// Returns RCP.Connect's result; exceptions propagate unchanged.
        /// </summary>
        internal bool Connect()
        {
            try
            {
                return RCP.Connect();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Asks about the option by its quoted name; the Get return code is not used, and the reply
        /// alone decides the result.
        /// </summary>
        public bool IsOptionPresent(string option)
        {
            string result;
            string request = string.Format("-Option \"{0}\"", option);
            RCP.Get(Url, "IsOptionPresent", request, out result);
            return UnpackIsOptionPresent(result);
        }
        /// <summary>
        /// True only when the text after -OptionPresent parses as an integer greater than zero; for
        /// example "-OptionPresent 1" gives true and "-OptionPresent 0" gives false. An unmatched
        /// reply or a non-numeric value is logged and gives false.
        /// </summary>
        private bool UnpackIsOptionPresent(string data)
        {
            Match m = Regex.Match(data, @"-OptionPresent (?<option>[\d\D]+)");
            if (!m.Success)
            {
                Logging.Log.Msg(Logging.Log.Severity.Warning, GetType().ToString() + "::UnpackRobAPIPwd(data='" + data + "') Unknown data format");
                return false;
            }
            int output = 0;
            try
            {
                output = int.Parse(m.Groups["option"].Value);
            }
            catch (Exception x)
            {
                Logging.Log.Exception(x);
                return false;
            }
            return output > 0;
        }

        /// <summary>
        /// Subscribes to SysEnergyStateSub on the first add and unsubscribes after the last remove.
        /// Handlers get no immediate call; GetSysEnergyState returns the current value.
        /// </summary>
        public event Handler<RobSysEnergyState> EnergyStateChanged
        {
            add
            {
                if (_energyState == null || _energyState.GetInvocationList().Length < 1)
                {
                    _energyState += value;
                    _eventSubscriptionEnergyState = new RobEventSubscription(Url, "SysEnergyStateSub", string.Empty, EnergyStateChangedHandler);
                    _subscriptionInProgress = !RCP.Subscribe(_eventSubscriptionEnergyState);
                }
                else
                    _energyState += value;
            }
            remove
            {
                _energyState -= value;
                if (_energyState == null || _energyState.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_eventSubscriptionEnergyState);
                    _eventSubscriptionEnergyState = null;
                }
            }
        }

        public RobSysEnergyState GetSysEnergyState()
        {
            string result;
            RCP.Get(Url, "SysEnergyState", string.Empty, out result);
            return UnpackEnergyState(result);
        }

        /// <summary>
        /// An unrecognised reply makes UnpackEnergyState throw out of this callback before any
        /// handler runs.
        /// </summary>
        private void EnergyStateChangedHandler(RobotEventData data)
        {
            RobSysEnergyState state = UnpackEnergyState(data.Data);
            Handler<RobSysEnergyState> handler = _energyState;
            if (handler != null)
                handler(state);
        }
        /// <summary>
        /// Maps the word after -sysenergy to one of five states; for example "-sysenergy pausing"
        /// gives the pausing state. The group takes everything to the end of the text, so any
        /// trailing text makes the word unknown, and an unknown word or a missing prefix throws.
        /// </summary>
        private RobSysEnergyState UnpackEnergyState(string data)
        {
            Match m;
            m = Regex.Match(data, @"-sysenergy (?<sysenergy>[\d\D]+)");
            if (!m.Success)
            {
                Logging.Log.Msg(Logging.Log.Severity.Warning, GetType().ToString() + "::UnpackEnergyState(data='" + data + "') Unknown data format");
                throw new System.Exception("UnpackEnergyState failed");
            }
            string energy = string.Empty;
            try
            {
                energy = m.Groups["sysenergy"].Value;
            }
            catch (Exception x)
            {
                Logging.Log.Exception(x);
                throw;
            }
            switch (energy)
            {
                case "paused":
                    return RobSysEnergyState.RobSysEnergyStatePaused;
                case "notpaused":
                    return RobSysEnergyState.RobSysEnergyStateNotPaused;
                case "blocked":
                    return RobSysEnergyState.RobSysEnergyStateBlocked;
                case "resuming":
                    return RobSysEnergyState.RobSysEnergyStateResuming;
                case "pausing":
                    return RobSysEnergyState.RobSysEnergyStatePausing;
                default:
                    throw new System.Exception("Unknown sysenergy state!");
            }
        }

        /// <summary>
        /// Returns the name and password from the RobAPIPwd reply; a code other than S_OK or an
        /// unmatched reply gives the default pair, with both members null. The file helper's FTP
        /// credentials come from this call.
        /// </summary>
        public KeyValuePair<string, string> GetRobAPIPwd()
        {
            string result;
            uint hr = RCP.Get(Url, "RobAPIPwd", "", out result);
            if (hr == S_OK)
                return UnpackRobAPIPwd(result);

            return new KeyValuePair<string, string>();
        }
        private KeyValuePair<string, string> UnpackRobAPIPwd(string data)
        {
            // Matches only when all five fields appear in this order. name and pwd take word
            // characters only, possibly none, so any other character in either makes the pattern
            // fail and the default pair is returned. The three numeric fields must parse, or the
            // exception propagates.
            Match m = Regex.Match(data, @"-name (?<name>\w*) -pwd (?<pwd>\w*) -msgl (?<msgl>[\d\D]+) -psup (?<psup>[\d\D]+) -msgm (?<msgm>[\d\D]+)");
            if (!m.Success)
            {
                Logging.Log.Msg(Logging.Log.Severity.Warning, GetType().ToString() + "::UnpackRobAPIPwd() Unknown data format");
                return new KeyValuePair<string, string>();
            }
            string name = m.Groups["name"].Value;
            string password = m.Groups["pwd"].Value;
            int msgl = int.Parse(m.Groups["msgl"].Value);
            uint psup = uint.Parse(m.Groups["psup"].Value);
            int msgm = int.Parse(m.Groups["msgm"].Value);
            return new KeyValuePair<string, string>(name, password);
        }



    }
}
