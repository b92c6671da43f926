namespace DRAVEVIO.Robotics.Paint
{
    /// <summary>
    /// Handles an event with one argument.
    /// </summary>
    public delegate void Handler<T>(T arg);

    /// <summary>
    /// Handles an event raised by <paramref name="sender"/> with one argument.
    /// </summary>
    public delegate void Handler<T1, T2>(T1 sender, T2 arg);

    /// <summary>
    /// Handles an event raised by <paramref name="sender"/> with two arguments.
    /// </summary>
    public delegate void Handler<T1, T2, T3>(T1 sender, T2 a1, T3 a2);
}
