/*
 * Wraps one auto condition request that is parsed from a regex match with the named groups
 * AutoCondition, ID and Acknowledgeable. The constructor maps the condition code to the
 * AutoCondition enum, parses the numeric ID and turns the acknowledge flag into a bool, and the
 * properties only read those fields back.
 */
using System;
using System.Text.RegularExpressions;
using System.Text;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
  /// <summary>
  /// AutoConditionRequest
  /// </summary>
  public class AutoConditionRequest
  {
    private AutoCondition m_AutoCondition;
    private uint _ID;
    private bool m_Acknowledgeable;

    #region Properties
    
    /// <summary>
    /// Gets the autocondition
    /// </summary>
    public AutoCondition AutoCondition
    {
      get { return m_AutoCondition; }
    }

    /// <summary>
    /// Gets the request ID
    /// </summary>
    internal uint ID
    {
      get { return _ID; }
    }

    /// <summary>
    /// Gets a value indicating whether the request is acknowledgeable
    /// </summary>
    public bool Acknowledgeable
    {
      get { return m_Acknowledgeable; }
    }
    #endregion

    #region Construction
    
    internal AutoConditionRequest(Match match)
    {
      // Codes outside the six listed leave m_AutoCondition at its default zero enum value instead
      // of failing.
      switch (match.Groups["AutoCondition"].Value)
      {
        case "Blk": m_AutoCondition = AutoCondition.BlockedSignals; break;
        case "Deact": m_AutoCondition = AutoCondition.DeactivatedTasks; break;
        case "CallChn": m_AutoCondition = AutoCondition.CallChain; break;
        case "SpeedOvr": m_AutoCondition = AutoCondition.SpeedOverride; break;
        case "RunMode": m_AutoCondition = AutoCondition.RunMode; break;
        case "StartExc": m_AutoCondition = AutoCondition.StartExecute; break;
        default:
          break;
      }
      // uint.Parse throws on an empty, signed, non-numeric or too-large ID group, so ID errors
      // surface before the flag is checked.
      _ID = uint.Parse(match.Groups["ID"].Value);
      // Only the exact strings "0" and "1" are accepted; any other flag, including an empty group,
      // aborts construction with an exception.
      switch (match.Groups["Acknowledgeable"].Value)
      {
        case "0": m_Acknowledgeable = false; break;
        case "1": m_Acknowledgeable = true; break;
        default:
          throw new Exception(this.GetType().ToString() + "::AutoConditionRequest(...): format exception");
      }
    }
    #endregion

    #region Methods
    
    /// <summary>
    /// Returns a string that represents the current object
    /// </summary>
    /// <returns>A string that represents the current object</returns>
    public override string ToString()
    {
      // For example, a RunMode request with ID 5 that can be acknowledged gives
      // "AutoCondition=RunMode, ID=5, Acknowledgeable=True".
      StringBuilder sb = new StringBuilder();
      sb.Append("AutoCondition=");
      sb.Append(this.AutoCondition.ToString());
      sb.Append(", ID=");
      sb.Append(this.ID.ToString());
      sb.Append(", Acknowledgeable=");
      sb.Append(this.Acknowledgeable.ToString());
      return sb.ToString();
    }
    #endregion
  }
}
