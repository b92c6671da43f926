namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Rapid Record symbol.
    /// </summary>
    public class Record : RobSymbolBase
    {
        private readonly int _arlType;
        private readonly long _key;
        private readonly int _local;
        private readonly int _named;
        private readonly int _nCom;
        private readonly int _refCount;
        private readonly long _size;
        private readonly int _storage;
        private readonly int _valueType;

        /// <summary>
        /// Initializes a new instance of the Record class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The url.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The encoding format version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal Record(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {
            try
            {
                // Eight fields in fixed order: named, local, size, value type, component count,
                // storage, ARL type, key. Here the key is last, unlike Procedure and Trap, so each
                // reader must follow its own type's layout.
                this._named = int.Parse(robSymbols[index++]);
                this._local = int.Parse(robSymbols[index++]);
                // Size and key are parsed as long and the rest as int. An int field outside the
                // int range throws OverflowException.
                this._size = long.Parse(robSymbols[index++]);
                this._valueType = int.Parse(robSymbols[index++]);
                this._nCom = int.Parse(robSymbols[index++]);
                this._storage = int.Parse(robSymbols[index++]);
                this._arlType = int.Parse(robSymbols[index++]);
                this._key = long.Parse(robSymbols[index++]);
                // RefCount is not read from the encoded list. It always starts at zero.
                this._refCount = 0;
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
        public int ValueType
        {
            get
            {
                return this._valueType;
            }
        }

        /// <summary>
        /// Gets the number of components.
        /// </summary>
        public int NCom
        {
            get
            {
                return this._nCom;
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
        /// Gets the ARL type.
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
