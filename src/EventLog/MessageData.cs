/*
 * Holds one event log entry as public fields; because it is a struct, assignment copies the
 * fields, while the Params array reference stays shared.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog
{
    /// <summary>
    /// Represents a message from Event Log
    /// </summary>
    internal struct MessageData
    {
        public int SequenceNumber;

        public int Domain;

        public EventType Type;

        public int Number;

        public string Target;

        public string[] Params;

        public DateTime Time;

        public string Text;
    }
    
}
