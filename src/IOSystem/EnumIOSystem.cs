using System;


using DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem
{
    /// <summary>
    /// Bits 1, 2 and 4 give the kind and bits 16 and 32 the direction. DefinitionType and
    /// DirectionType mask these two groups, so FilterSignals can test each group on its own.
    /// </summary>
    [Flags]
    public enum IOSignalType 
    {
        None = 0,
        Analog = 1,        
        Digital = 2,
        Group = 4,   
        //Definition Type
        DefinitionType = Analog | Digital | Group,
        //For Signal Direction
        Input = 16,
        Output = 32,
        //For signal direction is combined with definition type and one or the other is 0 (Anlog, Digital or direction) then the combination is valid
        DirectionType = Output | Input
    }

    /// <summary>
    /// One bit per kind and direction. The combined value is sent as a plain integer in the "-Type"
    /// search argument, so DO|AO goes out as 34.
    /// </summary>
    [Flags]
    public enum RobIOSignalType
    {

        /// <summary>
        /// Not defined type
        /// </summary>
        NotDefined = 0,

        /// <summary>
        /// Digital In
        /// </summary>
        DI = 1,

        /// <summary>
        /// Digital Out
        /// </summary>
        DO = 2,

        /// <summary>
        /// Group In
        /// </summary>
        GI = 4,

        /// <summary>
        /// Group Out
        /// </summary>
        GO = 8,

        /// <summary>
        /// Analog In
        /// </summary>
        AI = 16,

        /// <summary>
        /// Analog Out
        /// </summary>
        AO = 32,

        /// <summary>
        /// All digital, Group, and Analog
        /// </summary>
        All = DI | DO | GI | GO | AI | AO
    }

    public enum RobIOConfigurationType
    {
        RobIOConfigurationRunTime = 1,
        RobIOConfigurationGeneral = 2
    }

    public enum RobIOBusPhysicalState
    {
        Unknown = 0,
        Halted = 1,
        Running = 2,
        Error = 3,
        Startup = 4,
        Init = 5
    }

    public enum RobIOBusLogicalState
    {
        Unknown = 0,
        Stopped = 1,
        Started = 2
    }

    public enum RobIOUnitPhysicalState
    {
        Unknown = 0,
        Deactivated = 1,
        Running = 2,
        Error = 3,
        Unconnected = 4,
        Unconfigured = 5,
        Startup = 6,
        Init = 7
    }

    public enum RobIOUnitLogicalState
    {
        Unknown = 0,
        Disabled = 1,
        Enabled = 2
    }

    /// <summary>
    /// What appears on a flexpendant
    /// </summary>
    [Flags]
    public enum IOFilterType
    {
        None = 0,
        System = 1,
        Digital = 2,
        Analog = 4,
        Group = 8,
        Input = 16,
        Output = 32,
        Safety = 64,
        Common = 128,
        /// <summary>
        /// 255 covers every bit from 1 to 128, Common included, so a filter of All takes the
        /// common-signal path in GetSignals.
        /// </summary>
        All = 255
    }
    /// <summary>
    /// These values start at 256 so they can share a flags value with IOFilterType, whose bits end
    /// at 128.
    /// </summary>
    [Flags]
    public enum IOAttibuteFilter
    {
        None = 0,
        System = 256,
        Safety = 512,
        SignalAttributes = System | Safety
    }

    [Flags]
    public enum IOAccessLevel
    {
        None = 0,
        Rapid = 1,
        LocalManual = 2,
        LocalAuto = 4,
        RemoteManual = 8,
        RemoteAuto = 16,
    }

    [Flags]
    public enum SignalSearchMethod
    {
        None = 0,
        Name = 1,
        Type = 2,
        Unit = 4,
        Bus = 8,
        Category = 16,
        Blocked = 32,
        CategoryPON = 64,
        /// <summary>
        /// CategoryRCP has the same value as Category. Setting Category therefore also satisfies
        /// the CategoryRCP test in SearchSignals, which appends "-Category".
        /// </summary>
        CategoryRCP = 16
    }
}
