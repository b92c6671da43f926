/*
 * Sends safety-related commands to a robot controller and turns the replies into typed results.
 * Each operation builds a text argument string and passes it, with a command name, to the
 * controller's RCP Get or Set call on the controller URL. It logs the raw reply, then either
 * returns the numeric return code or parses the reply into an enum or data object. Replies are
 * parsed with regular expressions, or by splitting on tabs and spaces and keying on dash-prefixed
 * tokens. Two events, one for the OP mode pin-code lock state and one for the safety mode status,
 * open a controller subscription when their first handler is added and close it when the last
 * handler goes. While a subscription is open, the matching getter returns the value cached by the
 * subscription callback instead of asking the controller.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Convert;
using System.Security.Cryptography;
using System.IO;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    /// <summary>
    /// Holds no connection of its own: every request goes through the Controller passed to the
    /// constructor, using its RCP object and its Url. The only state kept here is the two cached
    /// values and the two subscriptions that back the events.
    /// </summary>
    public class Safety
    {
        /// <summary>
        /// Local alias for the controller success code; every Get-based method compares its return
        /// value against this before parsing the reply.
        /// </summary>
        private const uint E_OK = RobReturnCodes.SYS_CTRL_S_OK;
        /// <summary>
        /// Return code for a user-rights rejection; only GetOPModePinCodeLockState treats it
        /// separately, giving a more specific exception message.
        /// </summary>
        private const uint SYS_CTRL_E_UAS_REJECT = RobReturnCodes.SYS_CTRL_E_UAS_REJECT;

        private Controller _controller;
        /// <summary>
        /// Last known safety mode. It is written both by a polling GetSafetyModeStatus call and by
        /// SafetyModeStatusChangedHandler, and it is read back unchanged while a subscription
        /// exists.
        /// </summary>
        private RobScorchSafetyMode _safetyMode;

        public Safety(Controller controller)
        {
            // The controller reference is stored without a null check, so a null controller only
            // fails later, on the first RCP call.
            _controller = controller;
        }

        internal uint SetLockOPModePinCode(uint pincode)
        {
            // The reply text is discarded; callers only see the return code.
            string result;
            return SetLockOPModePinCode(pincode, out result);
        }

        internal uint SetLockOPModePinCode(uint pincode, out string result)
        {
            result = string.Empty;

            // The pin code is formatted as a decimal unsigned number, so 1234 becomes "-pincode
            // 1234".
            string args = String.Format("-pincode {0}", pincode);
            Log.Msg(Log.Severity.VERBOSE, "LockOPModePinCode", args);

            // The return code is passed straight back to the caller; no exception is raised here
            // when the controller refuses.
            uint eRc = _controller.RCP.Set(_controller.Url, "LockOPModePinCode", args, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        internal uint SetUnlockOPModePinCode(uint pincode)
        {
            string result;
            return SetUnlockOPModePinCode(pincode, out result);
        }

        internal uint SetUnlockOPModePinCode(uint pincode, out string result)
        {
            result = string.Empty;

            // Same argument format as the lock call; only the command name differs.
            string args = String.Format("-pincode {0}", pincode);
            Log.Msg(Log.Severity.VERBOSE, "UnlockOPModePinCode", args);

            uint eRc = _controller.RCP.Set(_controller.Url, "UnlockOPModePinCode", args, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        internal RobOPModeLockState GetOPModePinCodeLockState()
        {
            // The cached value is trusted only while a subscription exists. Removing the last
            // event handler clears the subscription, so the code falls back to polling below.
            if (_subscriptionOPModePinCodeLockState != null)
            {
                // the state is available since a subscription is active
                return _robOPModeLockState;
            }
            
            Log.Msg(Log.Severity.VERBOSE, "OPModePinCodeLockState");
                                
            string result;
            // A polled reply is parsed but never written to _robOPModeLockState; only the
            // subscription callback updates that cache.
            uint eRc = _controller.RCP.Get(_controller.Url, "OPModePinCodeLockState", string.Empty, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            if (eRc == E_OK)
            {
                // On success the reply is parsed; a malformed reply yields Undefined rather than
                // an exception.
                return UnpackOPModePinCodeLockState(result);
            }
            else if (eRc == SYS_CTRL_E_UAS_REJECT)
            {
                // user has not OPMode rights
                throw new Exception(GetType().ToString() + "SYS_CTRL_E_UAS_REJECT: The operation was not allowed for the given user.");
            }
            else
            {
                // Any return code other than success or user rejection ends here, so callers must
                // be ready for a plain Exception on every non-success path.
                throw new Exception(GetType().ToString() + "GetOPModePinCodeLockState failed!");
            }
        }

        private RobOPModeLockState UnpackOPModePinCodeLockState(string result)
        {
            // The group captures everything after "-lockstate " up to the end of the line. For
            // example, "-lockstate locked" gives "locked", but "-lockstate locked x" gives "locked
            // x", which falls to the default case.
            Match m = Regex.Match(result, @"-lockstate (?<OPModeLockState>\w*.*)");

            if (!m.Success)
            {
                // no valid controller state
                return RobOPModeLockState.OPModeLockStateUndefined;
            }

            // Matching is exact and case-sensitive; any value other than the two literals maps to
            // Undefined.
            switch (m.Groups["OPModeLockState"].Value)
            {
                case "locked":
                    return RobOPModeLockState.OPModeLockStateLocked;

                case "unlocked":
                    return RobOPModeLockState.OPModeLockStateUnlocked;

                default:
                    return RobOPModeLockState.OPModeLockStateUndefined;
            }
        }

        /// <summary>
        /// Private backing delegate for the public event; the custom add and remove accessors below
        /// control when the controller subscription exists.
        /// </summary>
        private event Handler<Controller, RobOPModeLockState> _opModePinCodeLockStateChanged;
        /// <summary>
        /// Non-null exactly while at least one handler is attached. GetOPModePinCodeLockState uses
        /// this as the signal that the cache is current.
        /// </summary>
        private RobEventSubscription _subscriptionOPModePinCodeLockState;
        /// <summary>
        /// Starts as Undefined, so a getter call made after the first handler is added but before
        /// any callback arrives returns Undefined.
        /// </summary>
        private RobOPModeLockState _robOPModeLockState = RobOPModeLockState.OPModeLockStateUndefined;

        public event Handler<Controller, RobOPModeLockState> OPModePinCodeLockStateChanged
        {
            add
            {
                // A non-null delegate always has at least one entry in its invocation list, so in
                // practice this condition tests for no handlers yet.
                if (_opModePinCodeLockStateChanged == null || _opModePinCodeLockStateChanged.GetInvocationList().Length < 1)
                {
                    // The first handler is attached before the subscription is created, so a
                    // callback that fires right after Subscribe already has a target.
                    _opModePinCodeLockStateChanged += value;

                    _subscriptionOPModePinCodeLockState = new RobEventSubscription(
                        _controller.Url, "OPModePinCodeLockState", "", OPModePinCodeLockStateChangedHandler);

                    // The first subscriber does not get an immediate call here; it waits for the
                    // subscription to deliver a value.
                    _controller.RCP.Subscribe(_subscriptionOPModePinCodeLockState);
                }
                else
                {
                    // Later subscribers are called once right away with the current state. Since a
                    // subscription is active, that is the cached value, or Undefined if no
                    // callback has arrived yet.
                    _opModePinCodeLockStateChanged += value;

                    // execute the event exactly once on subscription (like the rapid subscription has nothing to give back)
                    value(_controller, GetOPModePinCodeLockState());
                }
            }

            remove
            {
                // Removing a handler that was never added leaves the delegate unchanged. It still
                // tears down the subscription if no handlers remain.
                _opModePinCodeLockStateChanged -= value;

                if (_opModePinCodeLockStateChanged == null || _opModePinCodeLockStateChanged.GetInvocationList().Length < 1)
                {
                    // Unsubscribe runs whenever the list ends up empty, and clearing the field
                    // makes the getter poll the controller again.
                    _controller.RCP.Unsubscribe(_subscriptionOPModePinCodeLockState);
                    _subscriptionOPModePinCodeLockState = null;
                }
            }
        }

        /// <summary>
        /// Callback for the lock-state subscription: it parses the pushed data, caches it, then
        /// notifies handlers. Any exception is logged and rethrown to the caller of the callback,
        /// unlike the safety-mode handler, which swallows it.
        /// </summary>
        private void OPModePinCodeLockStateChangedHandler(RobotEventData data)
        {
            try
            {
                _robOPModeLockState = UnpackOPModePinCodeLockState(data.Data);
                FireOPModePinCodeLockStateChanged(_robOPModeLockState);
            }
            catch (Exception ex) { Log.Exception(ex); throw; }
        }

        private void FireOPModePinCodeLockStateChanged(RobOPModeLockState state)
        {
            Log.Msg(Log.Severity.VERBOSE, "FireOPModePinCodeLockStateChanged", state.ToString());

            // The null check covers the case where the last handler was removed while a callback
            // was already on its way.
            if (_opModePinCodeLockStateChanged != null)
            {
                Log.Msg(Log.Severity.VERBOSE, "FireOPModePinCodeLockStateChanged", "FireEvent!");
                // Handlers run synchronously on whichever thread delivers the subscription
                // callback.
                _opModePinCodeLockStateChanged(_controller, state);
            }
        }

        /// <summary>
        /// The one-argument form drops the reply text and returns only the code.
        /// </summary>
        internal uint SetOPMode(string controllerMode)
        {
            string result = string.Empty;
            return SetOPMode(controllerMode, out result);
        }

        internal uint SetOPMode(string controllerMode, out string result)
        {
            result = string.Empty;
            string args = string.Empty;

            // Maps the three accepted mode names to the controller tokens. Matching is exact and
            // case-sensitive; any other string leaves args empty, and the command is still sent
            // with that empty argument.
            switch (controllerMode)
            {
                case "Automatic":
                    args = "-opmode auto";
                    break;

                case "Manual":
                    args = "-opmode manr";
                    break;

                case "ManualFullSpeed":
                    args = "-opmode manf";
                    break;
            }

            Log.Msg(Log.Severity.VERBOSE, "OPMode", args);

            // The return code is passed back unchanged; no check is made here on whether the mode
            // switch was accepted.
            uint eRc = _controller.RCP.Set(_controller.Url, "OPMode", args, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }


        internal uint SetMotorsOnStateUsingKeyLess()
        {
            string result = string.Empty;
            return SetMotorsOnStateUsingKeyLess(out result);
        }

        internal uint SetMotorsOnStateUsingKeyLess( out string result)
        {
            result = string.Empty;

            // The only argument is the fixed word RUN; the method takes no parameters to vary it.
            string args = "RUN";

            try
            {
                Log.Msg(Log.Severity.VERBOSE, "StateUsingKeyLess", args);

                // Exceptions from the RCP call are logged and rethrown in the catch below, while a
                // non-success return code is simply returned.
                uint eRc = _controller.RCP.Set(_controller.Url, "StateUsingKeyLess", args, out result);
                Log.Msg(Log.Severity.VERBOSE, result);

                return eRc;
            }
            catch (Exception ex) { Log.Exception(ex); throw; }
        }

        internal RobScorchSafetyMode GetSafetyModeStatus()
        {
            // Mirrors GetOPModePinCodeLockState: with an active subscription, the cache filled by
            // SafetyModeStatusChangedHandler is returned without a controller request.
            if (_subscriptionSafetyModeStatus != null)
            {
                // the state is available since a subscription is active
                return _safetyMode;
            }
            else
            {
                // no subscription is present, then the mode has to be asked
                Log.Msg(Log.Severity.VERBOSE, "SafetyModeStatus");

                string result;
                uint eRc = _controller.RCP.Get(_controller.Url, "SafetyModeStatus", string.Empty, out result);
                Log.Msg(Log.Severity.VERBOSE, result);

                if (eRc == E_OK)
                {
                    // Unlike the lock-state getter, a successful poll also refreshes the cache.
                    _safetyMode = UnpackSafetyModeStatus(result);
                    return _safetyMode;
                }
                else
                {
                    // A failed request returns the Error enum value instead of throwing. The
                    // cached _safetyMode keeps its previous value.
                    return RobScorchSafetyMode.ScorchSafetyModeError;
                }
            }
        }

        private event Handler<Controller, RobScorchSafetyMode> _safetyModeStatusChanged;
        private RobEventSubscription _subscriptionSafetyModeStatus;

        public event Handler<Controller, RobScorchSafetyMode> SafetyModeStatusChanged
        {
            add
            {
                // A non-null delegate always has at least one entry in its invocation list, so
                // this effectively checks that no handler is attached yet.
                if (_safetyModeStatusChanged == null || _safetyModeStatusChanged.GetInvocationList().Length < 1)
                {
                    _safetyModeStatusChanged += value;

                    try
                    {
                        // Any exception from constructing the subscription is only logged.
                        // Subscribe is still called on the next line with whatever the field then
                        // holds.
                        _subscriptionSafetyModeStatus = new RobEventSubscription(
                            _controller.Url, "SafetyModeStatus", "", SafetyModeStatusChangedHandler);
                    }
                    catch (Exception ex) { Log.Exception(ex); }
                    
                    _controller.RCP.Subscribe(_subscriptionSafetyModeStatus);
                }
                else
                {
                    // Later handlers are called once immediately. With the subscription active,
                    // GetSafetyModeStatus returns the cached _safetyMode, which is its default
                    // value until a callback or poll has set it.
                    _safetyModeStatusChanged += value;

                    // execute the event exactly once on subscription (like the rapid subscription has nothing to give back)
                    value(_controller, GetSafetyModeStatus());
                }
            }

            remove
            {
                _safetyModeStatusChanged -= value;

                // When the last handler leaves, the subscription is closed and cleared, so
                // GetSafetyModeStatus goes back to querying the controller.
                if (_safetyModeStatusChanged == null || _safetyModeStatusChanged.GetInvocationList().Length < 1)
                {
                    _controller.RCP.Unsubscribe(_subscriptionSafetyModeStatus);
                    _subscriptionSafetyModeStatus = null;
                }
            }
        }

        private RobScorchSafetyMode UnpackSafetyModeStatus(string result)
        {
            // Captures the rest of the line after "-modestat ". For example, "-modestat service"
            // maps to ServiceMode, while a missing token or an unknown value, including trailing
            // text, falls through to Error.
            Match m = Regex.Match(result, @"-modestat (?<MODESTATUS>\w*.*)");

            if (m.Success)
            {
                switch (m.Groups["MODESTATUS"].Value)
                {
                    case "active":
                        return RobScorchSafetyMode.ScorchSafetyModeActiveMode;
                    case "commissioning":
                        return RobScorchSafetyMode.ScorchSafetyModeCommissioningMode;
                    case "service":
                        return RobScorchSafetyMode.ScorchSafetyModeServiceMode;
                    default:
                        break;
                }
            }

           // Both a failed match and an unrecognized status reach this one return.
           return RobScorchSafetyMode.ScorchSafetyModeError;
        }

        private void SafetyModeStatusChangedHandler(RobotEventData data)
        {

            try
            {
                // The cache is updated before handlers run, so a handler that calls
                // GetSafetyModeStatus sees the new value.
                _safetyMode = UnpackSafetyModeStatus(data.Data);
                FireSafetyModeStatusChanged(_safetyMode);

            }
            catch (Exception ex) 
            { 
                // Errors are logged and swallowed, so a bad callback neither reaches the
                // subscription source nor stops later callbacks.
                Log.Exception(ex); 
            }
        }

        private void FireSafetyModeStatusChanged(RobScorchSafetyMode status)
        {
            Log.Msg(Log.Severity.VERBOSE, "FireSafetyModeStatusChanged", status.ToString());

            if (_safetyModeStatusChanged != null)
            {
                Log.Msg(Log.Severity.VERBOSE, "FireSafetyModeStatusChanged", "FireEvent!");
                // Handlers run synchronously on the callback's thread, in the order they were
                // added.
                _safetyModeStatusChanged(_controller, status);
            }
        }

        /// <summary>
        /// Always queries the controller; there is no subscription or cache for the configuration
        /// status.
        /// </summary>
        internal RobScorchConfigStatus GetConfigStatus()
        {
            Log.Msg(Log.Severity.VERBOSE, "ScorchConfigStatus");

            string result;
            uint eRc = _controller.RCP.Get(_controller.Url, "ScorchConfigStatus", string.Empty, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            if (eRc == E_OK)
            {
                return UnpackConfigStatus(result);
            }
            else
            {
                // Any non-success return code becomes a plain Exception, so the caller cannot tell
                // failure causes apart.
                throw new Exception(GetType().ToString() + "GetConfigStatus failed!");
            }
        }

        private RobScorchConfigStatus UnpackConfigStatus(string result)
        {
            Match m = Regex.Match(result, @"-confstatus (?<CONFSTATUS>\w*.*)");

            // A reply without "-confstatus " throws an exception whose message is the raw reply
            // text.
            if (!m.Success)
            {
                // There should be always a valid configuration status
                throw new Exception(result);
            }

            // Known statuses map one to one; any other captured text, including trailing words,
            // maps to ConfigError rather than throwing.
            switch (m.Groups["CONFSTATUS"].Value)
            {
                case "loaded":
                    return RobScorchConfigStatus.ScorchConfigLoaded;

                case "validated":
                    return RobScorchConfigStatus.ScorchConfigValidated;

                case "locked":
                    return RobScorchConfigStatus.ScorchConfigLocked;

                case "mismatch":
                    return RobScorchConfigStatus.ScorchConfigMismatch;

                default:
                    return RobScorchConfigStatus.ScorchConfigError;
            }
        }

        internal RobScorchLoadConfigStatus GetLoadOperationStatus()
        {
            Log.Msg(Log.Severity.VERBOSE, "ScorchLoadOperationStatus");

            string result;
            uint eRc = _controller.RCP.Get(_controller.Url, "ScorchLoadOperationStatus", string.Empty, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            if (eRc == E_OK)
            {
                return UnpackLoadOperationStatus(result);
            }
            else
            {
                throw new Exception(GetType().ToString() + "GetLoadOperationStatus failed!");
            }
        }

        private RobScorchLoadConfigStatus UnpackLoadOperationStatus(string result)
        {
            // Same pattern as the config status: a missing token throws with the raw reply as the
            // message.
            Match m = Regex.Match(result, @"-loadstatus (?<LOADSTATUS>\w*.*)");

            if (!m.Success)
            {
                throw new Exception(result);
            }

            // Only the exact text "ok" means permitted and "error" means error; every other value,
            // including unexpected text, is treated as declined.
            switch (m.Groups["LOADSTATUS"].Value)
            {
                case "ok":
                    return RobScorchLoadConfigStatus.ScorchLoadConfigPermitted;
                case "error":
                    return RobScorchLoadConfigStatus.ScorchLoadConfigError;
                default:
                    return RobScorchLoadConfigStatus.ScorchLoadConfigDeclined;
            }
        }

        internal uint SetSafetyMode(RobScorchSafetyMode scorchSafetyMode)
        {
            string result = string.Empty;
            string mode = string.Empty;

            // Inverse of UnpackSafetyModeStatus for the three real modes. Any other enum value,
            // such as Error, leaves mode empty, so the command is sent as "-Mode " with no value.
            switch (scorchSafetyMode)
            {
                case RobScorchSafetyMode.ScorchSafetyModeActiveMode:
                    mode = "active";
                    break;
                case RobScorchSafetyMode.ScorchSafetyModeCommissioningMode:
                    mode = "commissioning";
                    break;
                case RobScorchSafetyMode.ScorchSafetyModeServiceMode:
                    mode = "service";
                    break;
            }

            string args = String.Format("-Mode {0}", mode);
            Log.Msg(Log.Severity.VERBOSE, "ScorchSafetyMode", args);

            uint eRc = _controller.RCP.Set(_controller.Url, "ScorchSafetyMode", args, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }


        /// <summary>
        /// Sends the reconfigure command with an empty argument string and returns the controller
        /// code.
        /// </summary>
        internal uint Reconfigure()
        {
            string result = string.Empty;
            string args = string.Empty;

            Log.Msg(Log.Severity.VERBOSE, "ScorchReconfigure");

            uint eRc = _controller.RCP.Set(_controller.Url, "ScorchReconfigure", args, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        internal uint SyncSoftware(int driverModuleIndex)
        {
            string result = string.Empty;
            // The index is inserted as is, so 2 becomes "-driver_module 2"; no range check is made
            // here.
            string args = String.Format("-driver_module {0}", driverModuleIndex);

            Log.Msg(Log.Severity.VERBOSE, "ScorchSyncSoftware", args);

            uint eRc = _controller.RCP.Set(_controller.Url, "ScorchSyncSoftware", args, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        internal uint LoadSafetyConfigurationFile(string configFile)
        {
            string result = string.Empty;
            StringBuilder commandParam = new StringBuilder();
            // The path is wrapped in double quotes so that it travels as one argument even if it
            // contains spaces. For example, cfg/a b.xml becomes -File "cfg/a b.xml".
            commandParam.Append("-File \"");
            commandParam.Append(configFile);
            commandParam.Append("\"");

            Log.Msg(Log.Severity.VERBOSE, "ScorchLoadSupervConfig", commandParam.ToString());

            uint eRc = _controller.RCP.Set(_controller.Url, "ScorchLoadSupervConfig", commandParam.ToString(), out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        internal uint SetSafetyConfigurationLocked(string name)
        {
            string result = string.Empty;

            StringBuilder commandParam = new StringBuilder();
            // The name is quoted the same way as the file path in LoadSafetyConfigurationFile,
            // giving -Name "value".
            commandParam.Append("-Name \"");
            commandParam.Append(name);
            commandParam.Append("\"");

            Log.Msg(Log.Severity.VERBOSE, "LockSupervConfig", commandParam.ToString());

            uint eRc = _controller.RCP.Set(_controller.Url, "LockSupervConfig", commandParam.ToString(), out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        internal uint SetSafetyConfigurationUnLocked()
        {
            string result = string.Empty;

            Log.Msg(Log.Severity.VERBOSE, "ScorchUnlockSuperv");

            // Takes no name; the unlock command is sent with an empty argument.
            uint eRc = _controller.RCP.Set(_controller.Url, "ScorchUnlockSuperv", string.Empty, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        internal uint SetSafetyConfigurationNotValidated()
        {
            string result = string.Empty;

            Log.Msg(Log.Severity.VERBOSE, "ScorchNotValidated");

            // Sends the not-validated command with an empty argument and returns the controller
            // code.
            uint eRc = _controller.RCP.Set(_controller.Url, "ScorchNotValidated", string.Empty, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        internal uint SetSafetyConfigurationValidated(String name)
        {
            string result = string.Empty;
            StringBuilder commandParam = new StringBuilder();

            // Uses the same quoted -Name form as SetSafetyConfigurationLocked, but with a
            // different command name.
            commandParam.Append("-Name \"");
            commandParam.Append(name);
            commandParam.Append("\"");

            Log.Msg(Log.Severity.VERBOSE, "SafetyConfValidated", commandParam.ToString());

            uint eRc = _controller.RCP.Set(_controller.Url, "SafetyConfValidated", commandParam.ToString(), out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

        /// <summary>
        /// Maps a violation token from the -violationtype field to the enum. Matching is exact and
        /// case-sensitive, and unknown or empty text gives Undefined rather than an exception.
        /// </summary>
        internal RobScorchViolationType GetViolationType(string violation)
        {
            switch (violation)
            {
                case "none":
                    return RobScorchViolationType.RobScorchViolationTypeNone;
                case "stz":
                    return RobScorchViolationType.RobScorchViolationTypeSTZ;
                case "sar":
                    return RobScorchViolationType.RobScorchViolationTypeSAR;
                case "sts":
                    return RobScorchViolationType.RobScorchViolationTypeSTS;
                case "sas":
                    return RobScorchViolationType.RobScorchViolationTypeSAS;
                case "tom":
                    return RobScorchViolationType.RobScorchViolationTypeTOM;
                case "osr":
                    return RobScorchViolationType.RobScorchViolationTypeOSR;
                case "sst":
                    return RobScorchViolationType.RobScorchViolationTypeSST;
                case "red_tool_speed":
                    return RobScorchViolationType.RobScorchViolationTypeReducedToolSpeed;
                case "red_axis_speed":
                    return RobScorchViolationType.RobScorchViolationTypeReducedAxisSpeed;
                case "unsync_speed_lim":
                    return RobScorchViolationType.RobScorchViolationTypeUnsynchSpeed;
                case "empstop":
                    return RobScorchViolationType.RobScorchViolationTypeEMSTOP;
                case "other":
                    return RobScorchViolationType.RobScorchViolationTypeOther;                
                default:
                    return RobScorchViolationType.RobScorchViolationTypeUndefined;
            }
        }

        internal RobScorchConfigInfo GetSafetyConfigurationInfo()
        {
            Log.Msg(Log.Severity.VERBOSE, "SafetyConf");

            string result;
            // Fetches the whole configuration record in one request, which
            // UnpackSafetyConfigurationInfo then splits apart.
            uint eRc = _controller.RCP.Get(_controller.Url, "SafetyConf", string.Empty, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            if (eRc == E_OK)
            {
                return UnpackSafetyConfigurationInfo(result);
            }
            else
            {
                throw new Exception(GetType().ToString() + "GetSafetyConfigurationInfo failed!");
            }
        }


        /// <summary>
        /// Builds the configuration info from a reply of tab-separated fields, each written as a
        /// key and a value separated by a space. Keys may come in any order, and fields that never
        /// appear leave their parts at default values.
        /// </summary>
        private RobScorchConfigInfo UnpackSafetyConfigurationInfo(string data)
        {
            RobScorchConfigInfo configInfo = new RobScorchConfigInfo();

            RobScorchConfigCreationInfo configCreationInfo = new RobScorchConfigCreationInfo();
            RobScorchConfigVersion configVersion = new RobScorchConfigVersion();
            RobScorchConfigLockInfo configLockInfo = new RobScorchConfigLockInfo();
            RobScorchConfigValidationInfo configValidationInfo = new RobScorchConfigValidationInfo();
            RobScorchChecksum configChecksum = new RobScorchChecksum();

            string[] packetValues;            

            // Splitting on tabs means an empty reply or trailing tab yields an empty field. Its
            // first token is an empty string, which matches no case and is skipped.
            string[] result = data.Split('\t');

            try
            {
                foreach (string paramValue in result)
                {
                    // Only the token after the first space is used as the value. A field with no
                    // space has no second element, and reading it throws, which the outer catch
                    // logs and rethrows.
                    packetValues = paramValue.Split(' ');

                    switch (packetValues[0])
                    {
                        case "-minv":
                            // double.Parse uses the current culture, so the decimal separator it
                            // accepts depends on the machine's settings.
                            configVersion.SetMinorVersion(double.Parse(packetValues[1]));
                            break;
                        case "-majv":
                            configVersion.SetMajorVersion(double.Parse(packetValues[1]));
                            break;
                        case "-islocked":
                            configLockInfo.SetIsLocked(
                                 !String.IsNullOrEmpty(packetValues[1]) ? packetValues[1] == "1" : false);
                            break;
                        case "-lockdt":
                            try
                            {
                                if (!String.IsNullOrEmpty(packetValues[1]))
                                {
                                    // An empty value leaves the lock date unset; an unparsable one
                                    // is logged and rethrown, aborting the whole unpack.
                                    configLockInfo.SetLockDate(DateTime.Parse(packetValues[1]));
                                }
                            }
                            catch (Exception ex) { Log.Exception(ex); throw; }
                            break;
                        case "-lockby":
                            configLockInfo.SetLockedBy(packetValues[1]);
                            break;
                        case "-valid":
                            // Same rule as -islocked: only "1" means validated.
                            if (!String.IsNullOrEmpty(packetValues[1]) && packetValues[1] == "1")
                            {
                                configValidationInfo.isValidated = true;
                            }
                            else
                            {
                                configValidationInfo.isValidated = false;
                            }
                            break;
                        case "-vdate":
                            try
                            {
                                if (!String.IsNullOrEmpty(packetValues[1]))
                                {
                                    // Parsed with DateTime.Parse, so the accepted date formats
                                    // depend on the current culture.
                                    configValidationInfo.validationDate = DateTime.Parse(packetValues[1]);
                                }
                            }
                            catch (Exception ex) { Log.Exception(ex); throw; }
                            break;
                        case "-vby":
                            configValidationInfo.validatedBy = packetValues[1];
                            break;
                        case "-crdate":
                            try
                            {
                                if (!String.IsNullOrEmpty(packetValues[1]))
                                {
                                    configCreationInfo.SetCreationDate(DateTime.Parse(packetValues[1]));
                                }
                            }
                            catch (Exception ex) { Log.Exception(ex); throw; }
                            break;
                        case "-crby":
                            configCreationInfo.SetCreatedBy(packetValues[1]);
                            break;
                        case "-cnfnm":
                            configCreationInfo.SetConfigurationName(packetValues[1]);
                            break;
                        case "-csum":
                            {
                                // The checksum is kept in two forms: the Base64 text as received
                                // and a hex rendering of its decoded bytes.
                                configChecksum.base64String = packetValues[1];

                                // Invalid Base64 throws a FormatException, which the outer catch
                                // logs and rethrows.
                                byte[] ba = System.Convert.FromBase64String(configChecksum.base64String);

                                // For example, the Base64 text "Cv8=" decodes to bytes 0x0A and
                                // 0xFF and is stored as "0AFF".
                                configChecksum.csum = ByteArrayToString(ba);
                            }
                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }


            // The parts are attached only after every field parsed, so any exception means no
            // partial result is returned.
            configInfo.SetConfigVersion(configVersion);
            configInfo.SetLockInfo(configLockInfo);
            configInfo.SetValidationInfo(configValidationInfo);
            configInfo.SetCreationInfo(configCreationInfo);
            configInfo.SetChecksum(configChecksum);

            return configInfo;
        }

        /// <summary>
        /// Renders each byte as two uppercase hex digits, with no separators, in array order. An
        /// empty array gives an empty string; a null array throws.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            // The capacity is set to exactly two characters per byte.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }

        internal SupervisionStatus GetSafetyViolationStatus(int driveModuleIndex, bool lastViolation)
        {
            string result = string.Empty;
            StringBuilder commandParam = new StringBuilder();

            // For driveModuleIndex 1 with lastViolation true, the argument becomes "-driver_module
            // 1 -last_violation 1".
            commandParam.Append("-driver_module ");
            commandParam.Append(driveModuleIndex);
            commandParam.Append(" ");
            commandParam.Append("-last_violation ");

            if (lastViolation)
                commandParam.Append("1");
            else
                commandParam.Append("0");

            Log.Msg(Log.Severity.VERBOSE, "ScorchViolationInfo", commandParam.ToString());

            // Uses a Get request with arguments, unlike the other Get calls here, which pass an
            // empty string.
            uint eRc = _controller.RCP.Get(_controller.Url, "ScorchViolationInfo", commandParam.ToString(), out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            if (eRc == E_OK)
            {
                return UnpackSafetyViolationStatus(result);
            }
            else
            {
                throw new Exception(GetType().ToString() + "GetSafetyViolationStatus failed!");
            }
        }

        private SupervisionStatus UnpackSafetyViolationStatus(string result)
        {
            // The pattern requires every field in this exact order, separated by single spaces.
            // Each array field is a count followed by a bracketed list, captured lazily up to the
            // first closing bracket. Only -tool allows a leading minus sign.
            Match m = Regex.Match(result, @"-axes (?<axes>\d+)(?<axesvalue>\[(.*?)\]) -speed (?<speed>\d+)(?<speedvalue>\[(.*?)\]) -tcp (?<tcp>\d+)(?<tcpvalue>\[(.*?)\]) -fpos (?<fpos>\d+)(?<fposvalue>\[(.*?)\]) -forient (?<forient>\d+)(?<forientvalue>\[(.*?)\]) -vnumber (?<vnumber>\d+) -violationtype (?<violationtype>\w*) -instanceid (?<instanceid>\d+) -isunsync (?<isunsync>\d+) -tool (?<tool>-?\d+) -drive (?<drive>\d+) -ssv (?<ssv>\d+)(?<ssvvalue>\[(.*?)\]) -toolposvs (?<toolposvs>\d+)(?<toolposvsvalue>\[(.*?)\]) -toolposas (?<toolposas>\d+)(?<toolposasvalue>\[(.*?)\]) -uarmvs (?<uarmvs>\d+)(?<uarmvsvalue>\[(.*?)\]) -toolspeedvs (?<toolspeedvs>\d+)(?<toolspeedvsvalue>\[(.*?)\]) -toolspeedas (?<toolspeedas>\d+)(?<toolspeedasvalue>\[(.*?)\]) -axisrangevs (?<axisrangevs>\d+)(?<axisrangevsvalue>\[(.*?)\]) -axisrangeas (?<axisrangeas>\d+)(?<axisrangeasvalue>\[(.*?)\])");

            // If the reply does not match, the caller gets a default-constructed
            // SupervisionStatus, while a parse failure below returns null; callers must handle
            // both.
            if (!m.Success)
            {
                Log.Msg(Log.Severity.ERROR, "UnpackSafetyViolationStatus: match.Success == false!");
                return new SupervisionStatus();
            }

            try
            {
                short drive = short.Parse(m.Groups["drive"].Value);
                // The reply reports being unsynchronized, so the flag is inverted: "1" means not
                // synchronized, and any other digits mean synchronized.
                bool isSynchronized = (m.Groups["isunsync"].Value == "1") ? false : true;
                // instanceId is taken from the -vnumber group, while stTypeID further down is
                // taken from -instanceid.
                int instanceId = int.Parse(m.Groups["vnumber"].Value);
                // short.Parse throws on values outside the short range; that exception is caught
                // below and turns the result into null.
                short tool = short.Parse(m.Groups["tool"].Value);

                // Each boolean array pairs the count group with its bracketed value group; see
                // GetBoolValues for how characters are read.
                bool[] areJointsViolated = GetBoolValues(m.Groups["uarmvs"].Value, m.Groups["uarmvsvalue"].Value);

                bool[] isToolPositionViolated = GetBoolValues(m.Groups["toolposvs"].Value, m.Groups["toolposvsvalue"].Value);
                bool[] isToolPositionWarning = GetBoolValues(m.Groups["toolposas"].Value, m.Groups["toolposasvalue"].Value);

                bool[] isToolSpeedViolated = GetBoolValues(m.Groups["toolspeedvs"].Value, m.Groups["toolspeedvsvalue"].Value);
                bool[] isToolSpeedWarning = GetBoolValues(m.Groups["toolspeedas"].Value, m.Groups["toolspeedasvalue"].Value);

                bool[] isAxisRangeViolated = GetBoolValues(m.Groups["axisrangevs"].Value, m.Groups["axisrangevsvalue"].Value);
                bool[] isAxisRangeWarning = GetBoolValues(m.Groups["axisrangeas"].Value, m.Groups["axisrangeasvalue"].Value);

                RobScorchViolationType violationType = GetViolationType(m.Groups["violationtype"].Value);

                int stTypeID = int.Parse(m.Groups["instanceid"].Value);
                bool[] stops = GetBoolValues(m.Groups["ssv"].Value, m.Groups["ssvvalue"].Value);

                // The five numeric arrays come from the first five bracketed fields in the reply,
                // parsed by GetDoubleValues.
                double[] speedLimits = GetDoubleValues(m.Groups["axes"].Value, m.Groups["axesvalue"].Value);
                double[] speedRestrictions = GetDoubleValues(m.Groups["speed"].Value, m.Groups["speedvalue"].Value);
                double[] controllerTCPSpeed = GetDoubleValues(m.Groups["tcp"].Value, m.Groups["tcpvalue"].Value);
                double[] ftCorrectionSpeed = GetDoubleValues(m.Groups["fpos"].Value, m.Groups["fposvalue"].Value);
                double[] frameAngularSpeed = GetDoubleValues(m.Groups["forient"].Value, m.Groups["forientvalue"].Value);
            
               
                // Arguments are passed positionally, so their order here must match the
                // SupervisionStatus constructor exactly.
                return new SupervisionStatus(drive, isSynchronized, instanceId, tool, areJointsViolated, 
                                             isToolPositionViolated, isToolPositionWarning,
                                             isToolSpeedViolated, isToolSpeedWarning,
                                             isAxisRangeViolated, isAxisRangeWarning,
                                             violationType, stTypeID, stops, speedLimits,
                                             speedRestrictions, controllerTCPSpeed, ftCorrectionSpeed, frameAngularSpeed);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                // Any parsing exception is logged and then returned as null.
                return null;
            }
        }

        private bool[] GetBoolValues(string numberOfElements, string elementValues)
        {
            // The count comes from the digits before the bracket and fixes the array length,
            // whatever the list holds.
            int elementCount = int.Parse(numberOfElements);

            bool[] elementArray = new bool[elementCount];

            for (int i = 0; i < elementCount; i++)
            {
                // Reads one character per element, starting after the opening bracket. For
                // example, count 3 and "[101]" give true, false, true. A list shorter than the
                // count makes the index run past the end and throws.
                elementArray[i] = (elementValues[i + 1] == '1') ? true : false;
            }

            return elementArray;
        }

        private double[] GetDoubleValues(string numberOfElements, string elementValues)
        {
            int elementCount = int.Parse(numberOfElements);

            // Trim removes every leading or trailing bracket, so "[1.5,2]" becomes "1.5,2" before
            // splitting on commas.
            elementValues = elementValues.Trim('[');
            elementValues = elementValues.Trim(']');

            string[] elementStrings = elementValues.Split(',');

            double[] elementArray = new double[elementCount];

            // Only the first elementCount parts are converted. Extra parts are ignored, and too
            // few parts throw an index exception that the caller catches.
            for (int i = 0; i < elementCount; i++)
            {
                // Conversion goes through the project's own Convert helper rather than
                // double.Parse.
                elementArray[i] = DRAVEVIO.Robotics.Paint.Convert.Convert.ToDouble(elementStrings[i]);
            }

            return elementArray;
        }

        /// <summary>
        /// Unlike the other commands, this one is public and logs only the reply, not the command
        /// name, before returning the controller code.
        /// </summary>
        public uint ResetSafetyControllerToFactoryDefault()
        {
            string result = string.Empty;

            uint eRc = _controller.RCP.Set(_controller.Url, "ResetSafetyController", string.Empty, out result);
            Log.Msg(Log.Severity.VERBOSE, result);

            return eRc;
        }

    }
}
