using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem
{
    /// <summary>
    /// Defines search properties for letting the Rapid dictionary search for a signal by name
    /// </summary>
    public struct SignalSearchProperties
    {
        /// <summary>
        /// A struct is copied on assignment, so changing a property on a copy leaves the original
        /// unchanged. A default instance has null strings, both flags false, Mark zero, and Method
        /// and Type at their zero enum values.
        /// </summary>
        private SignalSearchMethod _method;
        private bool _inverted;
        /// <summary>
        /// Starts false in a default instance, which matches the documented default for Blocked.
        /// </summary>
        private bool _blocked;
        private RobIOSignalType _type;
        private string _name;
        private string _unit;
        private string _bus;
        private string _category;
        /// <summary>
        /// Only code in this assembly can set Mark, so public callers always leave it at zero.
        /// </summary>
        private Int32 _mark;

        /// <summary>
        /// Gets or sets the signal search method. Specifies whether the search is to return unique Frames, unique signal, or all matching signals
        /// </summary>
        public SignalSearchMethod Method
        {
            get { return _method; }
            set { _method = value; }
        }
        /// <summary>
        /// Gets or sets the inverted value of the signal. Specifies if the signals are to be found inverted or not.
        /// </summary>
        public bool Inverted
        {
            get { return _inverted; }
            set { _inverted = value; }
        }
        /// <summary>
        /// Gets or sets the name on the signal(s) to be searched for. This field is wildcard protected
        /// </summary>
        public string Name
        {
            get { return _name; }
            // None of the string setters check anything, so null, empty or wildcard text is stored
            // exactly as given.
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the type of the signal(s) to be searched for
        /// </summary>
        public RobIOSignalType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// Gets or sets the unit of signal(s) to search for. This field is wildcard protected.
        /// </summary>
        /// <remarks>If the search method is set to unique signal this field will not be used.</remarks>
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
        /// <summary>
        /// Gets or sets the bus of the signal(s) to be searched for.
        /// </summary>
        /// <remarks>If the search method is set to unique signal this field will not be used.</remarks>
        public string Bus
        {
            get { return _bus; }
            set { _bus = value; }
        }
        /// <summary>
        /// Gets or sets the signal category to search for.
        /// </summary>
        /// <remarks>If the search method is set to unique signal this field will not be used.</remarks>
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }
        /// <summary>
        /// Gets or sets whether blocked signals should be included in the search. Default value = false.
        /// </summary>
        public bool Blocked
        {
            get { return _blocked; }
            set { _blocked = value; }
        }

        /// <summary>
        /// Gets or sets an internal marker value used for sending search properties over the wire.
        /// </summary>
        internal Int32 Mark
        {
            get { return _mark; }
            set { _mark = value; }
        }
    }


}
