namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
  /// <summary>
  /// RobotClient class.
  /// </summary>
  /// <remarks>
  /// RobotClient is the base class for all clients communicating with the controller.
  /// </remarks>
  public class RobotClient
  {
    private RobotCommunicationProtocol _rcp = null;
    private string _url = null;

    #region Properties
    /// <summary>
    /// Gets the client's communication channel.
    /// </summary>
    internal RobotCommunicationProtocol RCP
    {
      get { return _rcp; }
    }

    /// <summary>
    /// Gets the URL of the current connection.
    /// </summary>
    internal string Url
    {
      get { return _url; }
    }
    #endregion

    #region Init & cleanup
    /// <summary>
    /// Initializes a new instance of the RobotClient class.
    /// </summary>
    /// <param name="url">THe url to create client to.</param>
    /// <param name="rcp">The channel to use as communication protocol.</param>
    internal RobotClient(string url, RobotCommunicationProtocol rcp)
    {
      // Each client takes a reference on the shared channel; rcp must not be null because AddRef
      // is called on it.
      _url = url;
      _rcp = rcp;
      _rcp.AddRef();
    }

    /// <summary>
    /// Destroys an instance of a RobotClient.
    /// </summary>
    ~RobotClient()
    {
      if (_rcp != null)
      {
        _rcp.Release();
        // Cleared after release so the reference is returned only once.
        _rcp = null;
      }
    }
    #endregion
  }
}
