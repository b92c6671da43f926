using System;
using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Logging
{
    /// <summary>
    /// Writes the library's log messages to standard error.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Severity of a message, from the least to the most important.
        /// </summary>
        public enum Severity
        {
            TRACE,
            Trace,
            VERBOSE,
            Debug3,
            Debug,
            CommDebug,
            DebugInfo,
            Info,
            Information,
            WARNING,
            Warning,
            ERROR,
            Error,
            Alert
        }

        /// <summary>
        /// Messages below this severity are not written.
        /// </summary>
        private const Severity Level = Severity.WARNING;

        public static void Msg(Severity severity, string message)
        {
            if (severity >= Level)
                Console.Error.WriteLine("{0:HH:mm:ss.fff} {1}: {2}", DateTime.Now, severity, message);
        }

        public static void Msg(Severity severity, string format, params object[] args)
        {
            Msg(severity, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public static void Exception(Exception exception)
        {
            Exception(exception, Severity.Error);
        }

        public static void Exception(Exception exception, Severity severity)
        {
            Msg(severity, exception.ToString());
        }
    }
}
