/*
 * Configuration states; the error member is zero, so a default value reads as an error.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public enum RobScorchConfigStatus
    {
        ScorchConfigError,
        ScorchConfigLoaded,
        ScorchConfigValidated,
        ScorchConfigLocked,
        ScorchConfigMismatch
    }
}
