namespace  DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    /// <summary>
    /// A delegate for handling incoming event messages. 
    /// </summary>
    /// <param name="data"></param>
    internal delegate void RobotEventHandler(RobotEventData data);
}
