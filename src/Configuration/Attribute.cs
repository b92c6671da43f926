using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration
{
  /// <summary>
  /// Attribute is as leaf type in the configuration system and it includes
  /// all the properties and behaviors of an attribute within the robot 
  /// configuration system.
  /// </summary>
  /// <remarks>
  /// Typical usage is to retrieve the configuration for a specific device and
  /// then proceed to read and possibly modify the configuration parameters
  /// associated with that device. A device in the configuration system
  /// represents an instance to a specific type and it is an aggregation of
  /// key value pairs. A type is an aggregation of attributes and an attribute
  /// provides a collection of entries. Each entry is a key value pair, where 
  /// the key denotes the entry name. 
  /// </remarks>
  public class Attribute : RobotClient
  {
    private string m_ID;
    private Type m_Type;
    private Entry[] m_Entries;

    #region init and cleanup
    /// <summary>
    /// Parses one instance from text starting at pos and leaves pos just past what it consumed, or
    /// rewinds it to an unconsumed type header.
    /// </summary>
    internal Attribute(Type section, string text, ref int pos)
      : base(section.Url, section.RCP)
    {
      this.m_Type = section;
      string key = String.Empty;
      string value = String.Empty;
      string token = string.Empty;
      List<Entry> entries = new List<Entry>();
      int sectionPos;
      // The loop runs until a newline, a type header ending in ':' or the end of text (empty
      // token) ends the instance.
      do
      {
        // Remembered so that a type header read by this iteration can be handed back to the
        // caller.
        sectionPos = pos;
        token = Type.NextToken(text, ref pos);
        if (token.Length > 0)
        {
          // A '-' followed by a non-digit starts a key; "-5" is read as a negative value instead.
          if (token.Length > 1 && token[0] == '-' && "0123456789".IndexOf(token[1]) == -1)
          {
            // A key with no value before the next key is kept as an entry with an empty value,
            // unless it is Hidden.
            if (key.Length > 0 && !key.Equals("Hidden"))
            {
              entries.Add(new Entry(key, value));
            }
            key = token.Substring(1);
            value = String.Empty;
          }
          else if (!token.EndsWith(":") && token != "\n")
          {
            // Surrounding double quotes are stripped, so "abc" and abc store the same value.
            value = token.Trim(new char[] { '"' });
            if (key.Length > 0)
            {
              // The public id is kept as the instance id, not as an entry: hex "1A" is stored as
              // "26". Non-hex text throws FormatException.
              if (key.Equals("_public_id_"))
              {
                m_ID = UInt32.Parse(value, NumberStyles.HexNumber).ToString();
              }
              else if (!key.Equals("Hidden"))
              {
                // Entries keep document order, and a repeated key is added again.
                entries.Add(new Entry(key, value));
              }
              key = String.Empty;
              value = String.Empty;
            }
          }
        }
        // A newline ends the instance; the next token is read ahead to decide whether the position
        // must be put back.
        if (token.Equals("\n"))
        {
          key = String.Empty;
          int newpos = pos;
          token = Type.NextToken(text, ref pos);
          if (token.Equals("-_public_id_"))
          {
            // Puts pos back so the -_public_id_ token is read again as a key.
            pos = newpos;
          }
        }
      } while (token.Length > 0 && token != "\n" && !token.EndsWith(":"));
      // A trailing key with no value is still kept, with an empty value.
      if (key.Length > 0) 
      {
        entries.Add(new Entry(key, value));
      }
      // The type header belongs to the next type, so pos returns to where this iteration started.
      if (token.EndsWith(":")) 
      {
        pos = sectionPos;
      }
      this.m_Entries = entries.ToArray();
    }
    #endregion

    #region Access methods
    /// <summary>
    /// Gets associated type
    /// </summary>
    internal Type Type
    {
      get { return m_Type; }
    }

    /// <summary>
    /// Gets the value associated with name
    /// </summary>
    /// <param name="key">The entry name</param>
    /// <returns>The value assoiciated with the entry 'key'</returns>
    /// <remarks>
    /// If the request fails, the cached value is returned, or
    /// string.Empty if the entry is not cached.
    /// </remarks>
    public string GetValue(string key)
    {
      string result;
      // Builds e.g. -Instance 26 -Attribute "name" -Number 1, using the decimal id parsed from
      // _public_id_.
      StringBuilder instanceArg = new StringBuilder();
      instanceArg.Append("-Instance ");
      instanceArg.Append(m_ID);
      instanceArg.Append("");
      instanceArg.Append(" -Attribute \"");
      instanceArg.Append(key);
      instanceArg.Append("\"");
      instanceArg.Append(" -Number 1");
      // On any non-OK status, the value cached at construction is returned (key matched ignoring
      // case), or empty if there is none.
      uint e = RCP.Get(Url, "Attribute", instanceArg.ToString(), out result);
      if (e != RobReturnCodes.SYS_CTRL_S_OK)
      {
        Log.Msg(Log.Severity.Debug, this.GetType().ToString() + "::GetValue::('" + key + "') Attribute, " + instanceArg.ToString());
        foreach (Entry entry in this.m_Entries)
        {
          if (entry.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
          {
            return entry.Value;
          }
        }
        return string.Empty;
      }
      // The reply's first word is dropped: "x abc def" gives "abc def". A reply without a space is
      // returned whole.
      return result.Substring(result.IndexOf(' ') + 1);
    }

    /// <summary>
    /// Gets the attribute entry cache value associated with name
    /// </summary>
    /// <param name="key">The entry name</param>
    /// <returns>The value assoiciated with the entry 'key'</returns>
    /// <remarks>
    /// If the entry is not found, string.Empty is returned.
    /// </remarks>
    public string GetCachedValue(string key)
    {
      // Unlike the fallback in GetValue, this lookup is case-sensitive.
      foreach (Entry entry in this.Entries)
      {
        if (key.Equals(entry.Key))
        {
          return entry.Value;
        }
      }
      return string.Empty;
    }
    #endregion

    #region Instance Properties
    /// <summary>
    /// Return attribute name.
    /// </summary>
    public string Name
    {
      get 
      {
        // Uses the cached key's exact spelling when one matches "name" ignoring case; otherwise
        // asks the controller for "name".
        string key = "name";
        foreach(Entry entry in this.m_Entries)
        {
          if (entry.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
          {
            key = entry.Key;
            break;
          }
        }
        return GetValue(key); 
      }
    }

    /// <summary>
    /// Gets cached attributes.
    /// </summary>
    public Entry[] Entries
    {
      get { return this.m_Entries; }
    }
    #endregion

    #region Action methods
    /// <summary>
    /// Sets an attribute entry value.
    /// </summary>
    /// <param name="name">The name of the entry.</param>
    /// <param name="value">The value to set.</param>
    /// <returns>ERR_OK if successful.</returns>
    public uint Set(string name, string value)
    {
      // The status from the controller is returned unchanged; Entries still holds the value parsed
      // at construction.
      string eString;
      StringBuilder instanceArg = new StringBuilder();
      instanceArg.Append("-Instance ");
      instanceArg.Append(m_ID);
      instanceArg.Append("");
      instanceArg.Append(" -Attribute \"");
      instanceArg.Append(name);
      instanceArg.Append("\"");
      instanceArg.Append(" -Number 1");
      instanceArg.Append(" -Value \"");
      instanceArg.Append(value);
      instanceArg.Append("\"");
      return RCP.Set(Url, "Attribute", instanceArg.ToString(), out eString);
    }

    /// <summary>
    /// Checks if the instance has an entry for the specified name.
    /// </summary>
    /// <param name="name">The name of the entry.</param>
    /// <returns>True if entry exists, otherwise false.</returns>
    public bool HasEntry(string name)
    {
      // Checks only the entries parsed at construction, ignoring case.
      foreach (Entry entry in this.Entries)
      {
        if (entry.Key.Equals(name, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }
    #endregion

    /// <summary>
    /// Defines an entry concisting of a key making a key/value pair.
    /// </summary>
    public class Entry
    {
      /// <summary>
      /// The name of the entry.
      /// </summary>
      public string Key;

      /// <summary>
      /// The value of the entry.
      /// </summary>
      public string Value;

      internal Entry(string key, string value)
      {
        this.Key = key;
        this.Value = value;
      }

      /// <summary>
      /// Converts the object to a string containing name and value information.
      /// </summary>
      /// <returns>A string containing name and value information.</returns>
      public override string ToString()
      {
        // Null fields print as "null".
        return string.Format("{0} {1}", Key != null ? Key : "null", Value != null ? Value : "null");
      }
    }
  }
}
