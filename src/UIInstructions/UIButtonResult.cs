/*
 * Button results numbered from 1; zero names no result, so an unset value matches nothing.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    public enum UIButtonResult
    {
        OK = 1,
        Abort = 2,
        Retry = 3,
        Ignore = 4,
        Cancel = 5,
        Yes = 6,
        No = 7
    }
}
