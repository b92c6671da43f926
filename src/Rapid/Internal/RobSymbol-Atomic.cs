namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Rapid Atomic symbol.
    /// </summary>
    public class Atomic : RobSymbolBase
    {
        private readonly int _arlType;
        private readonly long _key;
        private readonly int _named;
        private readonly int _refCount;
        private readonly long _size;
        private readonly int _storage;
        private readonly RobSymbolValueType _valueType;
        private readonly string _dataType = string.Empty;
        private readonly string _typeUrl = string.Empty;

        /// <summary>
        /// Initializes a new instance of the Atomic class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The url.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The encoding format version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal Atomic(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {
            // Reads exactly eight fields in this fixed order and leaves the caller's index just
            // past them, so the caller resumes at the next symbol. Reordering these reads would
            // misassign every later field.
            try
            {
                this._named = int.Parse(robSymbols[index++]);
                this._size = long.Parse(robSymbols[index++]);
                // The integer is cast without a range check, so a number with no matching
                // RobSymbolValueType member is stored as it is.
                this._valueType = (RobSymbolValueType)int.Parse(robSymbols[index++]);
                this._typeUrl = robSymbols[index++];
                this._dataType = robSymbols[index++];
                this._storage = int.Parse(robSymbols[index++]);
                this._arlType = int.Parse(robSymbols[index++]);
                // In this layout storage and the ARL type come before the key, while Function
                // reads its key before storage.
                this._key = long.Parse(robSymbols[index++]);
                // The field is readonly and set only here, so RefCount is always zero for an
                // Atomic.
                this._refCount = 0;
                // Also stores the data type and type URL under the base-class keys, so they can be
                // looked up by key as well as through the properties.
                this.values.Add(RobSymbolBase.NAME_OF_DATATYPE, this._dataType);
                this.values.Add(RobSymbolBase.TYPURL, this._typeUrl);
            }
            catch (Exception e)
            {
                // The bare throw keeps the original stack trace. A FormatException,
                // OverflowException or IndexOutOfRangeException reaches the caller after the index
                // has already moved past the field that failed.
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
        /// Gets the size.
        /// </summary>
        public long Size
        {
            get
            {
                return this._size;
            }
        }

        /// <summary>
        /// Gets the value type.
        /// </summary>
        public RobSymbolValueType ValueType
        {
            get
            {
                return this._valueType;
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
        /// Gets the type.
        /// </summary>
        public int ArlType
        {
            get
            {
                return this._arlType;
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
