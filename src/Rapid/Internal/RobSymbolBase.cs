/*
 * Common base for RAPID symbols. It holds a name, URL, type code and version fixed at
 * construction, plus a key/value dictionary that subclasses fill under the class constants. Type
 * maps the code to RobSymbolType, and GetValue and GetDataTypeUrl read the dictionary. TaskName
 * and ModuleName split the URL into path segments, and symbols compare by lower-cased name.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Compare;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    public class RobSymbolBase: IComparable
    {
        public const string COMNUM = "ComNum";

        public const string LINKED = "Linked";

        public const string NAME_OF_DATATYPE = "DatTyp";

        public const string NAMED = "Named";

        public const string OFFSET = "Offset";

        public const string REFCOUNT = "RefCount";

        public const string TYPURL = "TypUrl";

        private readonly string _name;

        private readonly string _typeName;

        private readonly string _url;

        private readonly int _version;

        internal RobSymbolBase(string name, string url, string type, int version)
        {
            this._name = name;
            this._url = url;
            this._typeName = type;
            this._version = version;
        }


        /// <summary>
        /// Fields of robot system data class
        /// </summary>
        protected Dictionary<string, string> values = new Dictionary<string, string>();


        public string Name
        {
            get
            {
                return this._name;
            }
        }


        public string Url
        {
            get
            {
                return this._url;
            }
        }

        /// <summary>
        /// Gets the TypeName of the symbol. Simmilar to <see cref="RobSymbolType"/>
        /// </summary>
        public string TypeName
        {
            get
            {
                return this._typeName;
            }
        }


        /// <summary>
        /// Recomputed from the stored type code on every read.
        /// </summary>
        public RobSymbolType Type
        {
            get
            {
                return GetType(this._typeName);
            }
        }

        /// <summary>
        /// Gets the Version of the symbol
        /// </summary>
        public int Version
        {
            get
            {
                return this._version;
            }
        }

        /// <summary>
        /// Gets the RobSymbolType associated with the specified stirng.
        /// <c>NoSymbol</c> if no matching type found.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public RobSymbolType GetType(string type)
        {
            // Codes must match exactly, including case; an unknown code, or null, gives NoSymbol.
            switch (type)
            {
                case "ATM":
                    return RobSymbolType.Atomic;
                case "REC":
                    return RobSymbolType.Record;
                case "ALI":
                    return RobSymbolType.Alias;
                case "RCP":
                    return RobSymbolType.RecordComponent;
                case "CON":
                    return RobSymbolType.Constant;
                case "VAR":
                    return RobSymbolType.Variable;
                case "PER":
                    return RobSymbolType.Persistent;
                case "PAR":
                    return RobSymbolType.Parameter;
                case "LAB":
                    return RobSymbolType.Label;
                case "FOR":
                    return RobSymbolType.For;
                case "FUN":
                    return RobSymbolType.Function;
                case "PRC":
                    return RobSymbolType.Procedure;
                case "TRP":
                    return RobSymbolType.Trap;
                case "MOD":
                    return RobSymbolType.Module;
                case "TSK":
                    return RobSymbolType.Task;
                default:
                    return RobSymbolType.NoSymbol;
            }
        }

        /// <summary>
        /// Returns a value for the specified key (see class constants) or null if no such value present.
        /// </summary>
        /// <param name="key">Value to search for</param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            // A missing key gives null rather than an exception; DataType checks the data type
            // result against "N/A" before using it.
            if (this.values.ContainsKey(key))
                return this.values[key];
            return null;
        }

        /// <summary>
        /// Returns the same dictionary instance, so code inside the assembly can change this
        /// symbol's values through it.
        /// </summary>
        internal Dictionary<string, string> Values
        {
            get
            {
                return this.values;
            }
        }

        internal string GetDataTypeUrl()
        {
            // Same result as GetValue(TYPURL).
            if (this.values.ContainsKey(TYPURL))
                return this.values[TYPURL];
            return null;
        }

        internal string TaskName
        {
            get
            {
                // The URL is split on '/'. Two segments give the fixed default "T_ROB1", and three
                // or more give the second segment. For "/T_ROB2/M1/x" the segments are "",
                // "T_ROB2", "M1", "x", so the task is "T_ROB2". A URL without '/' gives null.
                string[] segments = this.Url.Split('/');
                if (segments.Length == 2)
                {
                    return "T_ROB1";
                }
                if (segments.Length > 1)
                {
                    return segments[1];
                }
                return null;
            }
        }

        internal string ModuleName
        {
            get
            {
                // Two segments give "BASE", and three or more give the third segment, for example
                // "M1" for "/T_ROB2/M1/x". A URL without '/' gives null.
                string[] segments = this.Url.Split('/');
                if (segments.Length == 2)
                {
                    return "BASE";
                }
                if (segments.Length > 2)
                {
                    return segments[2];
                }
                return null;
            }
        }


        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            RobSymbolBase robSymbol = obj as RobSymbolBase;
            // A null or non-RobSymbolBase argument returns -1 instead of throwing, so this
            // instance sorts before it.
            if (robSymbol == null)
                return -1;

            // Both names are lower-cased first, so "Abc" and "abc" reach Comparer.Compare as
            // identical strings.
            return Comparer.Compare(this.Name.ToLower(), robSymbol.Name.ToLower());

        }

        #endregion
    }
}
