using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.Paint.IO;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem
{
    #region IOSystem

    /// <summary>
    /// This class represents the I/O System of a Controller.
    /// Through this class the IO Buses are accessed.
    /// </summary>
    public class IOSystem : RobotClient
    {
        #region Members

        private Controller _controller;

        private List<Bus> m_lstBuses;
        private List<IOSignal> m_lstSignals;
        #endregion

        #region Constructor

        /// <summary>
        /// Signal URLs extend this base with "/IOSIGNALS/&lt;name&gt;", which the min and max
        /// readers in IOSignal rely on.
        /// </summary>
        internal IOSystem(Controller controller) : base(controller.Url + "/IOSYSTEM", controller.RCP)
        {
            this._controller = controller;
            
            m_lstSignals = new List<IOSignal>();
            m_lstBuses = new List<Bus>();
        }

        #endregion

        #region Methods - Busses

        /// <summary>
        /// The buses attached to the IO System.
        /// </summary>
        public IList<Bus> Buses
        {
            get
            {
                // Loaded once, on the first access that finds the cache empty. If the controller
                // reports no buses, every access asks again.
                lock (m_lstBuses)
                {
                    if (m_lstBuses.Count == 0)
                    {
                        List<Bus> buses = new List<Bus>();

                        string[] children = this.RCP.GetChildren(Url + "/IOBUSES");
                        foreach (string child in children)
                        {
                            string[] vars = child.Split(';');
                            // Children arrive as "name;IOBus"; any other entry is skipped.
                            if (vars.Length == 2 && vars[1].Equals("IOBus"))
                            {
                                Bus bus = new Bus(this, vars[0]);
                                buses.Add(bus);
                            }
                        }

                        // Buses are built in a temporary list first, so an exception from a Bus
                        // constructor leaves the cache empty rather than half-filled.
                        m_lstBuses.AddRange(buses);
                    }
                    return m_lstBuses.AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Returns a Bus with the given name.
        /// </summary>
        /// <param name="name">The name of the Bus to find.</param>
        /// <returns>A Bus with the given name or <c>null</c> if not found.</returns>
        public Bus GetBus(string name)
        {
            foreach (Bus bus in Buses)
            {
                // Exact, case-sensitive match, unlike GetSignal.
                if (bus.Name.Equals(name))
                {
                    return bus;
                }
            }
            return null;
        }

        #endregion

        #region Methods - I/O Signals

        /// <summary>
        /// The signals attached to the IO System. This list contains all signals <i>including</i> Safety and Internal signals!
        /// </summary>
        public virtual IList<IOSignal> Signals
        {
            get
            {
                lock (m_lstSignals)
                {
                    // Filled once while the lock is held. GetSignals takes the same lock on this
                    // thread, which Monitor allows. During this fill the cache is empty, so every
                    // signal is newly constructed.
                    if (m_lstSignals.Count == 0)
                    {
                        SignalSearchProperties searchProp = new SignalSearchProperties();

                        searchProp.Type = RobIOSignalType.All;
                        m_lstSignals.AddRange(GetSignals(IOFilterType.None, searchProp, true));
                    }
                    return m_lstSignals.AsReadOnly();
                }
            }
        }

        // Translates the IOFilterTyp to the RobIOSignalType
        private RobIOSignalType ParseSignalType(IOFilterType type)
        {
            RobIOSignalType searchType = RobIOSignalType.NotDefined;

            try
            {

                // Define the filter depending on the set filter bits	
                if (type == IOFilterType.None)
                {
                    return RobIOSignalType.All;
                }
                // Check that filter is valid.
                else if (((type & IOFilterType.Output) > 0) &&
                     ((type & IOFilterType.Input) > 0))
                {
                    return RobIOSignalType.NotDefined;
                }
                else if (((type & IOFilterType.Digital) > 0) &&
                     ((type & IOFilterType.Analog) > 0))
                {
                    return RobIOSignalType.NotDefined;
                }
                else if (((type & IOFilterType.Digital) > 0) &&
                     ((type & IOFilterType.Group) > 0))
                {
                    return RobIOSignalType.NotDefined;
                }
                else if (((type & IOFilterType.Group) > 0) &&
                     ((type & IOFilterType.Analog) > 0))
                {
                    return RobIOSignalType.NotDefined;
                }


                if ((type & IOFilterType.Output) > 0)
                {
                    if ((type & IOFilterType.Digital) > 0)
                    {
                        searchType |= RobIOSignalType.DO;
                    }
                    if ((type & IOFilterType.Analog) > 0)
                    {
                        searchType |= RobIOSignalType.AO;
                    }
                    if ((type & IOFilterType.Group) > 0)
                    {
                        searchType |= RobIOSignalType.GO;
                    }

                    if (searchType == RobIOSignalType.NotDefined)
                    {
                        searchType = RobIOSignalType.DO | RobIOSignalType.GO | RobIOSignalType.AO;
                    }
                }

                if ((type & IOFilterType.Input) > 0)
                {
                    if ((type & IOFilterType.Digital) > 0)
                    {
                        searchType |= RobIOSignalType.DI;
                    }
                    if ((type & IOFilterType.Analog) > 0)
                    {
                        searchType |= RobIOSignalType.AI;
                    }
                    if ((type & IOFilterType.Group) > 0)
                    {
                        searchType |= RobIOSignalType.GI;
                    }

                    // Input and Output cannot both be set by this point, so the Output block never
                    // fills searchType before this check.
                    if (searchType == RobIOSignalType.NotDefined)
                    {
                        searchType = RobIOSignalType.DI | RobIOSignalType.GI | RobIOSignalType.AI;
                    }
                }


                if (searchType == RobIOSignalType.NotDefined)
                {
                    if ((type & IOFilterType.Digital) > 0) searchType = searchType | RobIOSignalType.DI | RobIOSignalType.DO;
                    if ((type & IOFilterType.Analog) > 0) searchType = searchType | RobIOSignalType.AI | RobIOSignalType.AO;
                    if ((type & IOFilterType.Group) > 0) searchType = searchType | RobIOSignalType.GI | RobIOSignalType.GO;
                }

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return searchType;
        }

        /// <summary>
        /// Search for signals on the IO System.
        /// </summary>
        /// <param name="filter"><see cref="IOFilterType"/>.</param>
        /// <param name="searchProp">Search properties</param>
        /// <param name="extended">Read extended signal states (value, blocked, sim, ...). If this parameter is false, then signal values are updated without any intermediate signal read.</param>
        /// <returns>List of signals.</returns>
        public virtual IList<IOSignal> GetSignals(IOFilterType filter, SignalSearchProperties searchProp, bool extended)
        {
            List<IOSignal> list = new List<IOSignal>();
            SignalSearchProperties searchProp2 = new SignalSearchProperties();

            try
            {

                // This path ignores searchProp and extended. It filters the cached Signals list
                // and returns it in that order, unsorted.
                if ((filter & IOFilterType.Common) > 0)
                {
                    list = new List<IOSignal>();
                    List<string> signalNames = new List<string>();

                    // Get configuration domain
                    DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Domain mmcDomain = _controller.Configuration.GetDomain("MMC");
                    string[] instances = mmcDomain.RCP.GetChildren(mmcDomain.Url + "/IO_MOST_COMMON/");
                    foreach (string instance in instances)
                    {
                        string[] signalInfo = instance.Split(';');
                        // Only instances of type CfgIIx are taken, and each starts as its instance
                        // name.
                        if (signalInfo.Length == 2 && signalInfo[1].Equals("CfgIIx"))
                        {
                            signalNames.Add(signalInfo[0]);
                        }
                    }
                    string urlPostfix = "/IO_MOST_COMMON/{0}/signal_name";
                    for (int i = 0; i < signalNames.Count; i++)
                    {
                        string signalName;
                        uint retVal = this.RCP.Get(mmcDomain.Url + string.Format(urlPostfix, signalNames[i]), "Value", "", out signalName);
                        if (retVal == RobReturnCodes.SYS_CTRL_S_OK)
                        {
                            // When the signal_name read fails, the instance name stays in the list
                            // and is matched as if it were a signal name.
                            signalNames[i] = signalName;
                        }

                    }

                    // Return the content of the array list that corresponds to the list of signals using the configured filter.
                    foreach (IOSignal signal in Signals)
                    {
                        // List.Contains compares case-sensitively, unlike the lookups elsewhere in
                        // this class.
                        if (signalNames.Contains(signal.Name))
                        {
                            list.Add(signal);
                        }
                    }
                    return list;
                }

                // If category filter is used, then override any existing search properties to search for signals with categry name in the Safety_Sig category.
                if ((filter & IOFilterType.Safety) > 0)
                {
                    // Method is assigned rather than combined, so bits the caller set, such as
                    // Blocked or CategoryPON, are dropped. Only Name is added back, and only when
                    // a non-empty name was given.
                    searchProp.Method = SignalSearchMethod.Category;
                    searchProp.Category = "Safety";
                    // Safety searches always request extended states, whatever the caller asked
                    // for.
                    extended = true;

                    if (searchProp.Name != string.Empty && searchProp.Name != null)
                        searchProp.Method |= SignalSearchMethod.Name;
                }

                // If category filter is not used, then make sure that no signals in the Internal_Sig category are returned.
                else
                {
                    // The second property set matches categories "Safety|Internal" with Invert, so
                    // those signals are left out. Method2 is 16, which also satisfies the
                    // CategoryRCP test, so "-Category2" is sent.
                    searchProp2.Method |= SignalSearchMethod.Category;
                    searchProp2.Category = "Safety" + "|" + "Internal";
                    searchProp2.Inverted = true;

                    searchProp.Method |= SignalSearchMethod.Type;
                    // A conflicting filter yields NotDefined, which is still sent as "-Type 0".
                    searchProp.Type = ParseSignalType(filter);
                }

                // Search for signals.
                string[] signals = SearchSignals(searchProp, searchProp2, extended);

                foreach (string name in signals)
                {
                    try
                    {
                        // Each result is a full "name;..." record. Entries without ';' throw, and
                        // the inner catch logs and skips them.
                        string signalName = name.Substring(0, name.IndexOf(';'));
                        // Return the signal from common repository (m_lstSignals) or otherwise create it.
                        IOSignal signal;
                        lock (m_lstSignals)
                        {
                            // A cached instance is reused, matched case-insensitively, so
                            // subscribers share one object. It keeps its own state rather than the
                            // values in this record.
                            signal = m_lstSignals.FirstOrDefault(x => x.Name.Equals(signalName, StringComparison.OrdinalIgnoreCase));
                        }
                        if (signal == null)
                        {
                            signal = new IOSignal(this, name, RCP);
                        }

                        // Create a new signal and add it to the result.
                        list.Add(signal);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(e); // Just log and ignore.
                    }
                }

                // Sort the signals before returning.
                list.Sort();

            }
            catch (Exception ex)
            {
                // Failures are logged and whatever was collected is returned. Callers of this
                // overload never see an exception from here.
                Log.Exception(ex);
                // Return the empty list in case exception occurred.
                return list;
            }

            return list;
        }

        /// <summary>
        /// Search for signals on the IO System.
        /// </summary>
        /// <param name="filter"><see cref="IOFilterType"/></param>
        /// <param name="name">The name pattern to match. '*' and '?' wildcards are supported.</param>
        /// <param name="category">Search category.</param>
        /// <param name="states">Read extended signal states (value, blocked, sim, ...). If this parameter is false, then signal values are updated without any intermediate signal read.</param>
        /// <returns>List of Signals</returns>
        public virtual IList<IOSignal> GetSignals(IOFilterType filter, string name, string category, bool states)
        {
            try
            {
                // Store the search method and its values in the struct used for search parameters.
                SignalSearchProperties searchProp = new SignalSearchProperties();

                // String.Equals(null, "") is false, so a null name still adds the Name method,
                // with nothing after "-Name".
                if (!String.Equals(name, String.Empty))
                {
                    searchProp.Name = name;
                    searchProp.Method |= SignalSearchMethod.Name;
                }
                if (!String.Equals(category, String.Empty))
                {
                    searchProp.Category = category;
                    // Note: This SignalSearchMethod.CategoryPON is still here for backwards compatibility.
                    searchProp.Method |= SignalSearchMethod.CategoryPON;
                }

                // Return the list of signals searched for using the configured filter.
                return GetSignals(filter, searchProp, states);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }

        }

        /// <summary>
        /// Search for signals on the IO System.
        /// </summary>
        /// <param name="filter"><see cref="IOFilterType"/>.</param>
        /// <returns>A list of all signals with the given filter.</returns>
        public virtual IList<IOSignal> GetSignals(IOFilterType filter)
        {
            try
            {
                // A plain filter search reads without extended states.
                return GetSignals(filter, new SignalSearchProperties(), false);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }
        }

        /// <summary>
        /// Get signals of the specified type.
        /// </summary>
        /// <param name="filter"><see cref="IOFilterType"/></param>
        /// <param name="states">Read extended signal states (value, blocked, sim, ...). If this parameter is false, then signal values are updated without any intermediate signal read.</param>
        /// <param name="blocked">State of signal to filter.</param>
        /// <returns>List of signals.</returns>
        public virtual IList<IOSignal> GetSignals(IOFilterType filter, bool states, bool blocked)
        {
            try
            {
                return GetSignals(filter, string.Empty, states, blocked);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }

        }

        /// <summary>
        /// Get signals of the specified type and name.
        /// </summary>
        /// <param name="filter"><see cref="IOFilterType"/></param>
        /// <param name="name">The name pattern to match. '*' and '?' wildcards are supported.</param>
        /// <param name="states">Read extended signal states (value, blocked, sim, ...). If this parameter is false, then signal values are updated without any intermediate signal read.</param>
        /// <returns>List of signals.</returns>
        public virtual IList<IOSignal> GetSignals(IOFilterType filter, string name, bool states, bool blocked)
        {
            try
            {
                return GetSignals(filter, name, string.Empty, states, blocked);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }
        }

        /// <summary>
        /// Get signals
        /// </summary>
        /// <param name="filter"><see cref="IOFilterType"/>.</param>
        /// <param name="name">The name pattern to match. '*' and '?' wildcards are supported.</param>
        /// <param name="category">Search category.</param>
        /// <param name="states">Read extended signal states (value, blocked, sim, ...). If this parameter is false, then signal values are updated without any intermediate signal read.</param>
        /// <param name="blocked">State of signal to filter.</param>
        /// <returns></returns>
        public virtual IList<IOSignal> GetSignals(IOFilterType filter, string name, string category, bool states, bool blocked)
        {
            try
            {
                // Store the search method and its values in the struct used for search parameters.
                SignalSearchProperties searchProp = new SignalSearchProperties();
                searchProp.Blocked = blocked;
                // The Blocked method is always set, so these overloads return either blocked or
                // unblocked signals, never both. A Safety filter clears this again in the core
                // overload.
                searchProp.Method = SignalSearchMethod.Blocked;

                if (!String.Equals(name, String.Empty))
                {
                    searchProp.Name = name;
                    searchProp.Method |= SignalSearchMethod.Name;
                }
                if (!String.Equals(category, String.Empty))
                {
                    searchProp.Category = category;
                    // Note: This SignalSearchMethod.CategoryPON is still here for backwards compability.
                    searchProp.Method |= SignalSearchMethod.CategoryPON;
                }

                // Return the list of signals searched for using the configured filter.
                return GetSignals(filter, searchProp, states);

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }
        }

        /// <summary>
        /// Send a signal search request to the controller.
        /// </summary>
        /// <param name="prop">First set of search properties.</param>
        /// <param name="prop2">Second set of search properties.</param>
        /// <param name="extended">Read extended signal states.</param>
        /// <returns>An array of controller variable names that matched the given search properties.</returns>
        private string[] SearchSignals(SignalSearchProperties prop, SignalSearchProperties prop2, bool extended)
        {
            StringBuilder sarg;
            int value;
            try
            {
                sarg = new StringBuilder();

                value = (int)prop.Method;
                sarg.Append("-Method ");
                sarg.Append(value.ToString());
                value = prop.Inverted ? 1 : 0;
                sarg.Append(" -Invert ");
                sarg.Append(value.ToString());
                value = extended ? 1 : 0;
                sarg.Append(" -Ex ");
                sarg.Append(value.ToString());
                if ((prop.Method & SignalSearchMethod.Name) > 0)
                {
                    sarg.Append(" -Name ");
                    sarg.Append(prop.Name);
                }
                if ((prop.Method & SignalSearchMethod.Type) > 0)
                {
                    sarg.Append(" -Type ");
                    sarg.Append(((int)prop.Type).ToString());
                }
                if ((prop.Method & SignalSearchMethod.Unit) > 0)
                {
                    sarg.Append(" -Unit ");
                    sarg.Append(prop.Unit);
                }
                if ((prop.Method & SignalSearchMethod.Bus) > 0)
                {
                    sarg.Append(" -Bus ");
                    sarg.Append(prop.Bus);
                }
                if (((prop.Method & SignalSearchMethod.CategoryPON) > 0) || ((prop.Method & SignalSearchMethod.CategoryRCP) > 0))
                {
                    sarg.Append(" -Category ");
                    sarg.Append(prop.Category);
                }
                if ((prop.Method & SignalSearchMethod.Blocked) > 0)
                {
                    value = prop.Blocked ? 1 : 0;
                    sarg.Append(" -Blocked ");
                    sarg.Append(value);
                }

                value = (int)prop2.Method;
                sarg.Append(" -Method2 ");
                sarg.Append(value.ToString());
                value = prop2.Inverted ? 1 : 0;
                sarg.Append(" -Invert2 ");
                sarg.Append(value.ToString());
                value = extended ? 1 : 0;
                sarg.Append(" -Ex2 ");
                sarg.Append(value.ToString());
                if ((prop2.Method & SignalSearchMethod.Name) > 0)
                {
                    sarg.Append(" -Name2 ");
                    sarg.Append(prop2.Name);
                }
                if ((prop2.Method & SignalSearchMethod.Type) > 0)
                {
                    sarg.Append(" -Type2 ");
                    sarg.Append(((int)prop2.Type).ToString());
                }
                if ((prop2.Method & SignalSearchMethod.Unit) > 0)
                {
                    sarg.Append(" -Unit2 ");
                    sarg.Append(prop2.Unit);
                }
                if ((prop2.Method & SignalSearchMethod.Bus) > 0)
                {
                    sarg.Append(" -Bus2 ");
                    sarg.Append(prop2.Bus);
                }
                if ((prop2.Method & SignalSearchMethod.CategoryPON) > 0 || (prop2.Method & SignalSearchMethod.CategoryRCP) > 0)
                {
                    sarg.Append(" -Category2 ");
                    sarg.Append(prop2.Category);
                }
                if ((prop2.Method & SignalSearchMethod.Blocked) > 0)
                {
                    value = prop2.Blocked ? 1 : 0;
                    sarg.Append(" -Blocked2 ");
                    sarg.Append(value);
                }

                // Send the search request to the controller and return the list of signals
                return RCP.GetArray(Url, "SignalSearch", sarg.ToString());
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }
        }

        /// <summary>
        /// Get a signal by its name.
        /// </summary>
        /// <param name="name">The name of the signal to get.</param>
        /// <returns>The Signal matching the given name or null if not found.</returns>
        public IOSignal GetSignal(String name)
        {
            // Looks only in the cached list, case-insensitively. The first call triggers the full
            // load, and signals not in the cache give null.
            IList<IOSignal> signals = Signals;
            foreach (IOSignal signal in signals)
            {
                if (signal.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return signal;
                }
            }
            return null;
        }

        internal IOSignal GetSafetySignal(string safetySignalName)
        {
            // Runs a new controller search on every call. Signals already in the cache are still
            // returned as their cached instances.
            IList<IOSignal> safetySignals = GetSignals(IOFilterType.Safety);
            foreach (IOSignal signal in safetySignals)
            {
                if (signal.Name.Equals(safetySignalName, StringComparison.OrdinalIgnoreCase))
                {
                    return signal;
                }
            }
            return null;
        }

        /// <summary>
        /// Filter a list of IO signals by its type, i.e. digital/analog/group, input/output.
        /// </summary>
        /// <param name="signals">The signals to filter.</param>
        /// <param name="filter">Filter flag list for the wanted signal(s).</param>
        /// <returns></returns>
        public static IList<IOSignal> FilterSignals(IList<IOSignal> signals, IOSignalType filter)
        {
            List<IOSignal> filteredSignals = new List<IOSignal>();

            foreach (IOSignal signal in signals)
            {
                // A filter with no direction bits accepts any direction, and the same holds for
                // kind bits. Digital|Output keeps only digital outputs, Input keeps every input,
                // and None keeps everything. A signal whose Type lacks bits from a group the
                // filter constrains is dropped.
                if ((filter & IOSignalType.DirectionType) == 0 ||
                    ((signal.Type & filter & IOSignalType.DirectionType) != 0))
                {
                    if ((filter & IOSignalType.DefinitionType) == 0 ||
                        ((signal.Type & filter & IOSignalType.DefinitionType) != 0))
                    {
                        filteredSignals.Add(signal);
                    }
                }
            }
            return filteredSignals.AsReadOnly();
        }

        /// <summary>
        /// Filter a list of IO Signals to contain only signals with the specified unit.
        /// </summary>
        /// <param name="signals">Signals to filter.</param>
        /// <param name="unit">Unit to match.</param>
        /// <returns>List of signals with the specified unit.</returns>
        public static IList<IOSignal> FilterSignals(IList<IOSignal> signals, String unit)
        {
            List<IOSignal> signalsLst = new List<IOSignal>();
            foreach (IOSignal signal in signals)
            {
                // Unit comes from a Split field in the IOSignal constructor, so it is never null
                // for signals built there.
                if (signal.Unit.Equals(unit, StringComparison.OrdinalIgnoreCase))
                {
                    signalsLst.Add(signal);
                }
            }
            return signalsLst.AsReadOnly();
        }

        /// <summary>
        /// Filter a list of IO Signals to contain only common IO Signals.
        /// </summary>
        /// <param name="signals">Signals to filter.</param>
        /// <returns>List of common signals.</returns>
        public static IList<IOSignal> FilterSignalsCommon(Controller controller, IList<IOSignal> signals)
        {
            List<IOSignal> lstResult = new List<IOSignal>();

            // Retrieve the type of the IO Most Common signal index.
            DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Type type = controller.Configuration.GetDomain("MMC").GetType("IO_MOST_COMMON");

            // Without the IO_MOST_COMMON type, the result is empty.
            if (type == null)
            {
                return lstResult;
            }

            // Return a list of signals matching the names of the IO Most Common signal index.
            foreach (IOSignal signal in signals)
            {
                foreach (DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Attribute attribute in type.Attributes)
                {
                    // A signal is added once for each attribute whose cached signal_name matches
                    // it, compared case-insensitively.
                    if (signal.Name.Equals(attribute.GetCachedValue("signal_name"), StringComparison.OrdinalIgnoreCase))
                    {
                        lstResult.Add(signal);
                    }
                }
            }

            return lstResult.AsReadOnly();
        }

        /// <summary>
        /// Set all simulated signals to be un-blocked.
        /// </summary>
        public void UnblockAllSignals()
        {
            string valStr;
            // The per-signal blocked flags held by IOSignal objects are not touched here. They
            // change only through later events or setter calls.
            this.RCP.Set(Url, "UnBlockAll", "", out valStr);
        }

        #endregion
    }
    #endregion
}
