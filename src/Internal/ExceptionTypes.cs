/*
 * Holds a single internal exception kind, Format, whose value is zero.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    enum ExceptionType
    {
        Format
    }
}
