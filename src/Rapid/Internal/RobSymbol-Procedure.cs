namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Rapid Procedure symbol.
    /// </summary>
    public class Procedure : RobSymbolBase
    {
        private readonly long _key;
        private readonly int _local;
        private readonly int _named;
        private readonly int _nPar;
        private readonly int _refCount;
        private readonly int _storage;

        /// <summary>
        /// Initializes a new instance of the Procedure class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The url.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The encoding format version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal Procedure(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {
            try
            {
                // Fields are read in fixed order: named, local, parameter count, key, storage.
                // Each read advances the shared index. Reordering these lines misaligns this
                // symbol and every symbol after it in the list.
                this._named = int.Parse(robSymbols[index++]);
                this._local = int.Parse(robSymbols[index++]);
                this._nPar = int.Parse(robSymbols[index++]);
                this._key = long.Parse(robSymbols[index++]);
                this._storage = int.Parse(robSymbols[index++]);
                // RefCount is not read from the encoded list. It always starts at zero.
                this._refCount = 0;
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown. Index has already moved past the element
                // that failed, so the caller cannot resume parsing from it.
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

        /// <summary>
        /// Returns the name of the procedure.
        /// </summary>
        /// <returns>The name of the procedure.</returns>
        public override string ToString()
        {
            // Only the name is returned, so lists and logs show the bare procedure name without
            // its url.
            return this.Name;
        }
    }
}
