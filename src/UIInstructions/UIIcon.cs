/*
 * Icon choices; Undefined is -1 while None is zero, the default.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    public enum UIIcon
    {
        Undefined = -1,
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
