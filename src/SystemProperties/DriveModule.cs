#region Using Directives
using System.Collections.Generic;
using System.Xml;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
#endregion

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.SystemProperties
{
  /// <summary>
  /// (PUBLISH=CONTROLLER.IRC5.SYSTEMPROPERTIES.DRIVEMODULE)
  /// Summary:    Describes a drive module with its categories and options.
  /// </summary>
  public class DriveModule
    {
        #region Private fields

        /// <summary>
        /// (IGNORE)
        /// Summary:    Holds the value of the Name property.
        /// </summary>/// <returns>
        /// Returns:    The value of Name.
        /// </returns>
        string m_Name;

        /// <summary>
        /// (IGNORE)
        /// Summary:    Holds the value of the Key property.
        /// </summary>/// <returns>
        /// Returns:    The value of Key.
        /// </returns>
        string m_Key;

        /// <summary>
        /// (IGNORE)
        /// Summary:    Holds the value of the SignatureNr property.
        /// </summary>/// <returns>
        /// Returns:    The value of SignatureNr.
        /// </returns>
        string m_SignatureNr;

        #endregion

        #region Public properties

        /// <summary>
        /// (USE)
        /// Summary:    This property contains the current Name string.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Name string.
        /// </returns>
        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// (USE)
        /// Summary:    This property contains the current Key string.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Key string.
        /// </returns>
        public string Key
        {
            get
            {
                return m_Key;
            }
        }

        /// <summary>
        /// (USE)
        /// Summary:    This property contains the current SignatureNr string.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current SignatureNr string.
        /// </returns>
        public string SignatureNr
        {
            get
            {
                return m_SignatureNr;
            }
        }

        /// <summary>
        /// (IGNORE)
        /// Summary:    Holds the list of Category objects.
        /// </summary>
        List<Category> lstCategory;

        /// <summary>
        /// (USE)
        /// Summary:    This property contains the current list of Category objects.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Category list.
        /// </returns>
        public Category[] Categories
        {
            get
            {
                // ToArray copies the list on each call, so callers cannot add or remove categories
                // through the result, but the Category objects themselves are shared.
                return lstCategory.ToArray();
            }
        }

        /// <summary>
        /// (IGNORE)
        /// Summary:    Holds the list of Option objects.
        /// </summary>
        List<Option> lstOptions;

        /// <summary>
        /// (USE)
        /// Summary:    This property contains the current list of Option objects.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Option list.
        /// </returns>
        public Option[] Options
        {
            get
            {
                // Same copy rule as Categories: a new array each call, with shared Option objects.
                return lstOptions.ToArray();
            }
        }

        #endregion

        #region Internal constructors

        /// <summary>
        /// (IGNORE)
        /// Summary:    Initializes an instance of the DriveModule class.
        /// </summary>
        /// <param name="xmlNode">
        /// The parameter (xmlNode) is of type XmlNode
        /// </param>
        internal DriveModule(XmlNode xmlNode)
    {
        // The lists are created before parsing, so Categories and Options give an empty array
        // rather than null when the node has no such children.
        lstCategory = new List<Category>();
        lstOptions = new List<Option>();

        // Only direct children are scanned; nested content is left to Category and Option to
        // parse.
        foreach (XmlNode n in xmlNode.ChildNodes)
        {
            // Only element children are read; text, whitespace and comment nodes are skipped.
            if (n.NodeType == XmlNodeType.Element)
            {
                // Names match exactly and case-sensitively, prefix included; any other element is
                // ignored without error.
                switch (n.Name)
                {
                    case "Name":
                        // A repeated Name, Key or SignatureNr element overwrites the earlier
                        // value, so the last one wins; if the element is absent the property stays
                        // null.
                        m_Name = n.InnerText;
                        break;

                    case "Key":
                        m_Key = n.InnerText;
                        break;

                    case "SignatureNr":
                        m_SignatureNr = n.InnerText;
                        break;

                    // Every Category and Option element is added in document order, duplicates
                    // included.
                    case "Category":
                        lock(lstCategory)
                            lstCategory.Add(new Category(n));
                        break;

                    case "Option":
                        lock(lstOptions)
                            lstOptions.Add(new Option(n));
                        break;
                }
            }
        }
    }

    #endregion
  }
}
