/*
 * Exception for a format error that writes an error log entry when it is constructed.
 */
using DRAVEVIO.Robotics.Paint.Logging;
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    /// <summary>
    /// Represents a RapFormatException class.
    /// </summary>
    public class RapFormatException : Exception
    {
        internal RapFormatException(string message, ExceptionType exceptionType, string context)
            : base(message)
        {
            // Logs at construction, even if the exception is never thrown.
            Log.Msg(Log.Severity.Error, message + " - Format error on : " + (context));
        }
    }
}
