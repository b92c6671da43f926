using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
    public enum CBCStatus
    {
        OK = 0,
        PreWarning = 1,
        RequireCBC = 2,
        Undefined = 3,
        Invalid = 4
    }

    public enum CBCTestResult
    {
        OK = 0,
        Warning = 1,
        Error = 2,
        Undefined = 3,
        Invalid = 4
    }

    public enum CoordinateSystem
    {
        Base = 0,
        World = 1,
        Tool = 2,
        Workobject = 3
    }

    /// <summary>
    /// Jogging.SendJogCommand maps each member to a "-Incr" word, with None sent as "No"; a new
    /// member needs its own case there or sending throws.
    /// </summary>
    public enum IncrementalSize
    {
        None = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
        User = 4
    }

    public enum JoggingMode
    {
        Cartesian = 0,
        AxisGroup1 = 1,
        AxisGroup2 = 2,
        ToPosition = 3,
        Alignment = 4,
        Configuration = 5
    }

    /// <summary>
    /// How is the manipulator polarised
    /// </summary>
    public enum JointState
    {
        Revolution = 0,
        Linear = 1,
        NotActivated = 2,
        NoPosition = 3
    }

 /// Describes the current status of the mechanical unit.
 /// 	Undefined NA No recognized stated could be found
 /// 	Initiated        .ini file has been read successfully
 /// 	NotCommutated    .ini file has been read successfully, but fine commutation number is unknown.
 /// 	NotCalibrated    The fine commutation number is known, but the axes are not calibrated for probable cause.
 /// 	NotAMSSynchronized Axis calibration is unknown because of probable cause.
 /// 	NotSMSSynchronized External synchronisation switch (SMS) active for at least one axis in the mechanical unit.
 ///     Synchronized     All axes are synchronised or position is not defined
 /// 	Locked           The mechanical unit has been locked by the system
 /// 	LockedShow       The mechanical unit has been locked by the system and is shown on the Flex Pendant
    public enum RobMechUnitStatus
    {
        /// <summary>
        /// Axis.Status returns this type, built from the controller's status reply.
        /// </summary>
        Undefined = 0,
        Initiated = 1,
        NotCommutated = 2,
        NotCalibrated = 3,
        NotAMSSynchronized = 4,
        NotSMSSynchronized = 5,
        Synchronized = 6,
        Locked = 7,
        LockedShow = 8
    }

 /// <summary>
 /// States that the mechanical unit if off or on
 /// </summary>
    public enum RobNonMotionExecutionMode
    {
        Off = 0,
        On = 1,
    }

    public enum RobSMBControllerData
    {
        SMBboard = 0,
        Controller = 1,
    }

    /// <summary>
    /// Describe the type of the unit
    /// </summary>
    public enum UnitType
    {
        Unknown = 0,
        /// <summary>
        /// Unknown and None share the value 0, so they compare equal and a 0 cannot tell them
        /// apart.
        /// </summary>
        None = 0,
        Robot = 1,
        TcpRobot = 2,
        Single = 3
    }
}
