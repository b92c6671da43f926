/*
 * Filters a list of RAPID symbols down to the entries of one subtype, each cast to that type.
 */
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    public static class Extentions
    {
        internal static List<T> ToTypedList<T>(this List<RobSymbolBase> list) where T : RobSymbolBase
        {
            List<T> typedList = new List<T>();
            // Order is kept, and entries of any other type are dropped.
            foreach (RobSymbolBase rob in list) if (rob is T) typedList.Add((T)rob);
            return typedList;
        }
    }
}
