/*
 * Operating-mode lock states, numbered from 1, so the default zero matches no member.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public enum RobOPModeLockState
    {
        OPModeLockStateUndefined = 1,
        OPModeLockStateLocked,
        OPModeLockStateUnlocked
    }
}
