namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    using System; 
    using System.Text;
    using DRAVEVIO.Robotics.Paint.Logging;

    /// <summary>
    /// Represents a Rapid Parameter symbol.
    /// </summary>
    public class Parameter : RobSymbolBase, IComparable
    {
        private readonly int _altNum;
        private readonly int _heap;
        private readonly int _linked;
        private readonly RobSymbolTransferMode _mode;
        private readonly int _named;
        private readonly int _nDim;
        private readonly int _parNum;
        private readonly int _refCount;
        private readonly int _required;
        private readonly string _datType = string.Empty;
        private readonly string _typUrl = string.Empty;

        /// <summary>
        /// Initializes a new instance of the Parameter class.
        /// </summary>
        /// <param name="name">The symbol name.</param>
        /// <param name="url">The symbol URL.</param>
        /// <param name="type">The symbol type.</param>
        /// <param name="version">The version.</param>
        /// <param name="robSymbols">All decoded symbols in a RAPID module.</param>
        /// <param name="index">The start symbol index.</param>
        internal Parameter(string name, string url, string type, int version, string[] robSymbols, ref int index)
            : base(name, url, type, version)
        {          
            // Reads exactly ten fields in this order. NDim is stored, but unlike Constant and
            // Persistent no dimension entries follow, so the index always advances by ten.
            try
            {
                this._named = int.Parse(robSymbols[index++]);
                this._linked = int.Parse(robSymbols[index++]);
                this._typUrl = robSymbols[index++];
                this._datType = robSymbols[index++];
                this._required = int.Parse(robSymbols[index++]);
                // The integer is cast without a range check, so a number with no matching
                // RobSymbolTransferMode member is kept as it is.
                this._mode = (RobSymbolTransferMode)int.Parse(robSymbols[index++]);
                this._nDim = int.Parse(robSymbols[index++]);
                this._parNum = int.Parse(robSymbols[index++]);
                this._altNum = int.Parse(robSymbols[index++]);
                this._heap = int.Parse(robSymbols[index++]);
                // The field is readonly and set only here, so RefCount is always zero for a
                // Parameter.
                this._refCount = 0;
                this.values.Add(RobSymbolBase.NAME_OF_DATATYPE, this._datType);
                this.values.Add(RobSymbolBase.TYPURL, this._typUrl);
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
        /// Gets the type URL.
        /// </summary>
        public string TypeUrl
        {
            get
            {
                return this._typUrl;
            }
        }

        /// <summary>
        /// Gets the data type.
        /// </summary>
        public string DatType
        {
            get
            {
                return this._datType;
            }
        }

        /// <summary>
        /// Gets the required.
        /// </summary>
        public int Required
        {
            get
            {
                return this._required;
            }
        }

        /// <summary>
        /// Gets the transfer mode.
        /// </summary>
        public RobSymbolTransferMode Mode
        {
            get
            {
                return this._mode;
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
        /// Gets the parameter number.
        /// </summary>
        public int ParNum
        {
            get
            {
                return this._parNum;
            }
        }

        /// <summary>
        /// Gets the parameter number for alternatives.
        /// </summary>
        public int AltNum
        {
            get
            {
                return this._altNum;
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

        #region IComparable Members

        /// <summary>
        /// Orders by ParNum and then by AltNum, which keeps alternatives with the same parameter
        /// number together. For example, (2,1) sorts before (2,2), and both sort before (3,0).
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            // A null argument fails this type test and so throws like any other non-Parameter.
            if (obj is Parameter)
            {
                Parameter p = (Parameter)obj;

                if (this.ParNum > p.ParNum)
                {
                    return 1;
                }
                else if (this.ParNum < p.ParNum)
                {
                    return -1;
                }
                else if (this.ParNum == p.ParNum)
                {
                    // Equal ParNum and equal AltNum compare as 0, so a sort may place such
                    // parameters in either order.
                    if (this.AltNum > p.AltNum)
                    {
                        return 1;
                    }
                    else if (this.AltNum < p.AltNum)
                    {
                        return -1;
                    }

                    return 0;
                }
                else
                {
                    // we should never really be here 
                    return 0;
                }
            }
            else
            {
                // A plain Exception is thrown here, so callers catching ArgumentException will not
                // catch it.
                throw new Exception("Object is not a Parameter");
            }
        }

        #endregion

        /// <summary>
        /// Returns a value indicating whether the parameter type is of numeric type or not.
        /// </summary>
        /// <returns>True if the parameter type is of numeric type, false otherwise.</returns>
        public bool IsNumeric()
        {
            // The comparison is ordinal and ignores case, so "NUM" and "DNum" both count as
            // numeric.
            return this.DatType.Equals("num", StringComparison.OrdinalIgnoreCase) || this.DatType.Equals("dnum", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a value indicating whether the parameter type is of string type or not.
        /// </summary>
        /// <returns>True if the parameter type is of type string, false otherwise.</returns>
        public bool IsString()
        {
            return this.DatType.Equals("string", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a value indicating whether the parameter type is of bool type or not.
        /// </summary>
        /// <returns>True if the parameter type is of type bool, false otherwise.</returns>
        public bool IsBoolean()
        {
            return this.DatType.Equals("bool", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a value indicating whether the parameter type is of switch type or not.
        /// </summary>
        /// <returns>True if the parameter type is of type switch, false otherwise.</returns>
        public bool IsSwitch()
        {
            return this.DatType.Equals("switch", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a value indicating whether the parameter type is of identno type or not.
        /// </summary>
        /// <returns>True if the parameter type is of type identno, false otherwise.</returns>
        public bool IsIdentno()
        {
            return this.DatType.Equals("identno", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a value indicating whether the parameter is required or not.
        /// </summary>
        /// <returns>True if the parameter id required, false otherwise.</returns>
        public bool IsRequired()
        {
            // Only the exact value 1 counts as required. Any other nonzero value returns false.
            return this.Required == 1;
        }

        /// <summary>
        /// Returns a string representing the object.
        /// </summary>
        /// <returns>A string that represents the object.</returns>
        public override string ToString()
        {
            // Writes the fields space-separated in constructor order, with RefCount appended as an
            // eleventh token. The mode is written as its enum name rather than the integer that
            // was read, and a type URL or data type containing spaces adds extra tokens.
            StringBuilder strBldObj = new StringBuilder();
            strBldObj.Append(this.Named);
            strBldObj.Append(" ");
            strBldObj.Append(this.Linked);
            strBldObj.Append(" ");
            strBldObj.Append(this.TypeUrl);
            strBldObj.Append(" ");
            strBldObj.Append(this.DatType);
            strBldObj.Append(" ");
            strBldObj.Append(this.Required);
            strBldObj.Append(" ");
            strBldObj.Append(this.Mode.ToString());
            strBldObj.Append(" ");
            strBldObj.Append(this.NDim);
            strBldObj.Append(" ");
            strBldObj.Append(this.ParNum);
            strBldObj.Append(" ");
            strBldObj.Append(this.AltNum);
            strBldObj.Append(" ");
            strBldObj.Append(this.Heap);
            strBldObj.Append(" ");
            strBldObj.Append(this.RefCount);
            return strBldObj.ToString();
        }
    }
}
