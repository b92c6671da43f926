using DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal
{
    /// <summary>
    /// Represents an <see cref="Title"/> class.
    /// </summary>
    internal class Title
    {
        #region Fields

        /// <summary>
        /// The domain of the <see cref="Title"/>.
        /// </summary>
        private int _domain;

        /// <summary>
        /// The number of the <see cref="Title"/>.
        /// </summary>
        private int _number;

        /// <summary>
        /// The content of the <see cref="Title"/>.
        /// </summary>
        private string _content;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new instance of the Title class.
        /// </summary>
        /// <param name="xmlReader">The XmlReader positioned on the information about the <see cref="Title"/>.</param>
        internal Title(XmlReader xmlReader)
        {
            //save the node
            _domain = int.Parse(xmlReader.GetAttribute("domain"));
            // int.Parse throws if the domain or number attribute is missing or not an integer, so
            // a malformed Title fails to construct.
            _number = int.Parse(xmlReader.GetAttribute("number"));
            // ReadInnerXml moves the reader past this element, so both attributes must be read
            // before it. The inner markup is wrapped back in a Title element so the stored content
            // has a single root.
            _content = "<Title>" + xmlReader.ReadInnerXml() + "</Title>";
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the domain of the <see cref="Title"/>.
        /// </summary>
        public int Domain
        {
            get { return _domain; }
        }

        /// <summary>
        /// Gets the number of the <see cref="Title"/>.
        /// </summary>
        public int Number
        {
            get { return _number; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Formats the title of the <see cref="Title"/> with the used <see cref="MessageData"/>.
        /// </summary>
        /// <param name="messageData">The <see cref="MessageData"/> of the usage instance of the <see cref="Title"/>.</param>
        /// <returns>Title formatted with the <see cref="MessageData"/> as a string.</returns>
        public string FormatMessage(MessageData messageData)
        {
            return Registry.FormatMessage(messageData, _content);
        }

        #endregion
    }
}
