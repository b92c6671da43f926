/*
 * Three load-configuration states; the zero default is the error member.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public enum RobScorchLoadConfigStatus
    {
        ScorchLoadConfigError,
        ScorchLoadConfigPermitted,
        ScorchLoadConfigDeclined
    };
}
