namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>
    /// Return codes of the RAPID domain.
    /// </summary>
    internal enum RAPIDErrors : uint
    {
        /// <summary>
        /// Success is this nonzero value, not zero.
        /// </summary>
        RERR_OK = 0x00048000
    }
}
