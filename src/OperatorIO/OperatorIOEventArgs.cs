/*
 * Abstract base for operator I/O event arguments; each subclass supplies the internal Url.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.OperatorIO
{
    public abstract class OperatorIOEventArgs
    {
        protected OperatorIOEventArgs()
        {
        }

        internal abstract string Url
        {
            get;
        }
    }
}
