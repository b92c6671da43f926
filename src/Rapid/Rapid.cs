/*
 * Wraps the RAPID domain of an IRC5 controller and sends text commands through the RCP client to
 * the controller URL plus "/RAPID". The task list, instruction types and data types are loaded
 * lazily on first access and cached in a list and in dictionaries keyed by lowercase name. Each
 * cache is loaded again only while it is still empty. Execution commands build an argument string
 * and send it as a "Start" or "Stop" set, and the stepping mode comes from the locally stored
 * ExecutionMode. The mastership and cycle events hold a controller subscription only while at
 * least one handler is attached, and they turn the raw event text into enum values before raising
 * them.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    public class Rapid : DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobotClient
    {
        /// <summary>
        /// Backing delegate for ExecutionModeChanged. Adding and removing handlers locks on this
        /// instance, but the ExecutionMode setter raises it without that lock.
        /// </summary>
        private Handler<Rapid, ExecutionMode> ExecutionModeChangedEvent;
        private Controller _controller;
        private ExecutionMode _executionMode;
        /// <summary>
        /// Cache for DefaultTask, filled on the first successful lookup.
        /// </summary>
        private Task _defaultTask;

        internal DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.FileSystemHelper FileSystem
        {
            get
            {
                return this.Controller.FileSystem;
            }
        }

        internal Controller Controller
        {
            get
            {
                return this._controller;
            }
        }


        /// <summary>
        ///     It will raise an event whenever the execution mode (stepping into, stepping over, stepping out, 
        ///     and stepping motion) is changed.
        /// </summary>
        /// <remarks>
        ///     The Execution mode describes how the step forward and step backward actions are performed.
        /// </remarks>
        public event Handler<Rapid, ExecutionMode> ExecutionModeChanged
        {
            add
            {
                lock (this)
                    this.ExecutionModeChangedEvent += value;
            }
            remove
            {
                lock (this)
                    this.ExecutionModeChangedEvent -= value;
            }
        }

        protected Dictionary<string, DataType> _dictData = new Dictionary<string, DataType>();
        protected Dictionary<string, InstructionType> _dictInstructions = new Dictionary<string, InstructionType>();
        protected List<string> _lstKeywords = new List<string>();
        /// <summary>
        /// Filled once by the Tasks getter, which locks on this list while it reads or fills it.
        /// </summary>
        private List<Task> _lstTasks = new List<Task>();

        /// <summary>
        /// The base client gets the RAPID URL and the controller's RCP. The mode starts as StepIn,
        /// so calling StepForward before any mode is set steps into routines.
        /// </summary>
        internal Rapid(Controller controller)
            : base(controller.Url + "/RAPID", controller.RCP)
        {
            this._controller = controller;
            this._executionMode = ExecutionMode.StepIn;
        }

        /// <summary>
        ///     The IRC5 default task.
        /// </summary>
        public Task DefaultTask
        {
            get
            {
                if (this._defaultTask == null)
                {
                    // Case-insensitive search for "T_ROB1". If no task matches, the cache stays
                    // null and the search runs again on the next read.
                    this._defaultTask = (from x in Tasks where x.Name.Equals("T_ROB1", StringComparison.OrdinalIgnoreCase) select x).FirstOrDefault();
                }
                return this._defaultTask;
            }
            private set
            {
                this._defaultTask = value;
            }
        }

        public virtual Dictionary<string, InstructionType> InstructionTypes
        {
            get
            {
                // An empty dictionary triggers a load. If the load finds nothing, it is tried
                // again on every access.
                if (_dictInstructions.Count == 0)
                    InitializeInstructions();
                return _dictInstructions;
            }
        }

        public List<string> Keywords
        {
            get
            {
                return _lstKeywords;
            }
        }

        public IList<Task> Tasks
        {
            get
            {
                lock (this._lstTasks)
                {
                    if (this._lstTasks.Count == 0)
                    {
                        // Each child entry's name is the text before its first ';'. For example,
                        // "T_ROB1;x" gives the task "T_ROB1". A null result leaves the list empty,
                        // so the next read asks the controller again.
                        String[] tasks = RCP.GetChildren(this.Url);
                        if (null == tasks)
                        {
                            return this._lstTasks.AsReadOnly();
                        }
                        foreach (String s in tasks)
                        {
                            this._lstTasks.Add(new Task(s.Substring(0, s.IndexOf(';')), this, RCP));
                        }
                    }
                    // The read-only wrapper stops callers from adding tasks, but it still shows
                    // the cached list underneath.
                    return this._lstTasks.AsReadOnly();
                }
            }
        }

        public ExecutionMode ExecutionMode
        {
            get
            {
                return this._executionMode;
            }
            set
            {
                // Assigning the current value again returns early, so no event is raised.
                if (this._executionMode == value)
                {
                    return;
                }
                this._executionMode = value;
                // The new mode is already stored. A subscriber exception is logged and swallowed,
                // so it does not reach the caller of the setter.
                try
                {
                    if (this.ExecutionModeChangedEvent != null)
                    {
                        this.ExecutionModeChangedEvent(this, this._executionMode);
                    }
                }
                catch (Exception ex)
                {
                    DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
                }
            }
        }

        public virtual Dictionary<string, DataType> DataTypes
        {
            get
            {
                if (_dictData.Count == 0)
                    InitializeData();
                return _dictData;
            }
        }



        private void InitializeRapid()
        {
            InitializeInstructions();
            InitializeData();
        }

        protected void InitializeInstructions()
        {
            // Any failure is logged. Entries added before the failure stay in the dictionary, so a
            // partly filled dictionary has a nonzero count and InstructionTypes will not reload
            // it.
            try
            {
                // Without an RCP client nothing is loaded, and the empty dictionary makes the next
                // access try again.
                if (RCP == null)
                    return;

                //InstructionType[] built-in, system
                List<Internal.RobSymbolBase> symInstructions = SearchSymbols(SymbolType.Routine);
                foreach (Internal.RobSymbolBase symInstruction in symInstructions)
                {
                    // Keys are lowercased and the first entry for a name wins. Built-in and system
                    // routines therefore take precedence over task instructions with the same
                    // name.
                    if (!_dictInstructions.ContainsKey(symInstruction.Name.ToLower()))
                        _dictInstructions.Add(symInstruction.Name.ToLower(), new InstructionType(this, symInstruction));
                }

                //InstructionType[] motion
                foreach (Task task in Tasks)
                {
                    // Only motion tasks contribute their instruction types.
                    if (task.Motion)
                    {
                        foreach (InstructionType instruction in task.GetInstructionTypes())
                        {
                            if (!_dictInstructions.ContainsKey(instruction.Name.ToLower()))
                                _dictInstructions.Add(instruction.Name.ToLower(), instruction);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
            }
        }

        protected void InitializeData()
        {
            try
            {
                if (RCP == null)
                    return;

                //DataType[] built-in, system
                List<Internal.RobSymbolBase> symDataTypes = SearchSymbols(SymbolType.Atomic | SymbolType.Record | SymbolType.Alias);
                // The three flags are combined into one search, so atomic, record and alias types
                // all arrive in a single result list.
                foreach (Internal.RobSymbolBase symDataType in symDataTypes)
                {
                    // Same first-wins rule as the instruction types, on lowercase names.
                    if (!_dictData.ContainsKey(symDataType.Name.ToLower()))
                        _dictData.Add(symDataType.Name.ToLower(), new DataType(this, symDataType));
                }
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
            }
        }

        /// <summary>
        /// Sends "-Output 15 -SymTyp n" to the search, where n is the integer value of the combined
        /// flags. The search is scoped to this RAPID URL.
        /// </summary>
        private List<Internal.RobSymbolBase> SearchSymbols(SymbolType types)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-Output 15");
            sb.Append(" -SymTyp ");
            sb.Append((int)types);
            return Internal.RobSymbolHelper.SearchSymbolsBody(this.RCP, this.Url, sb.ToString());
        }

        /// <summary>
        /// Same search as SearchSymbols, but limited with -URL to the given symbol and with a fixed
        /// symbol type of 8.
        /// </summary>
        internal List<Internal.RobSymbolBase> GetRecordComponents(string url)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-URL ");
            sb.Append(url);
            sb.Append(" -Output 15");
            sb.Append(" -SymTyp 8");
            return Internal.RobSymbolHelper.SearchSymbolsBody(this.RCP, this.Url, sb.ToString());
        }

        internal List<Internal.Parameter> GetParameters(string url)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-URL ");
            sb.Append(url);
            sb.Append(" -Output 15");
            sb.Append(" -SymTyp 128");
            // The generic symbol list is converted with ToTypedList into Parameter entries.
            return Internal.RobSymbolHelper.SearchSymbolsBody(this.RCP, this.Url, sb.ToString()).ToTypedList<Internal.Parameter>();
        }

        public string GetValue(string url)
        {
            uint status = 0;
            string values = string.Empty;
            
            // Normalizes the path. A leading slash is added, and the controller URL is prepended
            // unless the path already starts with it. For example, "RAPID/T_ROB1/m/x" becomes the
            // controller URL followed by "/RAPID/T_ROB1/m/x".
            if (!url.StartsWith("/"))
                url = "/" + url;
            if (!url.StartsWith(Controller.Url))
                url = Controller.Url + url;

            try
            {
                status = this.RCP.Get(url, "Value", "", out values);
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
            }

            // An exception or a non-OK status both give an empty string, which cannot be told
            // apart from an empty value.
            if (status == RobReturnCodes.SYS_CTRL_S_OK)
                return values;
            else
                return string.Empty;
        }

        /// <summary>
        /// Unlike GetValue, the controller URL is always prepended here, so url must be relative to
        /// the controller. The raw RCP status code is returned.
        /// </summary>
        public uint SetValue(string url, string value)
        {
            string temp = string.Empty;

            if (!url.StartsWith("/"))
                url = "/" + url;

			return this.RCP.Set(Controller.Url + url, "Value", value, out temp);
		}

        public Variable GetVariable(string name)
        {
            try
            {
                Variable tmp;
                // Tasks are searched in list order and the first match is returned. If nothing
                // matches, or an exception occurs, the result is null.
                foreach (Task task in this.Tasks)
                {
                    if ((tmp = task.GetVariable(name)) != null)
                        return tmp;
                }

                DRAVEVIO.Robotics.Paint.Logging.Log.Msg(Logging.Log.Severity.Information, "GetVariable(" + name + ") no such variable found. ");
                return null;
            }
            catch (Exception ex)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
                return null;
            }
        }

        public Task GetTask(string name)
        {
            foreach (Task task in this.Tasks)
            {
                // Case-insensitive name match. Returns null when no task matches.
                if (task.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return task;
            }
            return null;
        }

        public DataType GetDataType(string typeUrl)
        {
            // Asks the controller for the symbol properties of typeUrl, resolved against the
            // controller URL read from RCP. The result is not added to the DataTypes cache.
            Internal.RobSymbolBase symDataType = Internal.RobSymbolHelper.GetSymbolProperties(RCP, DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller.GetUrl(RCP) + "/RAPID", DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller.GetUrl(RCP) + "/" + typeUrl);
            return new DataType(this, symDataType);
        }

        #region Execution Management

        /// <summary>
        /// Continuous run: regain mode Enter, cycle left as it is, no stop condition. Returns the
        /// RCP status code.
        /// </summary>
        public uint Start()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-RegainMode ");
            sb.Append("Enter");
            sb.Append(" -ExecMode ");
            sb.Append("Continous");
            sb.Append(" -Cycle AsIs");
            sb.Append(" -Condition None");

            string tmp;
            return this.RCP.Set(this.Url, "Start", sb.ToString(), out tmp);
        }

        public uint Stop()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" -StopMode Stop");

            string tmp;
            return this.RCP.Set(this.Url, "Stop", sb.ToString(), out tmp);
        }

        /// <summary>
        /// Maps ExecutionMode to the controller's modes: StepIn to StepIn, StepOut to StepOutOf,
        /// StepOver to StepOver, and StepMotion to StepWise. Any other value throws before anything
        /// is sent. The command goes to the same "Start" attribute as Start.
        /// </summary>
        public uint StepForward()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-RegainMode ");
            sb.Append("Enter");
            sb.Append(" -ExecMode ");
            switch (this._executionMode)
            {
                case ExecutionMode.StepIn:
                    sb.Append("StepIn");
                    break;
                case ExecutionMode.StepOut:
                    sb.Append("StepOutOf");
                    break;
                case ExecutionMode.StepOver:
                    sb.Append("StepOver");
                    break;
                case ExecutionMode.StepMotion:
                    sb.Append("StepWise");
                    break;
                default:
                    throw new Exception("Unsupported argument - unknown execution mode set");
            }
            sb.Append(" -Cycle AsIs");
            sb.Append(" -Condition None");

            string tmp;
            return this.RCP.Set(this.Url, "Start", sb.ToString(), out tmp);
        }

        /// <summary>
        /// Always sends StepBack, whatever the current ExecutionMode is.
        /// </summary>
        public uint StepBackward()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("-RegainMode ");
            sb.Append("Enter");
            sb.Append(" -ExecMode ");
            sb.Append("StepBack");
            sb.Append(" -Cycle AsIs");
            sb.Append(" -Condition None");

            string tmp;
            return this.RCP.Set(this.Url, "Start", sb.ToString(), out tmp);
        }

        #endregion // Execution Management

        #region Mastership Management
        /// <summary>
        /// Request for master on the "RAPID" domain
        /// </summary>
        /// <returns>Returns 'true' if the request is successful</returns>
        public Boolean RequestMaster()
        {
            uint result;
            // Same request as the overload below, with the status code discarded.
            return DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller.RequestMaster(RCP, "RAPID", out result);
        }

        /// <summary>
        /// Request for master on the 'RAPID' domain
        /// </summary>
        /// <param name="result">The status code of the request</param>
        /// <returns>Returns 'true' if the request is succesful</returns>
        public Boolean RequestMaster(out uint result)
        {
            return DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller.RequestMaster(RCP, "RAPID", out result);
        }

        /// <summary>
        /// Backing delegate for MasterChanged, managed together with m_subscriptionMasterShip.
        /// </summary>
        private Handler<Rapid, Mastership> m_MasterChanged;
        /// <summary>
        /// Event that is sent when the 'RAPID' domain changes Mastership state
        /// </summary>
        public event Handler<Rapid, Mastership> MasterChanged
        {
            add
            {
                // The first handler creates a subscription to "CurrentMasterUid" for the RAPID
                // domain on the controller URL and registers it with RCP. Later handlers only join
                // the delegate. These accessors take no lock.
                if ((m_MasterChanged == null) || (m_MasterChanged.GetInvocationList().Length < 1))//if this is the first event subscriber
                {
                    m_MasterChanged += value;
                    m_subscriptionMasterShip = new DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobEventSubscription(this.Controller.Url, "CurrentMasterUid", "-Domain RAPID", new DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobotEventHandler(this.MasterChangedHandler));
                    RCP.Subscribe(m_subscriptionMasterShip);
                }
                else
                    m_MasterChanged += value;
            }
            remove
            {
                m_MasterChanged -= value;
                // When the last handler is removed, the subscription is cancelled and cleared, so
                // the next add subscribes again.
                if ((m_MasterChanged == null) || (m_MasterChanged.GetInvocationList().Length < 1))//if there is no more event suscribers
                {
                    RCP.Unsubscribe(m_subscriptionMasterShip);
                    m_subscriptionMasterShip = null;
                }
            }
        }
        private DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobEventSubscription m_subscriptionMasterShip;

        private void MasterChangedHandler(DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobotEventData data)
        {
            uint remoteUid = 0; // master ID of the "requester"
            // First tries the status-plus-Uid form. For example, "-Status HeldLocal -Uid 7" gives
            // Status "HeldLocal" and remoteUid 7. The fallback reads only the status, which then
            // takes the rest of the text, and remoteUid stays 0.
            Match localMatch = Regex.Match(data.Data, "-Status (?<Status>[\\D\\d]+) -Uid (?<Uid>\\d+)");
            if (!localMatch.Success)
                localMatch = Regex.Match(data.Data, "-Status (?<Status>[\\D\\d]+)");
            else
                remoteUid = uint.Parse(localMatch.Groups["Uid"].Value);

            if (!localMatch.Success)
            {
                DRAVEVIO.Robotics.Paint.Logging.Log.Msg(Logging.Log.Severity.Error, this.GetType().ToString() + "::MasterChangedHandler(data='" + data.Data + "')");
                return;
            }
            Mastership localMastership;
            // HeldLocal and HeldRemote are treated the same way. The reported Uid is compared with
            // this client's CID, so Local means this client holds mastership, whatever label the
            // controller sent. Without a Uid, the result is Local only when CID is 0.
            switch (localMatch.Groups["Status"].Value)
            {
                case "HeldLocal":
                    if (remoteUid == RCP.CID)
                        localMastership = Mastership.Local;
                    else
                        localMastership = Mastership.Remote;
                    break;
                case "HeldRemote":
                    if (remoteUid == RCP.CID)
                        localMastership = Mastership.Local;
                    else
                        localMastership = Mastership.Remote;
                    break;
                case "NoMaster":
                    localMastership = Mastership.None;
                    break;
                // An unknown status is logged and no event is raised.
                default:
                    DRAVEVIO.Robotics.Paint.Logging.Log.Msg(Logging.Log.Severity.Error, this.GetType().ToString() + "::MasterChangedHandler(data='" + data.Data + "'): Unknown status");
                    return;
            }
            if (m_MasterChanged != null)
                m_MasterChanged(this, localMastership);
        }

        /// <summary>
        /// Releases master-ship of the 'RAPID' domain
        /// </summary>
        /// <returns>The status code of the release</returns>
        public uint ReleaseMaster()
        {
            return DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller.ReleaseMaster(RCP, "RAPID");
        }

        /// <summary>
        /// Returns information about the controllers remote or local status
        /// </summary>
        public Boolean IsMaster
        {
            get
            {
                return DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller.IsMaster(RCP, "RAPID");
            }
        }

        /// <summary>
        /// The integer output of the controller query is discarded.
        /// </summary>
        public void GetCurrentMaster(out bool remote, out string application, out string location, out string alias)
        {
            int tmp;
            DRAVEVIO.Robotics.Paint.Controller.IRC5.Controller.GetCurrentMaster(RCP, "RAPID", out remote, out tmp, out application, out location, out alias);
        }
        #endregion // Mastership Management

        #region Miscellaneous

        /// <summary>
        /// Write-only. Sends the command to "HdTRCmd" and ignores the RCP status. An unknown value
        /// throws before anything is sent.
        /// </summary>
        public HoldToRunCommand HoldToRun
        {
            set
            {
                string CommandValue, tmp;
                switch (value)
                {
                    case HoldToRunCommand.Pressed:
                        CommandValue = "-cmd pressed";
                        break;
                    case HoldToRunCommand.Held:
                        CommandValue = "-cmd held";
                        break;
                    case HoldToRunCommand.Released:
                        CommandValue = "-cmd released";
                        break;
                    default:
                        throw new Exception(this.GetType().ToString() + "::HoldToRun{set}: unknown HoldToRun type");
                }
                RCP.Set(Url, "HdTRCmd", CommandValue, out tmp);
            }
        }

        public ExecutionCycle CycleMode
        {
            get
            {
                string value = string.Empty;
                try
                {
                    // The status code is not checked. An exception leaves value empty, which
                    // unpacks to Undefined.
                    RCP.Get(this.Url, "Cycle", "", out value);
                }
                catch (Exception ex)
                {
                    DRAVEVIO.Robotics.Paint.Logging.Log.Exception(ex);
                }
                return UnpackExecutionCycle(value);
            }
            set
            {
                string str;
                switch (value)
                {
                    case ExecutionCycle.Once:
                        {
                            str = "Once";
                            break;
                        }
                    case ExecutionCycle.Forever:
                        {
                            str = "Forever";
                            break;
                        }
                    default:
                        {
                            throw new Exception("Illegal ExecutionCycle: '" + value.ToString() + " '");
                        }
                }
                string tmp;
                // Only Once and Forever reach this call. The RCP status is ignored.
                RCP.Set(this.Url, "Cycle", str, out tmp);

            }
        }

        /// <summary>
        /// Text other than the named cases is taken to start with the 6-character "ccount" prefix,
        /// and the digits after it are cast to ExecutionCycle. For example, "ccount5" gives
        /// (ExecutionCycle)5. Shorter or non-numeric text throws from Substring or int.Parse.
        /// </summary>
        private ExecutionCycle UnpackExecutionCycle(string value)
        {
            switch (value)
            {
                case "Once":
                    return ExecutionCycle.Once;
                case "Forever":
                    return ExecutionCycle.Forever;
                case "":
                case "Undefined":
                    return ExecutionCycle.Undefined;
                default:
                    return (ExecutionCycle)int.Parse(value.Substring("ccount".Length));
            }
        }

        private Handler<Rapid, ExecutionCycle> m_ExecutionCycleChanged;
        public event Handler<Rapid, ExecutionCycle> ExecutionCycleChanged
        {
            add
            {
                // Same subscription pattern as MasterChanged, but it watches the "Cycle" attribute
                // of the RAPID URL.
                if ((m_ExecutionCycleChanged == null) || (m_ExecutionCycleChanged.GetInvocationList().Length < 1))//if this is the first event subscriber
                {
                    m_ExecutionCycleChanged += value;
                    m_subscriptionExecutionCycle = new DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobEventSubscription(Url, "Cycle", "", new DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobotEventHandler(ExecutionCycleChangedHandler));
                    RCP.Subscribe(m_subscriptionExecutionCycle);
                }
                else
                    m_ExecutionCycleChanged += value;
            }
            remove
            {
                m_ExecutionCycleChanged -= value;
                if ((m_ExecutionCycleChanged == null) || (m_ExecutionCycleChanged.GetInvocationList().Length < 1))//if there is no more event suscribers
                {
                    RCP.Unsubscribe(m_subscriptionExecutionCycle);
                    m_subscriptionExecutionCycle = null;
                }
            }
        }

        private DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobEventSubscription m_subscriptionExecutionCycle;
        private void ExecutionCycleChangedHandler(DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal.RobotEventData data)
        {
            // Event text is decoded with the same rules as the CycleMode getter.
            ExecutionCycle cycle = UnpackExecutionCycle(data.Data);
            if (m_ExecutionCycleChanged != null)
                m_ExecutionCycleChanged(this, cycle);
        }

        #endregion // Miscellaneous
    }
}
