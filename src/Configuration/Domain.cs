using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration
{
  /// <summary>
  /// A domain is a namespace for tasks, resources and interconnections.
  /// </summary>
  public class Domain : RobotClient
  {
    /// <summary>
    /// Name as passed in; it is also the last segment of this domain's Url.
    /// </summary>
    private string _name;
    private Type[] _types;
    private Configuration _configuration;
    private File _tempFile;
    private byte[] _content;

    /// <summary>
    /// Guards the lazy load of _types so concurrent readers run InitDomain only once at a time.
    /// </summary>
    private object _lockObject = new object();
    internal Domain(Configuration configuration, string name)
      : base(configuration.Url + "/" + name, configuration.RCP)
    {
      _name = name;
      _configuration = configuration;
    }

    /// <summary>
    /// Name of domain.
    /// </summary>
    public string Name
    {
      get { return _name; }
    }

    internal FileSystemHelper FileSystemHelper
    {
      get { return _configuration.FileSystemHelper; }
    }
    
    /// <summary>
    /// Gets named type.
    /// </summary>
    /// <param name="name">Name of the requested type.</param>
    /// <returns>The type with matchine 'name' or null.</returns>
    public Type GetType(string name)
    {
      // Types is null when loading failed, and then no type is found.
      if (Types != null)
      {
        foreach (Type t in Types)
        {
          if (t.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
          {
            return t;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Gets types in domain
    /// </summary>
    public Type[] Types
    {
      get
      {
        lock (_lockObject)
        {
          // If InitDomain cannot produce a file or content, _types stays null and the next access
          // tries again.
          if (_types == null)
          {
            InitDomain();
          }
          return _types;
        }
      }
    }

    private void CreateTempfile()
    {
      // Due to timing issues this might throw and cause us to retry.
      _tempFile = FileSystemHelper.CreateTempFile();
    }

    private void GetContent()
    {
      // Due to timing issues this might throw and cause us to retry.
      // If it fails its ok.
      _content = FileSystemHelper.FileServices.GetBytes(_tempFile.Path);
    }

    private void InitDomain()
    {
      // Sometimes raises error, so we better try it in isolation.
      try
      {
        // Up to 10 attempts, 20 ms apart.
        DoWithRetry(CreateTempfile, 20, 10); 
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
      }
      if (_tempFile == null)
      {
        Log.Msg(Log.Severity.Debug, "Tempfile not created!");
        return;
      }

      // The configuration is written to the temporary file on the controller in NormalEx mode and
      // then read back.
      SaveAs(_tempFile.Path, "NormalEx");
      // Sometimes raises error, just be patient..
      try
      {
        DoWithRetry(GetContent, 20, 10);
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
      }
      // Without content, the temporary file is still removed; a failure to remove it is only
      // logged.
      if (_content == null)
      {
        Log.Msg(Log.Severity.Debug, "Could not read content!");
        try
        {
          FileSystemHelper.FileServices.DeleteFile(_tempFile.Path);
        }
        catch (System.Exception ex)
        {
          Log.Exception(ex);
        }
        return;
      }

      // Delete written tempfile
      FileSystemHelper.FileServices.DeleteFile(_tempFile.Path);
      // Carriage returns are dropped and backslash-newline continuations are joined, so each
      // instance takes a single line.
      string config_cfg = Encryption.Decrypt(_content).Replace("\r", "").Replace("\\\n", "");
      // A type starts at a line holding only a word and a colon, e.g. "\nEIO_SIGNAL:\n".
      Match match = Regex.Match(config_cfg, @"\n(?<Name>[\w]+):\n");
      List<Type> lstTypes = new List<Type>();
      while (match.Success)
      {
        try
        {
          Type type = new Type(this, match, config_cfg);
          lstTypes.Add(type);
          match = match.NextMatch();
        }
        catch (Exception ex)
        {
          // The first type that fails to parse stops the scan; types parsed before it are kept.
          Log.Exception(ex);
          break;
        }
      }
      _types = lstTypes.ToArray();
    }

    ///<Summary> The point is that we need to counteract random errors by retrying after some pause, until the retry count is used up. </Summary>
    public void DoWithRetry(Action action, int sleepInMilliseconds, int retryCount)
    {
      // A retryCount of N allows N attempts in total. The last exception is rethrown with its
      // original stack.
      while (true)
      {
        try
        {
          action();
          break;  // no errors
        }
        catch /* Exceptions or Errors */
        {
          retryCount -= 1;
          if (retryCount == 0)
          {
            throw;  // pass error up
          }
          System.Threading.Thread.Sleep(sleepInMilliseconds);
          continue;
        }
      }
    }

    private void SaveAs(string path, string mode)
    {
      string eString;
      StringBuilder saveAsArg = new StringBuilder();
      saveAsArg.Append("-File \"");
      saveAsArg.Append(path);
      saveAsArg.Append("\" -Mode ");
      saveAsArg.Append(mode);
      // The controller's status is discarded here, so failures surface only when the file is read.
      RCP.Get(Url, "SaveAs", saveAsArg.ToString(), out eString);
    }

    /// <summary>
    /// Saves the configuration.
    /// </summary>
    /// <param name="path">Path to save file to.</param>
    public void SaveAs(string path)
    {
      SaveAs(path, "Normal");
    }
  }
}
