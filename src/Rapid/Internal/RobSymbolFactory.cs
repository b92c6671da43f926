/*
 * Reads one symbol entry from a flat token array, taking three consecutive tokens (name, url, type
 * code) and handing them, along with the same array and position, to the symbol class chosen by
 * the type code.
 */
using System;


namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
  /// <summary>
  /// (IGNORE)
  /// Summary:    Creates symbol objects from their type code.
  /// </summary>
  internal class RobSymbolFactory
    {
        #region Internal static

        /// <summary>
        /// index is passed by ref so each read advances the caller's position, and the chosen
        /// constructor receives it by ref as well, so it may move it further.
        /// </summary>
        internal static RobSymbolBase Create(string[] list, int version, ref int index)
        {
            // The three header tokens are read in fixed order. For example, with index 0 they come
            // from list[0], list[1] and list[2], and index is 3 when the constructor runs. Too few
            // tokens raise an IndexOutOfRangeException.
            string name = list[index++];
            string url = list[index++];
            string type = list[index++];

            // Type codes are matched exactly and case-sensitively.
            switch (type)
            {
                case "ATM":
                    return new Atomic(name, url, type, version, list, ref index);
                case "REC":
                    return new Record(name, url, type, version, list, ref index);
                case "ALI":
                    return new Alias(name, url, type, version, list, ref index);
                case "RCP":
                    return new RecordComponent(name, url, type, version, list, ref index);
                case "CON":
                    return new Constant(name, url, type, version, list, ref index);
                case "VAR":
                    return new Variable(name, url, type, version, list, ref index);
                case "PER":
                    return new Persistent(name, url, type, version, list, ref index);
                case "PAR":
                    return new Parameter(name, url, type, version, list, ref index);
                case "LAB":
                    return new Label(name, url, type, version, list, ref index);
                case "FOR":
                    return new For(name, url, type, version, list, ref index);
                case "FUN":
                    return new Function(name, url, type, version, list, ref index);
                case "PRC":
                    return new Procedure(name, url, type, version, list, ref index);
                case "TRP":
                    return new Trap(name, url, type, version, list, ref index);
                case "MOD":
                    return new Module(name, url, type, version, list, ref index);
                case "TSK":
                    return new Task(name, url, type, version, list, ref index);
                // An unknown code throws after index has already advanced by three.
                default:
                    throw new Exception(typeof(RobSymbolFactory) + "::" + "RobSymbolDynamic(...)" + ": " + "Unknown symbolType");
            }
        }

    #endregion
  }
}
