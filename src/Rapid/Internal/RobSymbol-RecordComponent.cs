namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Rapid RecordComponent symbol.
    /// </summary>
    public class RecordComponent : RobSymbolBase
    {
        private readonly int _comNum;
        private readonly int _linked;
        private readonly int _named;
        private readonly long _offset;
        private readonly int _refCount;
        private readonly string _dataType = string.Empty;
        private readonly string _typeUrl = string.Empty;

        /// <summary>
        /// Initializes a new instance of the RecordComponent class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The url.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The encoding format version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal RecordComponent(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {
            try
            {
                // Fields in order: named, linked, type url, data type, component number, offset.
                // The type url and data type are taken as raw strings without parsing, so they may
                // be empty.
                this._named = int.Parse(robSymbols[index++]);
                // Named, type url and data type are also stored in the base values dictionary, so
                // GetValue and GetDataTypeUrl can find them. Each key is added only once per
                // instance, because Dictionary.Add throws on a repeated key.
                this.values.Add(RobSymbolBase.NAMED, this._named.ToString());
                this._linked = int.Parse(robSymbols[index++]);
                this._typeUrl = robSymbols[index++];
                this.values.Add(RobSymbolBase.TYPURL, this._typeUrl);
                this._dataType = robSymbols[index++];
                this.values.Add(RobSymbolBase.NAME_OF_DATATYPE, this._dataType);
                // The component number and offset are kept only in fields. GetValue(COMNUM) and
                // GetValue(OFFSET) return null for this type.
                this._comNum = int.Parse(robSymbols[index++]);
                this._offset = long.Parse(robSymbols[index++]);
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
        /// Gets the offset.
        /// </summary>
        public long Offset
        {
            get
            {
                return this._offset;
            }
        }

        /// <summary>
        /// Gets the number of components.
        /// </summary>
        public int ComNum
        {
            get
            {
                return this._comNum;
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
        /// Gets the named.
        /// </summary>
        public int Named
        {
            get
            {
                return this._named;
            }
        }
    }
}
