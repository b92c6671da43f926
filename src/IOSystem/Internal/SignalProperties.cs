/*
 * Parses the property text of an I/O signal into LogicalState and ValueQuality, both of which
 * start as Unknown. The text must be "-Value " followed by exactly eight slash-separated fields,
 * where the first is D or A, the second is the blocked state and the eighth is the quality. Bad
 * input is logged or ignored and leaves the values as Unknown.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem.Internal
{
    internal class SignalProperties
    {
        public RobIOSignalLogicalState LogicalState { get; private set; }

        public RobIOSignalValueQuality ValueQuality { get; private set; }

        internal SignalProperties(string properties)
        {
            // Any exception, such as null input failing in StartsWith, is logged and leaves both
            // values as Unknown.
            try
            {
                LogicalState = RobIOSignalLogicalState.Unknown;
                ValueQuality = RobIOSignalValueQuality.Unknown;
                UnpackProperties(properties);
            }
            catch (Exception ex)
            {
                Logging.Log.Exception(ex);
            }
        }

        private void UnpackProperties(string data)
        {
            // The prefix check is case-sensitive and includes the trailing space, matching the
            // seven characters removed below.
            if (!data.StartsWith("-Value "))
            {
                Logging.Log.Msg(Logging.Log.Severity.Alert, "UnpackProperties - Invalid data");

                return;
            }

            data = data.Remove(0, 7);
            string[] items = data.Split(new char[] { '/' });
            // Text with any field count other than eight returns silently, without logging.
            if (items.Length != 8)
            {
                return;
            }

            if (!items[0].Equals("D", StringComparison.OrdinalIgnoreCase) &&
                !items[0].Equals("A", StringComparison.OrdinalIgnoreCase))
            {
                Logging.Log.Msg(Logging.Log.Severity.Alert, "Invalid type of data");
                return;
            }

            // LogicalState
            switch (items[1])
            {
                case "b":
                    {
                        LogicalState = RobIOSignalLogicalState.Blocked;
                        break;
                    }
                case "u":
                    {
                        LogicalState = RobIOSignalLogicalState.Unblocked;
                        break;
                    }
                default:
                    {
                        LogicalState = RobIOSignalLogicalState.Unknown;
                        break;
                    }
            }

            // ValueQuality
            switch (items[7])
            {
                // For "-Value D/u/x/x/x/x/x/1", the signal becomes Unblocked with Good quality. A
                // last field of "2" gives Bad, and anything else gives Unknown.
                case "1":
                    {
                        ValueQuality = RobIOSignalValueQuality.Good;
                        break;
                    }
                case "2":
                    {
                        ValueQuality = RobIOSignalValueQuality.Bad;
                        break;
                    }
                default:
                    {
                        ValueQuality = RobIOSignalValueQuality.Unknown;
                        break;
                    }
            }
        }
    }
}
