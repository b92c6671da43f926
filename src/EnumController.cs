/*
 * Enumerations for controller operating mode and state, mastership, privileges, restart kind,
 * backup and restore options, retrieval status, energy state and storage kind. ControllerMode and
 * ControllerState carry FlagsAttribute, so their values can combine; the others hold one value at
 * a time.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    public enum AutoCondition
    {
        BlockedSignals = 0,
        DeactivatedTasks = 1,
        CallChain = 2,
        SpeedOverride = 3,
        RunMode = 4,
        StartExecute = 5
    }

    public enum AutoConditionAcknowledge
    {
        Reset = 0,
        Keep = 1
    }

    public enum BackupResult
    {
        Finished = 0,
        Error = 1
    }

    public enum BackupState
    {
        None = 0,
        InProgress = 1,
        Finished = 2
    }

    /// <summary>
    /// Members are powers of two, so Manual | NotAcknowledged is 2 + 16 = 18, and ToString prints
    /// both names.
    /// </summary>
    [Flags]
    public enum ControllerMode
    {
        Undefined = 0,
        Init = 1,
        Manual = 2,
        ManualFullSpeed = 4,
        Automatic = 8,
        NotAcknowledged = 16
    }

    /// <summary>
    /// No member is zero, so a cleared value of 0 has no name and prints as "0".
    /// </summary>
    [Flags]
    public enum ControllerState
    {
        EmergencyStop = 1,
        NotAcknowledged = 2,
        GuardStop = 4,
        MotorsOff = 8,
        MotorsOn = 16,
        Init = 32,
        SysFail = 64,
        Unknown = 128
    }

    public enum Mastership
    {
        None = 0,
        Local = 1,
        Remote = 2
    }

    public enum Privileges
    {
        None = 0,
        Modify = 1,
        Execute = 2
    }

    public enum RestartMode
    {
        BStart = 0,
        ColdStart = 1,
        IStart = 2,
        PStart = 3,
        SStart = 4,
        WarmStart = 5,
        XStart = 6
    }

    /// <summary>
    /// All is 65535, which sets all sixteen low bits and so covers both SystemId (1) and TemplateId
    /// (2).
    /// </summary>
    public enum RestoreIgnoreMismatch
    {
        None = 0,
        SystemId = 1,
        TemplateId = 2,
        All = 65535
    }

    public enum RestoreInclude
    {
        All = 65535,
        Configuration = 1,
        Modules = 2
    }

    public enum RobRetrievalStatus
    {
        /// <summary>
        /// Failed and Init share -1, so once stored as a value the two cannot be told apart.
        /// </summary>
        Failed = -1,
        Init = -1,
        OK = 0,
        BufferFull = 1,
        EndOfFile = 2
    }

    /// <summary>
    /// Numbering starts at 1, so default(RobSysEnergyState) is 0, which has no name.
    /// </summary>
    public enum RobSysEnergyState
    {
        RobSysEnergyStateNotPaused = 1,
        RobSysEnergyStatePaused = 2,
        RobSysEnergyStateBlocked = 3,
        RobSysEnergyStateResuming = 4,
        RobSysEnergyStatePausing = 5
    }

    public enum StorageType
    {
        Unknown = 0,
        Removable = 1,
        Ramdisk = 2,
        Remote = 3,
        Fixed = 4
    }
}
