namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Module symbol.
    /// </summary>
    public class Module : RobSymbolBase
    {
        private readonly int _changeCount;
        private readonly int _changed;
        private readonly int _encode;
        private readonly int _named;
        private readonly int _noStepIn;
        private readonly int _noView;
        private readonly int _readOnly;
        private readonly int _sysMod;
        private readonly long _time;
        private readonly int _viewOnly;
        private readonly string _fileName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the Module class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The url.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The encoding format version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal Module(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {
            // Reads the fields in a fixed order. A version 0 module consumes twelve entries and
            // any later version consumes eleven.
            try
            {
                this._named = int.Parse(robSymbols[index++]);
                this._sysMod = int.Parse(robSymbols[index++]);
                this._encode = int.Parse(robSymbols[index++]);
                this._noView = int.Parse(robSymbols[index++]);
                this._noStepIn = int.Parse(robSymbols[index++]);
                this._viewOnly = int.Parse(robSymbols[index++]);
                this._readOnly = int.Parse(robSymbols[index++]);
                this._fileName = robSymbols[index++];
                this._time = long.Parse(robSymbols[index++]);
                this._changed = int.Parse(robSymbols[index++]);

                // Encodings older than version 1 carry one extra entry between the changed flag
                // and the change count. It is skipped without parsing, so its content is never
                // checked.
                if (version < 1)
                {
                    index++; // This bit is no longer used 
                }

                this._changeCount = int.Parse(robSymbols[index++]);
            }
            catch (Exception e)
            {
                // Logs and rethrows with the original stack trace, and the index is left past the
                // entry that failed.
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
        /// Gets a value indicating whether the module is a system module or not.
        /// </summary>
        public bool SysMod
        {
            get
            {
                // This flag and the flags below count any positive value as true. Zero and
                // negative values read as false.
                return this._sysMod > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the module is encoded or not.
        /// </summary>
        public bool Encode
        {
            get
            {
                return this._encode > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the module is viewable or not.
        /// </summary>
        public bool NoView
        {
            get
            {
                return this._noView > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the module is step-in-able or not.
        /// </summary>
        public bool NoStepIn
        {
            get
            {
                return this._noStepIn > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the module can be loaded with viewable declaration only or not.
        /// </summary>
        public bool ViewOnly
        {
            get
            {
                return this._viewOnly > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the module can be loaded as read only or not.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this._readOnly > 0;
            }
        }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string FileName
        {
            get
            {
                return this._fileName;
            }
        }

        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        public long Time
        {
            get
            {
                return this._time;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the module has been changed or not.
        /// </summary>
        public int Changed
        {
            // Unlike the other flags, this one is exposed as the raw integer rather than a bool.
            get
            {
                return this._changed;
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

        /// <summary>
        /// Gets a value indicating wether changes to the rapid program should be ignored or not.
        /// </summary>
        public bool IgnoreChanges
        {
            get
            {
                // Encode and NoView do not take part here. An encoded module that is not
                // view-only, read-only or a system module does not ignore changes.
                return this.ViewOnly || this.ReadOnly || this.SysMod;
            }
        }

        /// <summary>
        /// Gets a value indicating wether rapid programs can be to the controller or not.
        /// </summary>
        public bool Writable
        {
            get
            {
                // SysMod does not take part here. A system module can be Writable while
                // IgnoreChanges is also true.
                return !this.ReadOnly && !this.ViewOnly && !this.Encode && !this.NoView;
            }
        }
    }
}
