using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS
{
    /// <summary>
    /// Summary description for Grants.
    /// </summary>
    public class Grant
    {
        #region member variables
        private XmlElement _element = null;

        /// <summary>The grant.</summary>
        public string Name
        { 
            get;
            private set;
        }
        #endregion

        internal Grant(XmlElement element)
        {
            _element = element;
            if ( element != null )
            {
                if ( element.HasAttribute("name") ) {
                    Name = element.GetAttribute("name");
                }
            }
        }

        /// <summary>
        /// The value of the Grant.
        /// </summary>
        /// <returns>The value of the Grant.</returns>
        public override string ToString()
        {
            return Name;
        }

    }
}
