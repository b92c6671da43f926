/*
 * Enumerations for a signal's logical state and its value quality; both use Unknown = 0, so an
 * unset field reads as Unknown.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem.Internal;


namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.IOSystem.Internal
{
    public enum RobIOSignalLogicalState
    {
        Unknown = 0,
        Blocked = 1,
        Unblocked = 2
    }

    public enum RobIOSignalValueQuality
    {
        Unknown = 0,
        Good = 1,
        Bad = 2
    }
}
