using System;
using System.Collections.Generic;
using System.Linq;
using Logging = DRAVEVIO.Robotics.Paint.Logging;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{	
    public class TpInstructionsEventArgs
    {
        /// <summary>
        /// Pendant instuction event type (TPShow, TPRead, TPWrite)
        /// </summary>
        public UIInstructionType InstructionType { get; set; }

        /// <summary>
        /// Pendant instruction type [ for instruction TPWrite: CLEAR, WRITE, ERASE, CLEARSTATUSBAR, WRTITESTATUSBAR ]   
        /// [ for instruction TPShow: PERS, VAR, NOVAL ]   
        /// [ for instruction TPRead: NUM, DNUM, FK, RECORDS, STRING, ON, OFF ]
        /// </summary>
        public UIInstructionEventType InstructionEventType { get; set; }

        /// <summary>
        /// Get the execution level of this procedure.
        /// </summary>
        public RobExecutionLevel ExecutionLevel { get; set; }
        
        /// <summary>
        /// URL to instruction data
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// All messages
        /// </summary>
        public string Messages { get; set; }

        /// <summary>
        /// Gets all the arguments
        /// </summary>
        public Dictionary<string, string> Args { get; set; }

        /// <param name="instrType">cmd: The RAPID procedure invoked </param>
        /// <param name="instrEventType">type: Either the instruction type NOVAL or PERS or VAR for TPShow or the type of TPRead RecNum, Dnum, FK,Records,Records_items, String, Records_String, or On or Off dialogue for TPWrite</param>
        /// <param name="execLevel">level: identifies if the esecution is run as normal, trap or User</param>
        /// <param name="url"></param>
        /// <param name="msgs">Each string in the array is a line of text to be displayed. If more thanliust the line is displayed on a new line unless the WRAP flag is true then the message is scrolled.</param>
        /// <param name="args">arguments</param>
        public TpInstructionsEventArgs(string instrType, string instrEventType, string execLevel, string url, string msgs, Dictionary<string, string> args)
        {
            // These starting values never reach the properties: EnumTryParse always assigns its
            // out value, and a property is set only on success. A null instrType, instrEventType
            // or execLevel throws NullReferenceException in EnumTryParse.
            UIInstructionType type = UIInstructionType.Undefined;
            UIInstructionEventType eventType = UIInstructionEventType.Undefined;
            RobExecutionLevel execType = RobExecutionLevel.None;

            if (args == null)
            {
                args = null;
            }
            //wrapping this enums parsing in try catch statements would prevent the detection of an unknown TP instruction
            //never the less we'll handle them the same
            if (EnumTryParse<UIInstructionType>(instrType, out type))
            {
                InstructionType = type;
            }
            if (EnumTryParse<UIInstructionEventType>(instrEventType, out eventType))
            {
                InstructionEventType = eventType;
            }
            // A level that fails to parse leaves ExecutionLevel at 0, which is Normal, not None.
            // The other two properties likewise keep their zero value.
            if (EnumTryParse<RobExecutionLevel>(execLevel, out execType))
            {
                ExecutionLevel = execType;
            }
            
            Url = url;
            Messages = msgs;
            Args = args;
        }

        /// <summary>
        /// ExecutionLevel and Args are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("InstructionType: {0},InstructionEventType = {1}, Url = {2}, Messages = {3} ",
                                 InstructionType, InstructionEventType, Url, Messages);
        }

        #region Helper functions for enums
        /// <summary>
        /// Clone of Enum.TryParse from .NET 4
        /// </summary>
        /// <typeparam name="T">Enum type</typeparam>
        /// <param name="strType">Enum value to test</param>
        /// <param name="result">Valid enum value</param>
        /// <returns></returns>
        public static bool EnumTryParse<T>(string strType, out T result)
        {
            //Have to deal with whitespaces first i.e. Routine Decl -> Routine_Decl
            String underscoreType = strType.Replace(' ', '_');
            //Try to find the enum with straight match first, then go for case insensitive match.
            if (Enum.IsDefined(typeof(T), underscoreType))
            {
                // IsDefined matched the name exactly, including case, so this parse cannot fail.
                result = (T)Enum.Parse(typeof(T), underscoreType, true);
                return true;
            }
            // This fallback compares names while ignoring case, so "routine decl" becomes
            // "routine_decl" and matches Routine_Decl. Numeric strings never match, since only
            // names are compared.
            foreach (string str in GetNames(typeof(T)))
            {
                // If two names differ only in case, the first one GetNames returns is taken.
                if (str.Equals(underscoreType, StringComparison.OrdinalIgnoreCase))
                {
                    result = (T)Enum.Parse(typeof(T), str, true);
                    return true;
                }
            }
            // On failure result is the zero value of T. If T is not an enum, Enum.IsDefined has
            // already thrown ArgumentException.
            result = default(T);
            return false;
        }

        /// <summary>
        /// Clone of Enum.GetNames for auto properties
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static String[] GetNames(Type enumType)
        {
            // Only types whose base type is System.Enum pass. A null enumType throws
            // NullReferenceException here.
            if (enumType.BaseType == Type.GetType("System.Enum"))
            {
                // An enum's public static fields are exactly its named members; the value field is
                // an instance field and is left out.
                var fieldList = enumType.GetFields(
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                var fieldNames = new String[fieldList.Length];

                for (int i = 0; i < fieldList.Length; i++)
                {
                    fieldNames[i] = fieldList[i].Name;
                }

                return fieldNames;
            }
            throw new ArgumentException("enumType parameter is not an System.Enum");
        }
        #endregion
    }
}
