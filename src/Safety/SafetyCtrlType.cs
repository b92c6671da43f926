/*
 * Safety controller kinds; Basic is zero, so a default value reads as Basic, not None.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public enum SafetyCtrlType
    {
        Basic,
        Pro,
        None,
    }
}
