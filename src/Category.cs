using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// A category of a drive module, e.g. &lt;Category descr="Manipulators"&gt;IRB 5500-22&lt;/Category&gt;.
    /// </summary>
    public class Category
    {
        public string Description { get; private set; }

        public string Value { get; private set; }

        internal Category(XmlNode xmlNode)
        {
            XmlAttribute descr = xmlNode.Attributes["descr"];
            Description = descr != null ? descr.Value : string.Empty;
            Value = xmlNode.InnerText;
        }
    }
}
