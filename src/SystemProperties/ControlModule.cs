using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.SystemProperties
{
    /// <summary>
    /// The control module of the system: its name and options.
    /// </summary>
    public class ControlModule
    {
        List<Option> lstOptions = new List<Option>();

        public string Name { get; private set; }

        public Option[] Options
        {
            get
            {
                // Each call returns a new array, so callers cannot change the stored option list.
                return lstOptions.ToArray();
            }
        }

        /// <summary>
        /// Only direct children named exactly "Name" or "Option" are read. A later Name replaces an
        /// earlier one, and Name stays null when none exists.
        /// </summary>
        internal ControlModule(XmlNode xmlNode)
        {
            foreach (XmlNode n in xmlNode.ChildNodes)
            {
                if (n.Name == "Name")
                    Name = n.InnerText;
                else if (n.Name == "Option")
                    lstOptions.Add(new Option(n));
            }
        }
    }
}
