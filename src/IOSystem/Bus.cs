/*
 * Represents one I/O bus on the controller and reads its state over the RCP connection inherited
 * from RobotClient. The constructor fetches the bus's "Prop" text once, and UnpackProperties turns
 * text of the form "-Value <service>/<machine>" into LogicalState and PhysicalState. While no
 * Changed handler is attached, each state getter fetches from the controller again. Once a handler
 * is attached, a "State" subscription pushes new text through UnpackStateChanged, which reparses
 * it and raises Changed, and the getters return the cached values. Units are built from the bus
 * URL's children on first access and kept in a cache.
 */
using System;
using System.Collections.Generic;
using Logger = DRAVEVIO.Robotics.Paint.Logging.Log;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;


namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem
{
    public class Bus : RobotClient
    {
        #region · Creators ·
        /// <summary>
        /// The bus URL is the I/O system URL plus "/IOBUSES/" plus the name, so a system URL "S"
        /// and a name "Bus1" give "S/IOBUSES/Bus1". Unit builds its own URLs from this value.
        /// </summary>
        internal Bus(IOSystem ioSystem, string name) : base(ioSystem.Url + "/IOBUSES/" + name, ioSystem.RCP)
        {
            Name = name;
            // If this fetch does not return S_OK, both states keep their enum default values until
            // a later fetch or event.
            GetProperties();
        }
        #endregion

        #region · Methods ·
        #region « GetUnit »
        /// <summary>
        /// Get an unit with the supplied unit name.
        /// </summary>
        /// <param name="name">The name of the unit.</param>
        /// <returns>The unit or null if no unit with the supplied name exists.</returns>
        public Unit GetUnit(string name)
        {
            // Reading Units can query the controller on the first call. The match ignores case,
            // and the first unit whose name matches is returned.
            foreach (Unit unit in Units)
            {
                if (unit.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return unit;
                }
            }

            return null;
        }
        #endregion

        #region « GetProperties »
        private void GetProperties()
        {
            string response;
            // Only an S_OK reply is parsed. Any other code leaves the previous state values in
            // place and reports nothing to the caller.
            uint result = RCP.Get(Url, "Prop", string.Empty, out response);
            if (result == RobReturnCodes.S_OK)
            {
                UnpackProperties(response);
            }
        }
        #endregion

        #region « UnpackProperties »
        private void UnpackProperties(string properties)
        {
            string pattern = "-Value";
            // For "-Value u/r", the text after the prefix is " u/r", which splits into " u" and
            // "r". After trimming, LogicalState becomes Started and PhysicalState becomes Running.
            if (properties.StartsWith(pattern, StringComparison.OrdinalIgnoreCase))
            {
                int idx = properties.IndexOf(pattern) + pattern.Length;
                string valueText = properties.Substring(idx, properties.Length - idx);
                string[] items = valueText.Split(new char[] { '/' });
                // Exactly two slash-separated fields are required. With any other count both
                // states stay unchanged. Split never returns null, so the first test always
                // passes.
                if (items != null && items.Length == 2)
                {
                    string serviceState = items[0].Trim();
                    string machineState = items[1].Trim();

                    // An empty field keeps the previous state. A letter outside the listed cases
                    // sets Unknown.
                    if (!string.IsNullOrEmpty(machineState))
                    {
                        switch (machineState)
                        {
                            case "h":
                                {
                                    PhysicalState = RobIOBusPhysicalState.Halted;
                                    break;
                                }
                            case "r":
                                {
                                    PhysicalState = RobIOBusPhysicalState.Running;
                                    break;
                                }
                            case "e":
                                {
                                    PhysicalState = RobIOBusPhysicalState.Error;
                                    break;
                                }
                            case "s":
                                {
                                    PhysicalState = RobIOBusPhysicalState.Startup;
                                    break;
                                }
                            case "i":
                                {
                                    PhysicalState = RobIOBusPhysicalState.Init;
                                    break;
                                }
                            default:
                                {
                                    PhysicalState = RobIOBusPhysicalState.Unknown;
                                    break;
                                }
                        }
                    }

                    // As with the machine state, an empty service field leaves LogicalState
                    // untouched, and any letter other than u or b gives Unknown.
                    if (!string.IsNullOrEmpty(serviceState))
                    {
                        switch (serviceState)
                        {
                            case "u":
                                {
                                    LogicalState = RobIOBusLogicalState.Started;
                                    break;
                                }
                            case "b":
                                {
                                    LogicalState = RobIOBusLogicalState.Stopped;
                                    break;
                                }
                            default:
                                {
                                    LogicalState = RobIOBusLogicalState.Unknown;
                                    break;
                                }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion

        #region · Properties ·
        #region « Units »
        /// <summary>
        /// Gets a list of units.
        /// </summary>
        public IList<Unit> Units
        {
            get
            {
                // The cache list is also the lock object, so concurrent first reads build the unit
                // list only once.
                lock (_units)
                {
                    // An empty cache triggers a rebuild, so a bus with no units queries the
                    // controller on every read.
                    if (_units.Count == 0)
                    {
                        List<Unit> units = new List<Unit>();
                        string[] children = RCP.GetChildren(Url);
                        foreach (string child in children)
                        {
                            // Each child entry is "name;type". Only entries with exactly two parts
                            // and the type "IOUnit" (case-sensitive) become Unit objects.
                            string[] items = child.Split(new char[] { ';' });
                            if (items.Length == 2)
                            {
                                if (items[1].Equals("IOUnit"))
                                {
                                    Unit unit = new Unit(this, items[0]);
                                    units.Add(unit);
                                }
                            }
                        }
                        // Units are gathered in a local list first and then added to the cache in
                        // one step, still under the lock.
                        _units.AddRange(units);
                    }
                    // Callers get a read-only view over the cached list, not a copy.
                    return _units.AsReadOnly();
                }
            }
        }
        #endregion

        #region « Name »
        /// <summary>
        /// Gets the name of the bus.
        /// </summary>
        public string Name { get; private set; }
        #endregion

        #region « PhysicalState »
        private RobIOBusPhysicalState _physicalState;

        /// <summary>
        /// Gets the current physical state of the bus.
        /// </summary>
        public RobIOBusPhysicalState PhysicalState
        {
            get
            {
                // A null _changed means no subscription is feeding events, so every read makes a
                // round trip to the controller. With a handler attached, the value comes from the
                // last event.
                if (_changed == null)
                {
                    GetProperties();
                }
                return _physicalState;
            }
            private set
            {
                _physicalState = value;
            }
        }
        #endregion

        #region « LogicalState »
        private RobIOBusLogicalState _logicalState;

        /// <summary>
        /// Gets the current logical state of the bus.
        /// </summary>
        public RobIOBusLogicalState LogicalState
        {
            get
            {
                if (_changed == null)
                {
                    GetProperties();
                }
                return _logicalState;
            }
            private set
            {
                _logicalState = value;
            }
        }
        #endregion

        #region « Changed »
        private RobEventSubscription _eventSubscription;

        /// <summary>
        /// Occurs when a bus is changed.
        /// </summary>
        public event Handler<Bus> Changed
        {
            add
            {
                // The first handler creates the "State" subscription with UnpackStateChanged as
                // its callback. Later handlers are only added to the delegate.
                if (_changed == null || _changed.GetInvocationList().Length < 1)
                {
                    _changed += value;
                    _eventSubscription = new RobEventSubscription(Url, "State",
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
                // When the last handler is removed, the subscription is cancelled and the field
                // cleared, so the getters go back to fetching on each read.
                if (_changed == null || _changed.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_eventSubscription);
                    _eventSubscription = null;
                }
            }
        }

        private void UnpackStateChanged(RobotEventData robotEventData)
        {
            // Null event data is ignored, and no Changed event is raised for it.
            if (robotEventData != null)
            {
                UnpackProperties(robotEventData.Data);

                // Copying the delegate first means a handler removed on another thread between the
                // check and the call cannot cause a null invocation.
                Handler<Bus> changed = _changed;
                if (changed != null)
                {
                    changed(this);
                }
            }
        }

        /// <summary>
        /// Whether this backing delegate is null is what the state getters test to decide between a
        /// fresh fetch and the cached value.
        /// </summary>
        private event Handler<Bus> _changed;

        #endregion
        #endregion


        private List<Unit> _units = new List<Unit>();
    }
}
