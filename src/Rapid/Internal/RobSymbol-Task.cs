namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Rapid Task symbol.
    /// </summary>
    public class Task : RobSymbolBase
    {
        private readonly int _changeCount;
        private readonly int _named;

        /// <summary>
        /// Initializes a new instance of the Task class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The url.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The encoding format version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal Task(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {
            try
            {
                this._named = int.Parse(robSymbols[index++]);

                // Encoding versions below 1 carry three extra elements after named. They are
                // skipped unread so that the change count is taken from the right element.
                if (version < 1)
                {
                    index += 3;
                }

                this._changeCount = int.Parse(robSymbols[index++]);
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown. Index is left past the element that
                // failed.
                Log.Exception(e);
                throw;
            }
        }

        /// <summary>
        /// Gets the named.
        /// </summary>
        public int Named
        {
            get
            {
                return this._named;
            }
        }

        /// <summary>
        /// Gets the change count.
        /// </summary>
        public int ChangeCount
        {
            get
            {
                return this._changeCount;
            }
        }
    }
}
