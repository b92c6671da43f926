/*
 * Event log severity flags; All is 7, the three severities combined, and None is zero.
 */
using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog
{
    [Flags]
    public enum EventType
    {
        None = 0,
        Error = 1,
        Information = 2,
        Warning = 4,
        All = 7
    }

}
