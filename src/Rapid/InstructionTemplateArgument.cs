/*
 * Parses one instruction argument from a record of ten brace-delimited fields and exposes those
 * fields. ToString renders the argument as it appears inside an instruction call, and
 * GetDataDeclaration renders a data declaration for arguments flagged for one. Only the symbol
 * name can be changed after construction.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    public class InstructionTemplateArgument
    {
        private int _argno;
        private bool _required;
        private string _argname;
        private bool _decData;
        private string _argsym;
        private string _datvalue;
        private string _dattype;
        private string _objtype;
        private int _ndim;
        private int _rcc;

        public int ArgumentNumber
        {
            get
            {
                return _argno;
            }
        }

        public bool Optional
        {
            get
            {
                return !_required;
            }
        }

        public string ArgumentName
        {
            get
            {
                return _argname;
            }
        }

        public bool DeclarationData
        {
            get
            {
                return _decData;
            }
        }

        public string ArgumentSymbolName
        {
            get
            {
                return _argsym;
            }
            set
            {
                _argsym = value;
            }
        }

        public string DataValue
        {
            get
            {
                return _datvalue;
            }
            private set
            {
                _datvalue = value;
            }
        }

        public string DataType
        {
            get
            {
                return _dattype;
            }
        }

        public string ObjectType
        {
            get
            {
                return _objtype;
            }
        }

        /// <summary>
        /// Combines flags by case-insensitive substring search in the object type. For example,
        /// "PERS" yields Persistent, and a type containing none of the three words yields NoSymbol.
        /// </summary>
        public SymbolType SymbolType
        {
            get
            {
                SymbolType result = SymbolType.NoSymbol;
                string objectType = _objtype.ToLower();
                if (objectType.IndexOf("pers") != -1)
                    result |= SymbolType.Persistent;
                if (objectType.IndexOf("const") != -1)
                    result |= SymbolType.Constant;
                if (objectType.IndexOf("var") != -1)
                    result |= SymbolType.Variable;

                return result;
            }
        }

        /// <summary>
        /// Drops the first two characters and the last one, then splits on '{'. Exactly ten pieces
        /// are required, otherwise an exception naming the argument text is thrown. Each field is
        /// the text of its piece up to the first '}', and a piece with no '}' makes Substring
        /// throw. The required and declaration flags are lower-cased before bool.Parse, so "TRUE"
        /// is accepted.
        /// </summary>
        internal InstructionTemplateArgument(InstructionTemplate parent, int version, String argument)
        {
            string[] argElements = argument.Substring(2, argument.Length - 3).Split('{');
            if (argElements.Length != 10)
            {
                throw new Exception(GetType().ToString() + "::InstructionTemplateArgument(parent, argument='" + argument + "': Wrong element count");
            }
            _argno = int.Parse(argElements[0].Substring(0, argElements[0].IndexOf('}')));
            _required = bool.Parse(argElements[1].Substring(0, argElements[1].IndexOf('}')).ToLower());
            _argname = argElements[2].Substring(0, argElements[2].IndexOf('}'));
            _decData = bool.Parse(argElements[3].Substring(0, argElements[3].IndexOf('}')).ToLower());
            _argsym = argElements[4].Substring(0, argElements[4].IndexOf('}'));
            _datvalue = argElements[5].Substring(0, argElements[5].IndexOf('}'));
            _dattype = argElements[6].Substring(0, argElements[6].IndexOf('}'));
            _objtype = argElements[7].Substring(0, argElements[7].IndexOf('}'));
            // The dimension field is read only from version 2 on, but the ten-piece count is
            // enforced for every version.
            if (version >= 2)
                _ndim = int.Parse(argElements[8].Substring(0, argElements[8].IndexOf('}')));
            else
                _ndim = 0;
            _rcc = int.Parse(argElements[9].Substring(0, argElements[9].IndexOf('}')));
        }

        /// <summary>
        /// An optional argument starts with "\name". A switch-type argument stops there, and others
        /// get ":=" only if they have a symbol or a value. The value written is then: the data
        /// value when the symbol is empty; for a symbol starting with "&lt;" and a non-empty value,
        /// the symbol if the value starts with "[" and the value otherwise; and the symbol in every
        /// other case. For example, optional A with no symbol and value 5 gives "\A:=5".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (!_required)
            {
                sb.Append('\\');
                sb.Append(_argname);

                if (_dattype.Equals("switch", StringComparison.OrdinalIgnoreCase))
                {
                    return sb.ToString();
                }

                if (_argsym.Length > 0 || _datvalue.Length > 0)
                {
                    sb.Append(":=");
                }
            }

            if (_argsym.Length == 0)
            {
                sb.Append(_datvalue);
            }

            else if (_argsym.StartsWith("<", StringComparison.OrdinalIgnoreCase) && _datvalue.Length > 0)
            {
                if (_datvalue.StartsWith("[", StringComparison.OrdinalIgnoreCase))
                {
                    sb.Append(_argsym);
                }
                else
                {
                    sb.Append(_datvalue);
                }
            }
            else
            {
                sb.Append(_argsym);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns "objtype datatype symbol:=value" with no terminator, for example "VAR num a:=1".
        /// Returns an empty string unless the declaration flag is set.
        /// </summary>
        public string GetDataDeclaration()
        {
            if (!DeclarationData)
                return String.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append(_objtype);
            sb.Append(" ");
            sb.Append(DataType);
            sb.Append(" ");
            sb.Append(ArgumentSymbolName);
            sb.Append(":=");
            sb.Append(DataValue);

            return sb.ToString();
        }
    }
}
