/*
 * Acts as the root of the controller configuration tree at the controller URL plus "/CONFIG". It
 * lists and caches the domains that the controller reports as children, and GetDomain looks them
 * up by name. Mastership requests, release and the IsMaster check are passed to Controller helpers
 * under the "CFG" domain. The MasterChanged event owns a single controller subscription, which is
 * created when the first handler is added and dropped when the last one is removed, and
 * MasterChangedHandler turns the raw event text into a Mastership value.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration
{
  /// <summary>
  /// Configuration wraps the RobotWare configuration system. 
  /// </summary>
  public class Configuration : RobotClient
  {
    /// <summary>
    /// Kept so that FileSystemHelper can reach the controller's file system, which domains use for
    /// their temporary export files.
    /// </summary>
    readonly Controller _controller;
    private List<Domain> _lstDomains = new List<Domain>();
    /// <summary>
    /// Set only while MasterChanged has at least one handler; otherwise null.
    /// </summary>
    private RobEventSubscription _subscriptionMasterShip = null;

    internal Configuration(Controller controller)
      : base(controller.Url + "/CONFIG", controller.RCP)
    {
      this._controller = controller;
    }

    internal FileSystemHelper FileSystemHelper
    {
      get { return _controller.FileSystem; }
    }

    #region Access methods
    /// <summary>
    /// Gets available domains.
    /// </summary>
    public IList<Domain> Domains
    {
      get
      {
        lock (_lstDomains)
        {
          // The cache is filled once. If the controller reports no domain children, it stays empty
          // and the next access queries the controller again.
          if (_lstDomains.Count == 0)
          {
            List<Domain> lstDomains = new List<Domain>();
            string[] children;
            try
            {
              // Failures are logged and rethrown, and they leave the cache untouched.
              children = RCP.GetChildren(Url);
            }
            catch (Exception ex)
            {
              Log.Exception(ex);
              throw;
            }
            foreach (string child in children)
            {
              // A child such as "SYS;CfgD" yields the domain "SYS", and children without ";CfgD"
              // are skipped.
              Match m = Regex.Match(child, "(?<Name>[\\w]+);CfgD");
              if (m.Success)
              {
                Domain domain = new Domain(this, m.Groups["Name"].Value);
                lstDomains.Add(domain);
              }
            }
            // Domains are collected in a local list first, so an exception while building them
            // never leaves a partly filled cache.
            _lstDomains.AddRange(lstDomains);
          }
          // The caller gets a read-only view over the cached list itself.
          return _lstDomains.AsReadOnly();
        }
      }
    }
    #endregion

    #region Action methods
    /// <summary>
    /// Request mastership
    /// </summary>
    public bool RequestMaster()
    {
      uint error;
      return Controller.RequestMaster(RCP, "CFG", out error);
    }
    /// <summary>
    /// Relase mastership.
    /// </summary>
    public uint ReleaseMaster()
    {
      return Controller.ReleaseMaster(RCP, "CFG");
    }
    #endregion

    #region Events
    /// <summary>
    /// Mastership changed events
    /// </summary>
    private Handler<Configuration, Mastership> _masterChanged;
    /// <summary>
    /// Get or set master changed event handler
    /// </summary>
    public event Handler<Configuration, Mastership> MasterChanged
    {
      add
      {
        // Only the first handler creates and registers the controller subscription, and later
        // handlers just join the delegate.
        if (this._masterChanged == null ||
            this._masterChanged.GetInvocationList().Length < 1)
        {
          this._masterChanged += value;
          this._subscriptionMasterShip = new RobEventSubscription(this.Url, "CurrentMasterUid", "-Domain CFG", this.MasterChangedHandler);
          this.RCP.Subscribe(this._subscriptionMasterShip);
          return;
        }
        this._masterChanged += value;
        return;
      }
      remove
      {
        // Once the last handler is gone, the controller subscription is cancelled and cleared.
        this._masterChanged -= value;
        if (this._masterChanged == null ||
            this._masterChanged.GetInvocationList().Length < 1)
        {
          this.RCP.Unsubscribe(this._subscriptionMasterShip);
          this._subscriptionMasterShip = null;
        }
      }
    }

    private void MasterChangedHandler(RobotEventData data)
    {
      uint id = 0;
      // For "-Status HeldLocal -Uid 7", Status is "HeldLocal" and id becomes 7. The fallback
      // pattern without a uid leaves id at 0.
      Match m = Regex.Match(data.Data, "-Status (?<Status>[\\D\\d]+) -Uid (?<Uid>\\d+)");
      if (m.Success == false)
      {
        // check for master change statuses without uid
        m = Regex.Match(data.Data, "-Status (?<Status>[\\D\\d]+)");
      }
      else
      {
        id = UInt32.Parse(m.Groups["Uid"].Value);
      }
      if (m.Success == false)
      {
        Log.Msg(Log.Severity.Debug, this.GetType().ToString() + "::MasterChangedHandler(data='" + data.Data + "')");
        return;
      }
      Mastership eStatus;
      switch (m.Groups["Status"].Value)
      {
        // Both held states report Local when the uid equals this connection's client id and Remote
        // otherwise, so the reported status depends on the uid alone.
        case "HeldLocal": eStatus = (id == RCP.CID) ? Mastership.Local : Mastership.Remote; break;
        case "HeldRemote": eStatus = (id != RCP.CID) ? Mastership.Remote : Mastership.Local; break;
        case "NoMaster": eStatus = Mastership.None; break;
        default:
          Log.Msg(Log.Severity.Debug, this.GetType().ToString() + "::MasterChangedHandler(data='" + data.Data + "'): Unknown status");
          return;
      }
      // The delegate is copied first, so a handler removed on another thread between the null
      // check and the call cannot cause a null invocation.
      Handler<Configuration, Mastership> masterChanged = this._masterChanged;
      if (masterChanged != null) masterChanged.Invoke(this, eStatus);
    }
    #endregion

    /// <summary>
    /// Gets a value indicating whether the client connection is CFG master of the controller.
    /// </summary>
    public bool IsMaster
    {
      get
      {
        return Controller.IsMaster(RCP, "CFG");
      }
    }

    /// <summary>
    /// Returns the named domain if the domain is known.
    /// </summary>
    /// <param name="name">The name of the domain.</param>
    /// <returns>The domain named with the given argument or null if no match is found.</returns>
    public Domain GetDomain(string name)
    {
      foreach (Domain d in Domains)
      {
        // The comparison ignores case, and the first call triggers the lazy domain load.
        if (d.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) return d;
      }
      return null;
    }
  }
}
