/*
 * Holds a RAPID symbol's name, URL, data type and data type URL in public fields, plus a raw kind
 * code that is mapped to SymbolType on demand. Sorting through IComparable compares lowercase
 * names.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    using System;
    using System.Collections;


    public class Symbol : IComparable
    {
        private readonly string _symbolType;
        public string DataType;
        public string DataTypeUrl;
        public int[] Dimensions;
        public string Name;
        public string Url;

        internal Symbol(string name, string url, string dataType, string dataTypeUrl, string symbolType)
        {
            this.Name = name;
            this.Url = url;
            this.DataType = dataType;
            this.DataTypeUrl = dataTypeUrl;
            // The constructor leaves Dimensions null.
            this.Dimensions = null;
            this._symbolType = symbolType;
        }

        public SymbolType SymbolType
        {
            get
            {
                // Kind codes are matched case-insensitively. Any code other than "var", "fun",
                // "con" or "per" gives NoSymbol.
                switch (this._symbolType.ToLower())
                {
                    case ("var"):
                        return SymbolType.Variable;
                    case ("fun"):
                        return SymbolType.Function;
                    case ("con"):
                        return SymbolType.Constant;
                    case ("per"):
                        return SymbolType.Persistent;
                    default:
                        return SymbolType.NoSymbol;
                }
            }
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            // Any non-Symbol object, null included, makes this symbol compare as smaller.
            if (obj is Symbol == false)
                return -1;

            return Compare.Comparer.Compare(this.Name.ToLower(), (obj as Symbol).Name.ToLower());
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
