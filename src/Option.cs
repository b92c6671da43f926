#region Using Directives
using System;
using System.Xml;
using System.Xml.Linq;

using System.Collections.Generic;
#endregion

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
  /// <summary>
  /// (USE)
  /// Summary:    Class for describing an option supported by IRC5.
  /// </summary>
  public class Option
    {
        #region Private fields

        /// <summary>
        /// (IGNORE)
        /// Summary:    Holds the value of the Description property.
        /// </summary>/// <returns>
        /// Returns:    The value of Description.
        /// </returns>
        string m_Description;

        /// <summary>
        /// (IGNORE)
        /// Summary:    Holds the array of Children options.
        /// </summary>
        Option[] m_Children;

        #endregion
        #region Public properties

        /// <summary>
        /// (USE)
        /// Summary:    This property contains the current Description string.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Description string.
        /// </returns>
        public string Description
        {
            get
            {
                return m_Description;
            }
        }

        /// <summary>
        /// (USE)
        /// Summary:    This property contains the current array of children options.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Children array.
        /// </returns>
        public Option[] Children
        {
            get
            {
                return m_Children;
            }
        }

        #endregion

        #region Internal constructors

        /// <summary>
        /// (IGNORE)
        /// Summary:    Initializes an instance of the Option class.
        /// </summary>
        /// <param name="xmlNode">
        /// The parameter (xmlNode) is of type XmlNode
        /// </param>
        internal Option(XmlNode xmlNode)
    {
        // Builds one node of an option tree. The descr attribute is required: if it is missing the
        // indexer yields null and this throws a NullReferenceException.
        m_Description = xmlNode.Attributes["descr"].Value;

        List<Option> lst = new List<Option>();

        // Only direct SubOption children are read, in document order, each becoming a child Option
        // recursively. With none, Children is an empty array, never null.
        foreach (XmlNode s in xmlNode.SelectNodes("SubOption"))
        {
            lst.Add(new Option(s));
        }

        m_Children = lst.ToArray();
    }


        /// <summary>
        /// (IGNORE)
        /// Summary:    Initializes an instance of the Option class.
        /// </summary>
        /// <param name="element">
        /// The parameter (element) is of type XElement
        /// </param>
        internal Option(XElement element)
    {
        // Same rule as the XmlNode form: Attribute returns null when descr is absent, so this
        // throws.
        m_Description = element.Attribute("descr").Value;

        List<Option> lst = new List<Option>();

        // Elements reads only direct children named SubOption, so deeper ones are reached only
        // through recursion.
        foreach (XElement s in element.Elements("SubOption"))
        {
            lst.Add(new Option(s));
        }

        m_Children = lst.ToArray();
    }

    #endregion

        #region Public method overload list
        #region ToString method

        /// <summary>
        /// (OVERRIDE)
        /// Summary:    Returns a string representation of this object.
        /// </summary>
        /// <returns>
        /// Returns:    A string representation of the object.
        /// </returns>
        public override string ToString()
        {
            return Description;
        }

    #endregion

    #endregion
  }
}
