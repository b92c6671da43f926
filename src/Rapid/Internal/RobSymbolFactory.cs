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

        internal static RobSymbolBase Create(string[] list, int version, ref int index)
        {
            string module = list[index++];
            string name = list[index++];
            string type = list[index++];

            switch (type)
            {
                case "ATM":
                    return new Atomic(module, name, type, version, list, ref index);
                case "REC":
                    return new Record(module, name, type, version, list, ref index);
                case "ALI":
                    return new Alias(module, name, type, version, list, ref index);
                case "RCP":
                    return new RecordComponent(module, name, type, version, list, ref index);
                case "CON":
                    return new Constant(module, name, type, version, list, ref index);
                case "VAR":
                    return new Variable(module, name, type, version, list, ref index);
                case "PER":
                    return new Persistent(module, name, type, version, list, ref index);
                case "PAR":
                    return new Parameter(module, name, type, version, list, ref index);
                case "LAB":
                    return new Label(module, name, type, version, list, ref index);
                case "FOR":
                    return new For(module, name, type, version, list, ref index);
                case "FUN":
                    return new Function(module, name, type, version, list, ref index);
                case "PRC":
                    return new Procedure(module, name, type, version, list, ref index);
                case "TRP":
                    return new Trap(module, name, type, version, list, ref index);
                case "MOD":
                    return new Module(module, name, type, version, list, ref index);
                case "TSK":
                    return new Task(module, name, type, version, list, ref index);
                default:
                    throw new Exception(typeof(RobSymbolFactory) + "::" + "RobSymbolDynamic(...)" + ": " + "Unknown symbolType");
            }
        }

    #endregion
  }
}
