namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Rapid Peristent symbol.
    /// </summary>
    public class Persistent : RobSymbolBase
    {
        private readonly int[] _dim;
        private readonly int _heap;
        private readonly int _linked;
        private readonly int _local;
        private readonly int _named;
        private readonly int _nDim;
        private readonly int _refCount;
        private readonly int _readOnly;
        private readonly int _storage;
        private readonly int _taskPers;
        private readonly string _datTyp = string.Empty;
        private readonly string _typUrl = string.Empty;

        /// <summary>
        /// Initializes a new instance of the Persistent class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The url.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The encoding format version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal Persistent(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {
            // Reads the fields in a fixed order and then one entry per dimension. Version 0 has no
            // task-pers field, so nDim 2 consumes ten entries under version 0 and eleven
            // otherwise.
            try
            {
                this._named = int.Parse(robSymbols[index++]);
                this._linked = int.Parse(robSymbols[index++]);
                this._local = int.Parse(robSymbols[index++]);

                // Older encodings have no task-pers field. Zero is substituted without moving the
                // index, so the type URL is read from the next entry.
                if (version < 1)
                {
                    this._taskPers = 0;
                }
                else
                {
                    // This is the only version-dependent field, and it must be read between local
                    // and the type URL for the later fields to line up.
                    this._taskPers = int.Parse(robSymbols[index++]);
                }

                this._typUrl = robSymbols[index++];
                this._datTyp = robSymbols[index++];
                this._nDim = int.Parse(robSymbols[index++]);
                this._readOnly = int.Parse(robSymbols[index++]);
                this._storage = int.Parse(robSymbols[index++]);
                this._heap = int.Parse(robSymbols[index++]);
                // The field is readonly and set only here, so RefCount is always zero for a
                // Persistent.
                this._refCount = 0;
                // A negative count makes the array creation throw an OverflowException. A zero
                // count gives an empty array and reads no further entries.
                this._dim = new int[this._nDim];

                for (int i = 0; i < this._nDim; i++)
                {
                    // Dimension sizes must follow the heap field directly and match the count read
                    // above. Otherwise the next symbol's fields are taken as sizes.
                    this._dim[i] = int.Parse(robSymbols[index++]);
                }

                this.values.Add(RobSymbolBase.NAME_OF_DATATYPE, this._datTyp);
                this.values.Add(RobSymbolBase.TYPURL, this._typUrl);
            }
            catch (Exception e)
            {
                // Logs and rethrows with the original stack trace, and the index is left past the
                // entry that failed to parse.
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
        /// Gets the linked.
        /// </summary>
        public int Linked
        {
            get
            {
                return this._linked;
            }
        }

        /// <summary>
        /// Gets the local.
        /// </summary>
        public int Local
        {
            get
            {
                return this._local;
            }
        }

        /// <summary>
        /// Gets the type URL.
        /// </summary>
        public string TypUrl
        {
            get
            {
                return this._typUrl;
            }
        }

        /// <summary>
        /// Gets the data type.
        /// </summary>
        public string DatTyp
        {
            get
            {
                return this._datTyp;
            }
        }

        /// <summary>
        /// Gets the number of dimensions.
        /// </summary>
        public int NDim
        {
            get
            {
                return this._nDim;
            }
        }

        /// <summary>
        /// Gets the read only.
        /// </summary>
        public int ReadOnly
        {
            get
            {
                return this._readOnly;
            }
        }

        /// <summary>
        /// Gets the storage.
        /// </summary>
        public int Storage
        {
            get
            {
                return this._storage;
            }
        }

        /// <summary>
        /// Gets the heap.
        /// </summary>
        public int Heap
        {
            get
            {
                return this._heap;
            }
        }

        /// <summary>
        /// Gets the ref count.
        /// </summary>
        public int RefCount
        {
            get
            {
                return this._refCount;
            }
        }

        /// <summary>
        /// Gets the dim.
        /// </summary>
        public int[] Dim
        {
            get
            {
                return this._dim;
            }
        }

        /// <summary>
        /// Gets the task pers.
        /// </summary>
        public int TaskPers
        {
            get
            {
                return this._taskPers;
            }
        }
    }
}
