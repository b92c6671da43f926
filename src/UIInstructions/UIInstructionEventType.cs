namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    /// <summary>
    /// Defines UI instruction event types.
    /// </summary>
    public enum UIInstructionEventType
    {
        /// <summary>
        /// Undefined is first, so it is the default (zero) value.
        /// </summary>
        Undefined,
        Post,
        Send,
        Abort
    }

}
