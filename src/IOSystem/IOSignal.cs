/*
 * Models one controller IO signal, built from a semicolon-separated descriptor, and reads and
 * writes its value and blocked state with RCP Get/Set calls on the signal's URL. Value reads go to
 * the controller on demand unless an event subscription keeps the cached value current. The first
 * ValueChanged subscriber hooks a private Changed event, whose first handler opens a
 * "StateAndValue" controller subscription; removing the last handler closes it. Incoming event
 * text is parsed into blocked state, quality and value, then Changed fires and relays the cached
 * value to ValueChanged handlers. Min and max readers query configuration paths derived from the
 * signal URL.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem.Internal;
using DRAVEVIO.Robotics.Paint.Convert;
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem
{
    public class IOSignal : RobotClient, IComparable
    {
        /// <summary>
        /// When true, the Value getter returns the cached value without reading from the
        /// controller, as it also does while _eventSubscription is set.
        /// </summary>
        private bool _subscriptionInProgress;
        protected bool _blocked;
        protected double _value;
        /// <summary>
        /// Non-null from the first Changed handler until the last one is removed; the Value getter
        /// uses it to tell whether events keep _value current.
        /// </summary>
        private RobEventSubscription _eventSubscription;

        private enum RobEventPriority : uint
        {
            RobEventPriorityHigh = 4294967294u,
            RobEventPriorityNormal = 0u,
        }

        /// <summary>
        /// Backing delegate for the private Changed event; in the shown code its only handler is
        /// IOSignal_Changed, added by ValueChanged.
        /// </summary>
        private event Handler<RobotEventData> _changed;
        protected event Handler<IOSignal, double> _valueChanged;

        /// <summary>
        /// The URL segment is the text before the first ';', e.g. "DO1;..." gives
        /// ".../IOSIGNALS/DO1"; a descriptor with no ';' makes Substring throw before the field
        /// count is checked.
        /// </summary>
        internal IOSignal(IOSystem ioSystem, string signal, RobotCommunicationProtocol rcp)
            : base(ioSystem.Url + "/IOSIGNALS/" + signal.Substring(0, signal.IndexOf(';')), rcp)
        {
            Quality = RobIOSignalValueQuality.Unknown;
            Type = IOSignalType.None;

            var signalInformations = signal.Split(';');

            // Fields up to index 11 are read below, so at least twelve are required; fields 4 to 8
            // are not used.
            if (signalInformations.Length < 12)
            {
                throw new Exception(GetType().ToString() + "::IOSignal(...): Invalid signal format " + signal);
            }

            Name = signalInformations[0];

            var dataType = signalInformations[1];

            // The type field is decoded only when exactly seven characters long: character 5 gives
            // the kind and character 6 the direction, so any other length leaves Type as None.
            if (dataType.Length == 7)
            {
                switch (dataType[5])
                {
                    case 'D':
                        Type |= IOSignalType.Digital;
                        break;
                    case 'A':
                        Type |= IOSignalType.Analog;
                        break;
                    case 'G':
                        Type |= IOSignalType.Group;
                        break;
                    default:
                        break;
                }

                switch (dataType[6])
                {
                    case 'I':
                        Type |= IOSignalType.Input;
                        break;
                    case 'O':
                        Type |= IOSignalType.Output;
                        break;
                    default:
                        break;
                }
            }

            var blockedState = signalInformations[2];

            // Only "b" marks the signal blocked; every other text, including empty, means
            // unblocked.
            switch (blockedState)
            {
                case "b":
                    _blocked = true;
                    break;
                case "u":
                default:
                    _blocked = false;
                    break;
            }

            var quality = signalInformations[3];

            // Quality codes are "1" Good and "2" Bad; anything else is Unknown.
            switch (quality)
            {
                case "1":
                    Quality = RobIOSignalValueQuality.Good;
                    break;
                case "2":
                    Quality = RobIOSignalValueQuality.Bad;
                    break;
                case "0":
                default:
                    Quality = RobIOSignalValueQuality.Unknown;
                    break;
            }

            _value = signalInformations[9].ToDouble();
            Unit = signalInformations[10];
            // Case-sensitive Enum.Parse; a name not in IOAccessLevel throws ArgumentException and
            // the signal is not created.
            AccessLevel = (IOAccessLevel)(Enum.Parse(typeof(IOAccessLevel), signalInformations[11], false));
        }

        public string Name { get; private set; }
        public IOSignalType Type { get; private set; }
        public virtual bool Blocked
        {
            get { return _blocked; }
            set
            {
                string response;
                var result = default(uint);
                if (value)
                {
                    // The cached _blocked changes only when the controller answers SYS_CTRL_S_OK,
                    // so a rejected request leaves the property unchanged with no error raised.
                    result = RCP.Set(Url, "State", "-S blk", out response);
                }
                else
                {
                    result = RCP.Set(Url, "State", "-S unblk", out response);
                }

                if (result == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    _blocked = value;
                }
            }
        }
        public RobIOSignalValueQuality Quality { get; private set; }
        public IOAccessLevel AccessLevel { get; private set; }
        public string Unit { get; private set; }
        internal SignalProperties GetSignalProperties()
        {
            string properties;
            // The return code is ignored, so SignalProperties receives whatever string came back,
            // even after a failed call.
            RCP.Get(Url, "Prop", "", out properties);
            return new SignalProperties(properties);
        }

        public virtual double Value
        {
            get
            {
                // While a subscription exists or is marked in progress, events refresh _value, so
                // no round trip is made.
                if (_eventSubscription != null || _subscriptionInProgress) return _value;

                // If the read fails, _value is left as it was and the previous value is returned.
                ReadSignal();
                return _value;
            }
            set
            {
                // _value is not updated here; the written value shows up on the next read or
                // subscription event, and the Set return code is ignored.
                string result;

                StringBuilder options = new StringBuilder();
                // Only analog signals get "A"; digital, group and untyped signals are all written
                // as "D".
                if ((Type & IOSignalType.DefinitionType) != IOSignalType.Analog)
                    options.Append("D ");
                else
                    options.Append("A ");

                options.Append("-Mode ");
                options.Append("Valu");
                options.Append(" -Delay ");
                options.Append(0);
                options.Append(" -ActPulse ");
                options.Append(0);
                options.Append(" -PasPulse ");
                options.Append(0);
                options.Append(" -PulseNo ");
                options.Append(0);
                options.Append(" -Value ");
                // For value 1.5 on an analog signal the options are "A -Mode Valu -Delay 0
                // -ActPulse 0 -PasPulse 0 -PulseNo 0 -Value 1.5"; invariant culture keeps '.' as
                // the decimal separator.
                options.Append(value.ToString(CultureInfo.InvariantCulture));

                RCP.Set(Url, "Write", options.ToString(), out result);


            }
        }


        private void ReadSignal()
        {
            string data;
            uint result = RCP.Get(Url, "Read", "-Mode Valu", out data);
            if (result == RobReturnCodes.SYS_CTRL_S_OK)
            {
                UnpackRead(data);
            }
        }
        //data = "-Value 0/0/0/0.000000/0"
        private void UnpackRead(string data)
        {
            if (!data.StartsWith("-Value "))
            {
                Log.Msg(Log.Severity.Error, "UnpackRead - Invalid data");
                return;
            }

            // Strips the seven-character "-Value " prefix; for the sample above the split gives
            // five parts, value "0.000000" at index 3 and quality "0" at index 4.
            data = data.Remove(0, 7);
            string[] values = data.Split('/');

            // Quality is set before the value is parsed, so a number that fails to parse leaves
            // the new quality paired with the old value.
            switch (values[4])
            {
                case "1":
                    Quality = RobIOSignalValueQuality.Good;
                    break;
                case "2":
                    Quality = RobIOSignalValueQuality.Bad;
                    break;
                case "0":
                default:
                    Quality = RobIOSignalValueQuality.Unknown;
                    break;
            }

            try
            {
                _value = values[3].ToDouble();
            }
            catch (Exception e)
            {
                Log.Exception(e, Log.Severity.Error);
            }
        }


        private event Handler<RobotEventData> Changed
        {
            add
            {
                // The first handler creates the controller subscription; _subscriptionInProgress
                // is set to the negation of Subscribe's result, while _eventSubscription stays set
                // either way.
                if (_changed == null || _changed.GetInvocationList().Length < 1)
                {
                    _changed += value;
                    _eventSubscription = new RobEventSubscription(Url, "StateAndValue", string.Empty, UnpackStateAndValue);
                    _subscriptionInProgress = !RCP.Subscribe(_eventSubscription);
                }
                else
                {
                    _changed += value;
                }
            }
            remove
            {
                _changed -= value;
                // When the last handler leaves, the controller subscription is closed and cleared
                // so the Value getter polls again, unless _subscriptionInProgress is still true,
                // which this path does not reset.
                if (_changed == null || _changed.GetInvocationList().Length < 1)
                {
                    RCP.Unsubscribe(_eventSubscription);
                    _eventSubscription = null;
                }
            }
        }
        public virtual event Handler<IOSignal, double> ValueChanged
        {
            add
            {
                // The first ValueChanged subscriber chains IOSignal_Changed onto Changed, which in
                // turn opens the controller subscription.
                if (_changed == null || _changed.GetInvocationList().Length < 1)
                {
                    _valueChanged += value;
                    Changed += IOSignal_Changed;
                }
                else
                {
                    _valueChanged += value;
                }
            }
            remove
            {
                _valueChanged -= value;
                // After the last subscriber leaves, IOSignal_Changed is detached, so Changed's
                // remove accessor can close the subscription.
                if (_valueChanged == null || _valueChanged.GetInvocationList().Length < 1)
                {
                    Changed -= IOSignal_Changed;
                    _valueChanged = null;
                }
            }
        }
        private void UnpackStateAndValue(RobotEventData robotEventData)
        {
            if (robotEventData == null)
            {
                Log.Msg(Log.Severity.Error, "UnpackStateAndValue - robotEventData is NULL!");
                return;
            }

            string data;
            data = robotEventData.Data;

            // Expected form is "-V " followed by six '/'-separated fields, e.g. "-V a/u/c/d/2.5/1"
            // gives unblocked, value 2.5, quality Good; fields 0, 2 and 3 are not read.
            if (!data.StartsWith("-V "))
            {
                Log.Msg(Log.Severity.Error, "UnpackStateAndValue - Invalid data");
                return;
            }

            data = data.Remove(0, 3);
            // Trailing NUL characters are trimmed first so the last field compares cleanly against
            // the quality codes.
            var values = data.Trim(new[] { '\0' }).Split('/');

            // Messages with any other field count are dropped silently and no Changed event fires.
            if (values.Length != 6)
            {
                return;
            }

            switch (values[1])
            {
                case "b":
                    _blocked = true;
                    break;
                case "u":
                    _blocked = false;
                    break;
                // An unknown blocked letter is logged but keeps the previous state, and parsing
                // continues.
                default:
                    Log.Msg(Log.Severity.Error, GetType().ToString() + "::RobotEventHandler(...): Unknown blocked state");
                    break;
            }

            switch (values[5])
            {
                case "1":
                    Quality = RobIOSignalValueQuality.Good;
                    break;
                case "2":
                    Quality = RobIOSignalValueQuality.Bad;
                    break;
                case "0":
                default:
                    Quality = RobIOSignalValueQuality.Unknown;
                    break;
            }

            try
            {
                _value = values[4].ToDouble();
            }
            catch (Exception e)
            {
                // A failed value parse is logged and Changed still fires, carrying the previous
                // value.
                Log.Exception(e, Log.Severity.Error);
            }

            FireChanged(robotEventData);
        }

        private void IOSignal_Changed(RobotEventData sender)
        {
            // Copying the delegate to a local means a handler removed on another thread cannot
            // null it between the check and the call.
            Handler<IOSignal, double> valueChanged = _valueChanged;
            if (valueChanged != null)
            {
                // The event data is ignored; handlers receive the cached value just set by
                // UnpackStateAndValue.
                valueChanged(this, _value);
            }
        }

        private void FireChanged(RobotEventData robotEventData)
        {
            // Same local copy as in IOSignal_Changed, guarding against concurrent removal.
            Handler<RobotEventData> changed = _changed;
            if (changed != null)
            {
                changed(robotEventData);
            }
        }

        public override string ToString()
        {
            return Name;
        }
        public string SignalTypeString
        {
            get
            {
                StringBuilder type = new StringBuilder();
                // Rebuilds the last two characters of the type field, e.g. Digital|Output gives
                // "DO"; a signal of type None gives an empty string.
                if ((Type & IOSignalType.Analog) != 0)
                    type.Append("A");
                else if ((Type & IOSignalType.Digital) != 0)
                    type.Append("D");
                else if ((Type & IOSignalType.Group) != 0)
                    type.Append("G");

                if ((Type & IOSignalType.Input) != 0)
                    type.Append("I");
                else if ((Type & IOSignalType.Output) != 0)
                    type.Append("O");

                return type.ToString();
            }
        }

        private string GetConfiguration()
        {
            string config;
            // The return code is ignored; a failed call returns whatever text the out parameter
            // holds.
            RCP.Get(Url, "Cfg", "", out config);
            return config;
        }

        /// <summary>
        /// Reads the maximum value for the IO signal.
        /// </summary>
        /// <returns>
        /// The value only in the event of a successful read operation. Otherwise returns a zero.
        /// </returns>
        public virtual double ReadSignalMaxValue()
        {
            double maxValue = 0.0;

            // Group signals use their bit width, e.g. 8 bits gives 2^8 - 1 = 255; a width of 0
            // gives 0.
            if ((this.Type & IOSignalType.Group) != 0)
            {
                maxValue = System.Math.Pow(2, GetNumberOfSignalBits()) - 1;
            }
            else
            {
                string result;
                // The configuration path comes from cutting the URL at
                // "/IOSYSTEM/IOSIGNALS/<Name>", e.g. "X/IOSYSTEM/IOSIGNALS/do1" gives
                // "X/CONFIG/EIO/EIO_SIGNAL/do1/MaxLog"; if that text is absent, LastIndexOf
                // returns -1 and Substring throws.
                var signalContext = string.Format("{0}/CONFIG/EIO/EIO_SIGNAL/{1}/MaxLog",
                    base.Url.Substring(0, base.Url.LastIndexOf("/IOSYSTEM/IOSIGNALS/" + this.Name)),
                    this.Name);

                uint response = RCP.Get(signalContext, "Value", string.Empty, out result);
                if (response == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    // A successful response whose text is not a number throws FormatException
                    // rather than returning zero.
                    maxValue = double.Parse(result, CultureInfo.InvariantCulture);
                }
            }

            return maxValue;
        }

        private int GetNumberOfSignalBits()
        {
            string signalConfigurationString;
            uint responseCode = RCP.Get(this.Url, "Config", "-ConfType 1", out signalConfigurationString);

            var numberOfSignalBits = 0;
            // Both success codes are accepted here; any other result gives a width of 0.
            if (responseCode == RobReturnCodes.SYS_CTRL_S_OK || responseCode == RobReturnCodes.S_OK)
            {
                // The response is wrapped in a root element so that a fragment with several
                // top-level elements still parses; only the first SignalBits element is used, and
                // non-integer text throws.
                var xDocument = XDocument.Parse("<root>" + signalConfigurationString + "</root>");
                var xList = xDocument.Descendants("SignalBits");
                var signalBits = xList.Select(d => new { SignalBitsValue = int.Parse(d.Value, CultureInfo.InvariantCulture) }).FirstOrDefault();
                numberOfSignalBits = signalBits == null ? 0 : signalBits.SignalBitsValue;
            }

            return numberOfSignalBits;
        }

        /// <summary>
        /// Reads the minimum value for the IO signal.
        /// </summary>
        /// <returns>
        /// The value only in the event of a successful read operation. Otherwise returns a zero.
        /// </returns>
        public virtual double ReadSignalMinValue()
        {
            string result;
            // Uses the same path derivation as ReadSignalMaxValue with MinLog, and has no special
            // case for group signals.
            var signalContext = string.Format("{0}/CONFIG/EIO/EIO_SIGNAL/{1}/MinLog",
                base.Url.Substring(0, base.Url.LastIndexOf("/IOSYSTEM/IOSIGNALS/" + this.Name)),
                this.Name);

            uint response = RCP.Get(signalContext, "Value", string.Empty, out result);

            double minValue = 0.0;
            if (response == RobReturnCodes.SYS_CTRL_S_OK)
            {
                minValue = double.Parse(result, CultureInfo.InvariantCulture);
            }

            return minValue;
        }

        public void SetSubscriptionInProgress(bool value)
        {
            // Setting true makes the Value getter serve the cached value even without a
            // subscription.
            this._subscriptionInProgress = value;
        }

        int IComparable.CompareTo(object obj)
        {
            if (obj is IOSignal)
            {
                // Orders by Name using culture-sensitive string comparison; any other object,
                // including null, throws ArgumentException.
                return Name.CompareTo((obj as IOSignal).Name);
            }
            else
            {
                throw new ArgumentException("Object is not a " + GetType().ToString());
            }
        }
    }
}
