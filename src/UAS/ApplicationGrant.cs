/*
 * Reads grant data from XML elements. ApplicationGrant takes the key and value attributes of one
 * element and decides validity from the value, while ApplicationGrantConfig takes the key, value
 * type, resource ID and help ID plus a start version built from nested Major, Minor and Revision
 * elements. Attributes that are absent leave the matching property null.
 */
using System;
using System.Xml;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS
{
    public class ApplicationGrant : RobotClient
    {
        XmlElement _element;

        public string Key { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// A null element is accepted and leaves Key and Value null; the element is stored but not
        /// read again here.
        /// </summary>
        public ApplicationGrant(Controller controller, XmlElement element) : base(controller.Url, controller.RCP)
        {
            this._element = element;
            if (element != null)
            {
                if (element.HasAttribute("key"))
                    Key = element.GetAttribute("key");
                if (element.HasAttribute("value"))
                    Value = element.GetAttribute("value");
            }
        }

        public override string ToString()
        {
            return this.Key;
        }

        /// <summary>
        /// A missing or empty value counts as granted, as does "true" in any letter case; any other
        /// text, such as "false" or "yes", is not valid.
        /// </summary>
        internal bool IsValid()
        {
            if (string.IsNullOrEmpty(Value))
                return true;

            if (Value.Equals("true", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Configuration entry for one grant key, filled only from attributes and child elements that
    /// are present.
    /// </summary>
    class ApplicationGrantConfig
    {
        public string key { get; private set; }

        public string valueType { get; private set; }

        public string resourceID { get; private set; }

        public string helpID { get; private set; }

        public Version StartVersion { get; private set; }

        internal ApplicationGrantConfig(XmlElement xmlElement)
        {
            if (xmlElement.HasAttribute("key"))
                key = xmlElement.GetAttribute("key");
            if (xmlElement.HasAttribute("valueType"))
                valueType = xmlElement.GetAttribute("valueType");
            if (xmlElement.HasAttribute("resourceID"))
                resourceID = xmlElement.GetAttribute("resourceID");
            if (xmlElement.HasAttribute("helpID"))
                helpID = xmlElement.GetAttribute("helpID");

            // Each version part stays 0 when its element is absent.
            int revision = 0, minor = 0, major = 0;

            if (xmlElement.HasChildNodes)
            {
                foreach (object o in xmlElement.ChildNodes)
                {
                    XmlElement xmlChildElement = o as XmlElement;
                    if (xmlChildElement == null)
                        continue;

                    if (xmlChildElement.Name.Equals("StartVersion", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (object childNode in xmlChildElement.ChildNodes)
                        {
                            XmlElement xmlVersionElement = childNode as XmlElement;
                            if (xmlVersionElement == null)
                                continue;

                            if (xmlVersionElement.Name.Equals("Major", StringComparison.OrdinalIgnoreCase))
                                major = int.Parse(xmlVersionElement.InnerText);
                            if (xmlVersionElement.Name.Equals("Minor", StringComparison.OrdinalIgnoreCase))
                                minor = int.Parse(xmlVersionElement.InnerText);
                            if (xmlVersionElement.Name.Equals("Revision", StringComparison.OrdinalIgnoreCase))
                                revision = int.Parse(xmlVersionElement.InnerText);

                        }
                    }
                }
            }

            // Revision goes into the fourth Version field and the build field is fixed at 0: Major
            // 6, Minor 3 and Revision 2 give 6.3.0.2.
            StartVersion = new Version(major, minor, 0, revision);
        }

        /// <summary>
        /// Joins the four text fields with single spaces; a null field appends nothing, which
        /// leaves two spaces side by side.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(key);
            sb.Append(" ");
            sb.Append(valueType);
            sb.Append(" ");
            sb.Append(resourceID);
            sb.Append(" ");
            sb.Append(helpID);
            return sb.ToString();
        }
    }
}
