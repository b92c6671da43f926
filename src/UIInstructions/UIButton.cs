/*
 * Button sets for a prompt; None is -1, so the zero default is the single OK button.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    public enum UIButton
    {
        None = -1,
        OK = 0,
        AbortRetryIgnore = 1,
        OKCancel = 2,
        RetryCancel = 3,
        YesNo = 4,
        YesNoCancel = 5
    }
}
