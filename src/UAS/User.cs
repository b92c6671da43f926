using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS
{
    /// <summary>
    /// Summary description for User.
    /// </summary>
    public class User
    {
        #region member variables
        private XmlElement _element = null;

        /// <summary>
        /// the none user
        /// </summary>
        public static User None
        {
            get
            {
                return new User("None", string.Empty, false);
            }
        }
        /// <summary>
        /// the default user of the controller
        /// </summary>
        public static User DefaultUser
        {
            get
            {
                return new User("Default User", "robotics", false);
            }
        }

        /// <summary>
        /// Name of the user
        /// </summary>
        public string Name
        { 
            get;
            private set;
        }

        /// <summary>
        /// the Password of the user
        /// </summary>
        public string Password
        {
            get;
            private set;
        }

        /// <summary>
        /// Flag to determine if the user is enabled. Returns true if enabled
        /// </summary>
        public bool Enabled
        {
            get;
            private set;
        }
        #endregion

        internal User(XmlElement element)
        {
            _element = element;
            if ( element != null )
            {
                if ( element.HasAttribute("name") ) {
                    Name = element.GetAttribute("name");
                }
                if ( element.HasAttribute("password") ) {
                    Password = element.GetAttribute("password");
                }
                if ( element.HasAttribute("enabled") ) {
                    Enabled = bool.Parse(element.GetAttribute("enabled"));
                }
            }
            if (Name == DefaultUser.Name)
            {
                Password = DefaultUser.Password;
            }
        }

        internal User(string name, string password)
        {
            Name = name;
            Password = password;
            Enabled = false;
        }

        internal User(string name, string password, bool enabled)
        {
            Name = name;
            Password = password;
            Enabled = enabled;
        }

        /// <summary>
        /// The value of the user.
        /// </summary>
        /// <returns>The value of the user.</returns>
        public override string ToString()
        {
            return Name;
        }

    }
}
