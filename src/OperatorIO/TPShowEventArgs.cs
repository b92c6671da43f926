using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.OperatorIO
{
    /// <summary>
    /// TPShow event arguments.
    /// </summary>
    public class TPShowEventArgs : OperatorIOEventArgs
    {
        private string[] _fields;

        /// <summary>
        /// Gets the field specifying the instrunction name of the TPShow instruction calling the event. Has to be "TPShow".
        /// </summary>
        /// <value>The name of the instruction.</value>
        public string InstructionName
        {
            get
            { return this._fields[0]; }
        }

        /// <summary>
        /// Gets the field contianing the event type. Specifies in this case the last instruction executed in Rapid.
        /// </summary>
        /// <value>The type of the event.</value>
        public string EventType
        {
            get
            { return this._fields[1]; }
        }

        /// <summary>
        /// Gets the name of the Rapid variable containing the <see cref="UiData"/>.
        /// </summary>
        /// <value>The URL.</value>
        internal override string Url
        {
            get
            { return this._fields[2]; }
        }

        /// <summary>
        /// Gets the name of the Rapid module containing the variable containing the <see cref="UiData"/>.
        /// </summary>
        /// <value>The execution level.</value>
        public string ExecutionLevel
        {
            get
            { return this._fields[3]; }
        }

        /// <summary>
        /// Gets the variable containing the event data.
        /// </summary>
        /// <value>The UI data.</value>
        public string UiData
        {
            // Drops the first character and everything from the last double quote onward, e.g.
            // "\"Hello\"" gives LastIndexOf 6, then Substring(1, 5) gives Hello. Throws if the
            // only quote is at index 0 or there is none.
            get
            { return this._fields[4].Substring(1, this._fields[4].LastIndexOf("\"") - 1); }
        }

        internal TPShowEventArgs(string[] fields)
        {
            // The array is kept by reference, not copied. Nothing checks its length, so each
            // getter throws IndexOutOfRangeException if its index (0 to 4) is missing.
            this._fields = fields;
        }
    }
}
