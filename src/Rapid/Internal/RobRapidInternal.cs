/*
 * Internal enumerations for RAPID symbol searches: block scopes, search method, output detail,
 * transfer modes, symbol kinds and value categories. None of them carries FlagsAttribute, though
 * several hold bit values that combine.
 */
using System.Collections.Generic;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>
    /// Each block kind is one bit from 1 to 128, and All is 255 with all eight bits set; without
    /// FlagsAttribute, ToString prints a combination such as 3 as "3".
    /// </summary>
    public enum RobBlockType
    {
        Sys = 1,
        SysRec = 2,
        SysRtn = 4,
        Tsk = 8,
        Mod = 16,
        ModRec = 32,
        ModRtn = 64,
        For = 128,
        All = 255
    }

    /// <summary>
    /// Undefined is -1, so the default value is None.
    /// </summary>
    public enum RobSymbolSearchMethod
    {
        Undefined = -1,
        None = 0,
        Block = 1,
        Scope = 2,
        Stack = 3
    }

    /// <summary>
    /// Values are bit sets: URL 3 is Name plus bit 2, Props 13 is Name | PropsOnly (1 + 12), and
    /// All 15 sets the four low bits.
    /// </summary>
    public enum RobSymbolSearchOutput
    { 
        None = 0,
        Name = 1,
        URL = 3,
        NoProps= 7,
        PropsOnly = 12,
        Props = 13,
        All = 15
    }
    
    public enum RobSymbolTransferMode
    {
        In = 1,
        Var = 2,
        Pers = 4,
        InOut = 8,
        Ref = 16
    }
    
    public enum RobSymbolType
    {
        NoSymbol = 0x00000,
        Atomic = 0x00001,
        Record = 0x00002,
        Alias = 0x00004,
        RecordComponent = 0x00008,
        Constant = 0x00010,
        Variable = 0x00020,
        Persistent = 0x00040,
        Parameter = 0x00080,
        Label = 0x00100,
        For = 0x00200,
        Function = 0x00400,
        Procedure = 0x00800,
        Trap = 0x01000,
        Module = 0x02000,
        Task = 0x04000,
        Routine = Function | Procedure | Trap, //0x1C00
        Data = Constant | Variable | Persistent //0x0070
    }

    public enum RobSymbolValueType
    { 
        Unknown = 0,
        Val = 1,
        SemiVal = 2,
        NonVal = 3,
        None = 4
    }

}
