/*
 * Represents an alias symbol parsed from a flat array of string fields, reading eight consecutive
 * fields starting at a shared index. The data type and type URL are also stored in the base values
 * dictionary, so GetValue and GetDataTypeUrl can return them.
 */
using System;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    public class Alias : RobSymbolBase
    {
        private readonly int _arlType;

        private readonly string _dataType = string.Empty;

        private readonly long _key;

        private readonly int _linked;

        private readonly int _local;

        private readonly int _named;

        private readonly int _refCount;

        private readonly int _storage;

        private readonly string _typeUrl = string.Empty;

        /// <summary>
        /// Reads the eight fields in a fixed order and advances the caller's index past each one,
        /// so the caller can continue parsing from there. A parse failure or a too-short array is
        /// logged and rethrown, possibly after index has advanced partway.
        /// </summary>
        internal Alias(string name, string url, string type, int version, string[] robSymbols, ref int index) : base(name, url, type, version)
        {
            try
            {
                this._named = int.Parse(robSymbols[index++]);
                this._linked = int.Parse(robSymbols[index++]);
                this._local = int.Parse(robSymbols[index++]);
                this._typeUrl = robSymbols[index++];
                this._dataType = robSymbols[index++];
                this._storage = int.Parse(robSymbols[index++]);
                this._arlType = int.Parse(robSymbols[index++]);
                this._key = long.Parse(robSymbols[index++]);
                // The reference count is not read from the fields and is always 0.
                this._refCount = 0;
                // Stored under the shared keys so that code reading symbols by key, such as
                // DataType, finds the data type.
                base.values.Add(RobSymbolBase.NAME_OF_DATATYPE, this._dataType);
                base.values.Add(RobSymbolBase.TYPURL, this._typeUrl);
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Alias value "Named". Purpose unknown.
        /// </summary>
        public int Named
        {
            get
            {
                return this._named;
            }
        }

        /// <summary>
        /// Alias value "Linked". Purpose unknown.
        /// </summary>
        public int Linked
        {
            get
            {
                return this._linked;
            }
        }

        /// <summary>
        /// Alias atribute "Local".
        /// </summary>        
        public int Local
        {
            get
            {
                return this._local;
            }
        }

        public string TypeUrl
        {
            get
            {
                return this._typeUrl;
            }
        }

        public string DataType
        {
            get
            {
                return this._dataType;
            }
        }

        public int Storage
        {
            get
            {
                return this._storage;
            }
        }

        public int ArlType
        {
            get
            {
                return this._arlType;
            }
        }

        public long Key
        {
            get
            {
                return this._key;
            }
        }

        public int RefCount
        {
            get
            {
                return this._refCount;
            }
        }
    }
}
