/*
 * Supervision kinds for standstill, tool and axis checks; None is zero and UNKNOWN is one, both
 * apart from the real kinds.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public enum SupervisionType
    {
        None,
        UNKNOWN,
        StandstillSupervision,
        ToolPositionSupervision,
        ToolSpeedSupervision,
        ToolOrientationSupervision,
        AxisPositionSupervision,
        AxisSpeedSupervision,
    }
}
