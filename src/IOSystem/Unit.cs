/*
 * Represents one I/O unit under a Bus and uses the bus's RCP connection. Its state text is parsed
 * much as Bus does, but with more physical-state letters, and two or more fields are accepted. The
 * state getters fetch fresh values while no Changed handler is attached. Attaching a handler
 * subscribes to "StateAndValue" events, which reparse the state and raise Changed. The unit also
 * offers raw input-data reads and writes, configuration queries and block/unblock of its logical
 * state.
 */
using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;


namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem
{
    public class Unit : RobotClient
    {
        #region · Creators ·
        /// <summary>
        /// A bus URL "B" and a unit name "U1" give the URL "B/U1/U1".
        /// </summary>
        internal Unit(Bus bus, string name) : base(bus.Url + "/" + name + "/" + name, bus.RCP)
        {
            Name = name;
            // The first fetch runs on a pool thread, so the constructor returns at once, and the
            // states may still hold enum defaults just afterward.
            System.Threading.ThreadPool.QueueUserWorkItem((state) => this.GetProperties());
        }
        #endregion

        #region · Methods ·
        #region « WriteInputData »
        internal uint WriteInputData(uint start, uint data, uint mask)
        {
            // For example, start 8, data 3 and mask 255 are sent as "-Mark 8 -Data 3 -Mask 255".
            // The reply text is discarded, and the raw RCP code is returned.
            String args = String.Format("-Mark {0} -Data {1} -Mask {2}", start.ToString(), data.ToString(), mask.ToString());
            string response;
            return RCP.Set(this.Url, "InputData", args, out response);

        }
        #endregion

        #region « ReadInputData »
        internal string[] ReadInputData(int offset, int count)
        {
            // The offset and count are passed to RCP.GetArray without any check.
            return RCP.GetArray(this.Url, "InputData", String.Empty, offset, count);
        }
        

        #endregion

        #region « GetProperties »
        public void GetProperties()
        {
            string response = string.Empty;
            // Only an S_OK reply is parsed. Otherwise the cached states stay as they were.
            uint result = RCP.Get(Url, "Prop", String.Empty, out response);
            if (result == RobReturnCodes.S_OK)
            {
                UnpackProperties(response);
            }
        }

        public string GetConfiguration(RobIOConfigurationType robIOConfigurationType)
        {
            // The enum is sent as its integer value. The RCP return code is not checked, so the
            // caller receives whatever response text came back.
            string attrs = string.Format("-ConfType {0}", (int)robIOConfigurationType);
            string response = String.Empty;
            RCP.Get(Url, "Config", attrs, out response);
            return response;
        }

        private void UnpackProperties(string properties)
        {
            string pattern = "-Value";
            if (properties.StartsWith(pattern, StringComparison.OrdinalIgnoreCase))
            {


                int idx = properties.IndexOf(pattern) + pattern.Length;
                string valueText = properties.Substring(idx, properties.Length - idx);
                string[] items = valueText.Split(new char[] { '/' });
                // Unlike Bus, this accepts any count above one, and only the first two fields set
                // the states.
                if (items != null && items.Length > 1)
                {
                    string serviceState = items[0].Trim();
                    string machineState = items[1].Trim();

                    // The letters d, r, e, u, f, s and i map to physical states. Any other letter
                    // gives Unknown, and an empty field keeps the previous value.
                    if (!string.IsNullOrEmpty(machineState))
                    {
                        switch (machineState)
                        {
                            case "d":
                                {
                                    PhysicalState = RobIOUnitPhysicalState.Deactivated;
                                    break;
                                }
                            case "r":
                                {
                                    PhysicalState = RobIOUnitPhysicalState.Running;
                                    break;
                                }
                            case "e":
                                {
                                    PhysicalState = RobIOUnitPhysicalState.Error;
                                    break;
                                }
                            case "u":
                                {
                                    PhysicalState = RobIOUnitPhysicalState.Unconnected;
                                    break;
                                }
                            case "f":
                                {
                                    PhysicalState = RobIOUnitPhysicalState.Unconfigured;
                                    break;
                                }
                            case "s":
                                {
                                    PhysicalState = RobIOUnitPhysicalState.Startup;
                                    break;
                                }
                            case "i":
                                {
                                    PhysicalState = RobIOUnitPhysicalState.Init;
                                    break;
                                }
                            default:
                                {
                                    PhysicalState = RobIOUnitPhysicalState.Unknown;
                                    break;
                                }
                        }
                    }

                    if (!string.IsNullOrEmpty(serviceState))
                    {
                        switch (serviceState)
                        {
                            case "u":
                                {
                                    LogicalState = RobIOUnitLogicalState.Enabled;
                                    break;
                                }
                            case "b":
                                {
                                    LogicalState = RobIOUnitLogicalState.Disabled;
                                    break;
                                }
                            default:
                                {
                                    LogicalState = RobIOUnitLogicalState.Unknown;
                                    break;
                                }
                        }
                    }
                }
                if (items != null && items.Length > 2)
                {
                    string time = items[2].Trim();
                }
            }
        }
        #endregion
        #endregion

        #region · Properties ·
        #region « Name »
        /// <summary>
        /// Gets the name of the unit.
        /// </summary>
        public string Name { get; private set; }
        #endregion

        #region « LogicalState »
        private RobIOUnitLogicalState _logicalState;

        public RobIOUnitLogicalState LogicalState
        {
            get
            {
                // A null _changed means there is no subscription, so each read fetches from the
                // controller. Otherwise the value set by the last event is returned.
                if (this._changed == null)
                {
                    GetProperties();
                }
                return _logicalState;
            }
            set
            {
                _logicalState = value;
            }
        }
        #endregion

        #region « PhysicalState »
        private RobIOUnitPhysicalState _physicalState;

        public RobIOUnitPhysicalState PhysicalState
        {
            get
            {
                if (this._changed == null)
                {
                    GetProperties();
                }
                return _physicalState;
            }
            set
            {
                _physicalState = value;
            }
        }
        #endregion
        #endregion

        #region · Events ·
        public event Handler<Unit> Changed
        {
            add
            {
                // The first handler subscribes to "StateAndValue" with UnpackStateChanged as its
                // callback. Later handlers only join the delegate.
                if (_changed == null || _changed.GetInvocationList().Length < 1)
                {
                    _changed += value;
                    _eventSubscription = new RobEventSubscription(Url, "StateAndValue",
                                                                  string.Empty,
                                                                  UnpackStateChanged);
                    RCP.Subscribe(_eventSubscription);
                }
                else
                {
                    _changed += value;
                }
            }
            remove
            {
                _changed -= value;
                // Removing the last handler cancels the subscription, and the getters return to
                // fetching on each read.
                if (_changed == null || _changed.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_eventSubscription);
                    _eventSubscription = null;
                }
            }
        }
        private event Handler<Unit> _changed;
        #endregion


        private RobEventSubscription _eventSubscription;

        private void UnpackStateChanged(RobotEventData robotEventData)
        {
            if (robotEventData != null)
            {
                UnpackProperties(robotEventData.Data);

                // The delegate is copied so that a concurrent unsubscribe cannot null it between
                // the check and the call.
                Handler<Unit> changed = _changed;
                if (changed != null)
                {
                    changed(this);
                }
            }
        }

        public bool SetLogicalState(RobIOUnitLogicalState state)
        {
            string attrs = string.Empty;
            string response = string.Empty;


            // Disabled sends "-S blk" and Enabled sends "-S unblk". Any other value is logged and
            // returns false without contacting the controller.
            switch (state)
            {
                case RobIOUnitLogicalState.Disabled:
                    {
                        attrs = "-S blk";
                        break;
                    }
                case RobIOUnitLogicalState.Enabled:
                    {
                        attrs = "-S unblk";
                        break;
                    }
                default:
                    {
                        Logging.Log.Msg(Logging.Log.Severity.Alert, "SetLogicalState, Unknown state= " + state);
                        return false;
                    }
            }

            // The method returns true only on S_OK. It does not update the cached LogicalState, so
            // the new state appears on the next fetch or event.
            uint res = RCP.Set(Url, "State", attrs, out response);
            return res == RobReturnCodes.S_OK;
        }
    }
}
