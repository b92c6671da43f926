using System;
using System.Text;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Wrapping class for a DataObject from a IRC5 controller.
    /// </summary>
    public class DataTemplateArgument
    {
        private string _argname;
        private string _argsym;
        private bool _local = false;
        private string _datvalue;
        private int _argno;
        private bool _required;
        private bool _decData;
        private string _dattype;
        private string _objtype;
        private string _ndim;

        /// <summary>
        /// Sets the name of the structure member
        /// </summary>
        public string Name
        {
            get { return _argsym; }
            set
            {
                _argsym = value;
            }
        }

        /// <summary>
        /// Sets the "local" parameter of the structure. If local it returns "true"
        /// </summary>
        public bool Local
        {
            get { return _local; }
            set { _local = value; }
        }

        /// <summary>
        /// Gets the datavalue of the structure member.
        /// </summary>
        public string Value
        {
            get { return _datvalue; }
            set { _datvalue = value; }
        }

        /// <summary>
        /// Returns the type of the data (e.g. "num")
        /// </summary>
        public string DataType
        {
            get { return _dattype; }
        }

        internal DataTemplateArgument(string dataType, string template)
        {
            string[] items = template.Substring(2, template.Length-3).Split('{');

            if (items.Length != 9)
            {
                throw new Exception(this.GetType().ToString() + "::DataTemplate(dataType, template='" + template + "': Wrong element count");
            }

            _argno = int.Parse(items[0].Substring(0, items[0].IndexOf('}'))); 
            _required = bool.Parse(items[1].Substring(0, items[1].IndexOf('}')).ToLower());
            _argname = items[2].Substring(0, items[2].IndexOf('}'));
            _decData = bool.Parse(items[3].Substring(0, items[3].IndexOf('}')).ToLower());
            _argsym = items[4].Substring(0, items[4].IndexOf('}'));
            _datvalue = items[5].Substring(0, items[5].IndexOf('}'));
            _dattype = items[6].Substring(0, items[6].IndexOf('}'));
            _objtype = items[7].Substring(0, items[7].IndexOf('}'));
            if (_objtype.ToLower().IndexOf("local") != -1)
                _local = true;
            _ndim = items[8].Substring(0, items[8].IndexOf('}'));
        }

        /// <summary>
        /// Sets or gets the <see cref="SymbolType"/> of the argument.
        /// </summary>
        /// <remarks>This template is "copy by value" and changes made will not alter the template in the controller memory.</remarks>
        public SymbolType SymbolType
        {
            get
            {
                if (_objtype.ToLower().IndexOf("const") != -1)
                    return SymbolType.Constant;
                else if (_objtype.ToLower().IndexOf("pers") != -1)
                    return SymbolType.Persistent;
                else if (_objtype.ToLower().IndexOf("var") != -1)
                    return SymbolType.Variable;
                else
                    return SymbolType.NoSymbol;
            }
            set
            {
                switch (value)
                {
                    case SymbolType.Constant:
                        _objtype = "const";
                        break;
                    case SymbolType.Variable:
                        _objtype = "var";
                        break;
                    case SymbolType.Persistent:
                        _objtype = "pers";
                        break;
                    default:
                        throw new Exception("Unsupported SymbolType. value = '" + value.ToString() + "'");
                }
            }
        }

        /// <summary>
        /// Returns the template of the DataTemplateArgument.
        /// </summary>
        /// <returns>Template in the form of a <see cref="System.String"/></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (_local)
            {
                sb.Append("LOCAL");
                sb.Append(" ");
            }

            switch (this.SymbolType)
            {
                case SymbolType.Constant:
                    sb.Append("CONST");
                    break;
                case SymbolType.Variable:
                    sb.Append("VAR");
                    break;
                case SymbolType.Persistent:
                    sb.Append("PERS");
                    break;
                case SymbolType.NoSymbol:
                    sb.Append("VAR"); /* Default Var.*/
                    break;
                default:
                    Log.Msg(Log.Severity.WARNING, this.GetType().ToString() + "Unsupported SymbolType ='" + SymbolType.ToString() + "'");
                    break;
            }
            
            sb.Append(" ");
            sb.Append(DataType);
            sb.Append(" ");
            sb.Append(Name);
            if (Value.Length > 0)
            {
                sb.Append(":=");
                sb.Append(Value);
            }
            return sb.ToString();
        }
    }   
}
