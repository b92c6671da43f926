/*
 * Safety modes: active, commissioning and service, with error as the zero default value.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public enum RobScorchSafetyMode
    {
        ScorchSafetyModeError,
        ScorchSafetyModeActiveMode,
        ScorchSafetyModeCommissioningMode,
        ScorchSafetyModeServiceMode
    }
}
