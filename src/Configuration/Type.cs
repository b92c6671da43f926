/*
 * Parses one type section from decrypted configuration text, starting right after the "Name:"
 * header that the caller matched. NextToken splits the text into words and newline tokens. Each
 * token that begins with "-" rewinds to where that token starts and hands the text to an
 * Attribute, which consumes one instance and moves pos on. Parsing stops at the next token ending
 * in ":", which is the next header, or at the end of the text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration
{
  /// <summary>
  /// Provides access to descriptions of resources. As a type are configuration
  /// attributes collected.
  /// </summary>
  public class Type : RobotClient
  {
    private const string _Whitespaces = " \t";
    private string m_Name;
    private Domain m_Domain;
    private Attribute[] m_Attributes;

    #region Construction
    internal Type(Domain domain, Match typeMatch, string text)
      : base(domain.Url + "/" + typeMatch.Groups["Name"].Value, domain.RCP)
    {
      this.m_Domain = domain;
      this.m_Name = typeMatch.Groups["Name"].Value;
      List<Attribute> attributes = new List<Attribute>();
      // Parsing begins after the matched header, including its trailing newline.
      int pos = typeMatch.Index + typeMatch.Length;
      int tokenStart = pos;
      string token = NextToken(text, ref pos);
      while (!token.EndsWith(":") && pos < text.Length)
      {
        if (token.StartsWith("-"))
        {
          // Rewinding lets the Attribute parser read this "-" token as its first key.
          pos = tokenStart;
          Attribute hAttribute = new Attribute(this, text, ref pos);
          attributes.Add(hAttribute);
        }
        tokenStart = pos;
        token = NextToken(text, ref pos);
      }
      if (pos < text.Length && token.EndsWith(":"))
      {
        pos = tokenStart;
      }
      this.m_Attributes = attributes.ToArray();
    }
    #endregion
   
     #region Access
    internal Domain Domain
    {
      get { return m_Domain; }
    }

    /// <summary>
    /// Gets type name.
    /// </summary>
    public string Name
    {
      get { return m_Name; }
    }

    /// <summary>
    /// Skips spaces and tabs, drops "#" comments up to the newline, returns "\n" as its own token
    /// and otherwise returns a run of non-whitespace characters with any quotes kept. For example,
    /// from pos 0 in "  -Name x\n" it returns "-Name" and leaves pos at 7. At the end of the text
    /// it returns an empty string.
    /// </summary>
    internal static string NextToken(string text, ref int pos)
    {
      while (pos < text.Length && _Whitespaces.IndexOf(text[pos]) != -1)
      {
        pos++;
      }
      if (pos == text.Length)
      {
        return string.Empty;
      }
      if (text[pos] == '#')
      {
        while (pos < text.Length && text[pos] != '\n')
        {
          pos++;
        }
        if (pos == text.Length)
        {
          return string.Empty;
        }
      }
      if (text[pos] == '\n')
      {
        pos++;
        return "\n";
      }

      StringBuilder sb = new StringBuilder();
      while (pos < text.Length && text[pos] != '\n' && _Whitespaces.IndexOf(text[pos]) == -1)
      {
        sb.Append(text[pos]);
        pos++;
      }
      return sb.ToString();
    }

    /// <summary>
    /// Gets read only access to instances in type.
    /// </summary>
    public Attribute[] Attributes
    {
      get { return m_Attributes; }
    }

    /// <summary>
    /// Gets named instance.
    /// </summary>
    /// <param name="name">Name of instance to get.</param>
    /// <returns>The instance matching the name or null.</returns>
    public Attribute GetAttribute(string name)
    {
      // Each comparison reads inst.Name, which asks the controller for the attribute's name entry
      // and falls back to the cached value if the request fails.
      foreach (Attribute inst in m_Attributes)
      {
        if (inst.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
        {
          return inst;
        }
      }
      return null;
    }
    #endregion
  }
}
