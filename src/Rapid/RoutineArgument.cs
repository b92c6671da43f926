using System;
using System.Collections.Generic;
using System.Text;
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Argument of a routine.
    /// </summary>
    public class RoutineArgument
    {
        /// <summary>
        /// Reads from arguments starting at index and leaves index just past the consumed entries,
        /// so the caller can parse the next argument. That is three entries, or seven when version
        /// is 2.
        /// </summary>
        internal RoutineArgument(int version, string[] arguments, ref int index)
        {
            _version = version;

            //	"2 		/* ParNo, Key for retrieval of argument */
            //   1 		/* AltNo, Alternative argument */
            _parNo = int.Parse(arguments[index++]);
            _altNo = int.Parse(arguments[index++]);

            // TextPosition of start and end, i.e startLine, startColumn and endLine, endColumn. 
            // {4624,5,4624,13}
            string[] positions = arguments[index].Substring(1, arguments[index].Length - 2).Split(',');
            // The index moves past the position entry even when it does not hold four numbers. In
            // that case TextRange stays null.
            index++;
            if (positions.Length == 4)
            {
                TextPosition start = new TextPosition(int.Parse(positions[0]), int.Parse(positions[1]));
                TextPosition end = new TextPosition(int.Parse(positions[2]), int.Parse(positions[3]));
                TextRange = new TextRange(start, end);
            }
            // Only version exactly 2 carries type data. Otherwise Type is the enum's zero value,
            // DataType is null, and LstNum and LstLen are zero.
            if (_version == 2)
            {
                // 9  		/* RobObjType, Object kind indicator */
                //	"INTNUM"	/* Data type name */
                //    0   	/* LstNum, Number of list structures; zero if not list */
                //    0   	/* LstLen, List length (1, 2 or 3); zero if not list */
                _type = (RobObjectType)int.Parse(arguments[index++]);
                _dataType = arguments[index++];
                _lstNum = int.Parse(arguments[index++]);
                _lstLen = int.Parse(arguments[index++]);
            }
        }

        private readonly int _version;
        /// <summary>
        /// Get version.
        /// </summary>
        public int Version { get { return _version; } }

        private readonly int _parNo;
        /// <summary>
        /// Get parameter no.
        /// </summary>
        public int ParNo { get { return _parNo; } }

        private readonly int _altNo;
        /// <summary>
        /// Get alternative no.
        /// </summary>
        public int AltNo { get { return _altNo; } }

        /// <summary>
        /// Get text range
        /// </summary>
        public TextRange TextRange { get; private set; }

        private readonly RobObjectType _type = new RobObjectType();
        /// <summary>
        /// Get type.
        /// </summary>
        public RobObjectType Type { get { return _type; } }

        private readonly string _dataType;
        /// <summary>
        /// Get data type.
        /// </summary>
        public string DataType { get { return _dataType; } }

        private readonly int _lstNum;
        /// <summary>
        /// Get number of list structures.
        /// </summary>
        public int LstNum { get { return _lstNum; } }

        private readonly int _lstLen;
        /// <summary>
        /// Get length of list.
        /// </summary>
        public int LstLen { get { return _lstLen; } }

        /// <summary>
        /// Can add additional information if available.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_parNo);
            sb.Append(" ");
            sb.Append(_altNo);
            sb.Append(" ");
            sb.Append(TextRange.ToString());
            sb.Append(" ");
            sb.Append(_type.ToString());
            sb.Append(" ");
            sb.Append(_dataType);
            sb.Append(" ");
            sb.Append(_lstNum);
            sb.Append(" ");
            sb.Append(_lstLen);

            return sb.ToString();
        }
    }
}
