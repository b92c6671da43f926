/*
 * Five function keys numbered 1 to 5; zero matches no key.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    public enum UITPFunctionKey
    {
        TPFK1 = 1,
        TPFK2 = 2,
        TPFK3 = 3,
        TPFK4 = 4,
        TPFK5 = 5
    }
}
