namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Rapid Function symbol.
    /// </summary>
    public class Function : RobSymbolBase
    {
        private readonly long _key;
        private readonly int _linked;
        private readonly int _local;
        private readonly int _named;
        private readonly int _nPar;
        private readonly int _refCount;
        private readonly int _storage;
        private readonly string _dataType = string.Empty;
        private readonly string _typeUrl = string.Empty;

        /// <summary>
        /// Initializes a new instance of the Function class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The url.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The encoding format version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal Function(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {
            // Reads exactly eight fields in this order. The key is read before storage here, which
            // is the reverse of Atomic.
            try
            {
                this._named = int.Parse(robSymbols[index++]);
                this._linked = int.Parse(robSymbols[index++]);
                this._local = int.Parse(robSymbols[index++]);
                this._typeUrl = robSymbols[index++];
                this._dataType = robSymbols[index++];
                // Only the count is stored. No parameter entries are consumed here, so the index
                // ends just past the storage field.
                this._nPar = int.Parse(robSymbols[index++]);
                this._key = long.Parse(robSymbols[index++]);
                this._storage = int.Parse(robSymbols[index++]);
                // The field is readonly and set only here, so RefCount is always zero for a
                // Function.
                this._refCount = 0;
                this.values.Add(RobSymbolBase.NAME_OF_DATATYPE, this._dataType);
                this.values.Add(RobSymbolBase.TYPURL, this._typeUrl);
            }
            catch (Exception e)
            {
                // Logs and rethrows with the original stack trace. Parse and index errors reach
                // the caller after the index has moved on.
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
        public string TypeUrl
        {
            get
            {
                return this._typeUrl;
            }
        }

        /// <summary>
        /// Gets the data type.
        /// </summary>
        public string DataType
        {
            get
            {
                return this._dataType;
            }
        }

        /// <summary>
        /// Gets the NPar.
        /// </summary>
        public int NPar
        {
            get
            {
                return this._nPar;
            }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public long Key
        {
            get
            {
                return this._key;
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
        /// Gets the ref count.
        /// </summary>
        public int RefCount
        {
            get
            {
                return this._refCount;
            }
        }
    }
}
