using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS
{
    /// <summary>
    /// UAS
    /// </summary>
    public class UAS : RobotClient
    {
        #region member variables
        private const uint NO_ERROR = RobReturnCodes.SYS_CTRL_S_OK;

        private Controller _controller;

        private List<User> _uasUsers = null;
        private List<Grant> _uasGrants = null;
        private List<ApplicationGrant> _uasApplicationGrants = null;

        private List<Grant> _userGrants = null;
        private List<ApplicationGrant> _userApplicationGrants = null;

        private System.Lazy<Configuration> _configuration;

        string _user = string.Empty;
        string _password = string.Empty;
        string _application = string.Empty;
        string _location = "Local";
        string _alias = string.Empty;
        Internal.Registry _registry = null;

        private event Handler<Controller, User> _userChanged;
        #endregion

        internal UAS(Controller controller)
            : base(controller.Url, controller.RCP)
        {
            _controller = controller;
            try
            {
                // Lazy, so the Configuration is built on first use of the property, and only once
                // even with concurrent callers.
                _configuration = new System.Lazy<Configuration>(delegate()
                    {
                        Log.Msg(Log.Severity.Trace, "->creating UAS.Configuration");
                        Configuration temp = new Configuration(_controller);
                        Log.Msg(Log.Severity.Trace, "<-creating UAS.Configuration");
                        return temp;
                    }
                    );
            }
            catch
            {
                throw;
            }
        }

        #region Handler<Controller,User> UserChanged

        /// <summary>
        /// Notifies a user when the user is changed.
        /// This event is fired when the user is logged on or logged off.
        /// </summary>
        public virtual event Handler<Controller, User> UserChanged
        {
            // Each new handler is called at once with the current user, which is null before any
            // logon or logoff.
            add
            {
                _userChanged += value;
                value(_controller, CurrentUser);
            }
            remove
            {
                _userChanged -= value;
            }
        }
        
        

        #endregion

        #region members
        /// <summary>
        /// Reference to the current user, if any.
        /// </summary>
        public User CurrentUser
        {
            // Set by Logon to the new user and by ClearUserInfo to User.None.
            get;
            private set;
        }

        /// <summary>
        /// The user of the system.
        /// </summary>
        public string User
        {
            get
            {
                return _user;
            }
            internal set
            {
                _user = value;
            }
        }

        /// <summary>
        /// The password of the system.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
        }

        /// <summary>
        /// The application of the system.
        /// </summary>
        public string Application
        {
            get
            {
                return _application;
            }
        }

        /// <summary>
        /// The location of the system.
        /// </summary>
        public string Location
        {
            get
            {
                return _location;
            }
        }

        /// <summary>
        /// The alias of the system.
        /// </summary>
        public string Alias
        {
            get
            {
                return _alias;
            }
        }

        /// <summary>
        /// Gets a Configuration object for reading the UAS config
        /// </summary>
        public Configuration Configuration
        {
            get
            {
                return _configuration.Value;
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Gets the UAS users.
        /// </summary>
        public IList<User> UasUsers
        {
            get
            {
                // Cached until a logon or logoff clears it. A failed fetch throws before caching,
                // so the next call retries; an empty response caches an empty list.
                if (_uasUsers == null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    string uasUserResponse = string.Empty;
                    try
                    {
                        uasUserResponse = GetUASUsersFromController();
                    }
                    catch (Exception generalException)
                    {
                        Log.Exception(generalException);
                        throw;
                    }
                    _uasUsers = new List<User>();
                    if (!string.IsNullOrEmpty(uasUserResponse))
                    {
                        xmlDoc.LoadXml(uasUserResponse);
                        lock (_uasUsers)
                        {
                            foreach (XmlNode node in xmlDoc.SelectNodes("/UserList/User"))
                            {
                                _uasUsers.Add(new User(node as XmlElement));
                            }
                        }
                    }
                }
                // A read-only view over the cached list, not a copy.
                return _uasUsers.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the UAS grants.
        /// </summary>
        public IList<Grant> UasGrants
        {
            get
            {
                if (_uasGrants == null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    // Throws on a non-OK return code before anything is cached.
                    string uasGrantsResponse = GetUASGrantsFromController();
                    _uasGrants = new List<Grant>();
                    if (!string.IsNullOrEmpty(uasGrantsResponse))
                    {
                        xmlDoc.LoadXml(uasGrantsResponse);
                        lock (_uasGrants)
                        {
                            foreach (XmlNode node in xmlDoc.SelectNodes("/UAS_Grants/Grant"))
                            {
                                _uasGrants.Add(new Grant(node as XmlElement));
                            }
                        }
                    }
                }
                return _uasGrants.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the user application grants.
        /// </summary>
        public IList<ApplicationGrant> UserApplicationGrants
        {
            get
            {
                // Both user lists are filled together from a single UserGrants response.
                if (_userApplicationGrants == null)
                {
                    InitUserGrants();
                }
                return _userApplicationGrants.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the user grants.
        /// </summary>
        public IList<Grant> UserGrants
        {
            get
            {
                if (_userGrants == null)
                {
                    InitUserGrants();
                }
                return _userGrants.AsReadOnly();
            }
        }

        /// <summary>
        /// Replaces both user grant lists from one request. On a non-OK return code it throws
        /// before either list is touched.
        /// </summary>
        private void InitUserGrants()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string userGrantsResponse = GetUserGrantsFromController();
            _userGrants = new List<Grant>();
            _userApplicationGrants = new List<ApplicationGrant>();
            if (!string.IsNullOrEmpty(userGrantsResponse))
            {
                xmlDoc.LoadXml(userGrantsResponse);
                lock (_userGrants)
                {
                    foreach (XmlNode node in xmlDoc.SelectNodes("/UserGrants/Grant"))
                    {
                        _userGrants.Add(new Grant(node as XmlElement));
                    }
                }
                lock (_userApplicationGrants)
                {
                    foreach (XmlNode node in xmlDoc.SelectNodes("/UserGrants/ApplicationGrant"))
                    {
                        _userApplicationGrants.Add(new ApplicationGrant(_controller, node as XmlElement));
                    }
                }
            }
        }

        private string GetUASUsersFromController()
        {
            string uasUserResponse = string.Empty;
            try
            {
                RCP.Get(this.Url, "UASUsers", "", out uasUserResponse);
            }
            catch (Exception generalException)
            {
                Log.Exception(generalException);
                throw;
            }
            return uasUserResponse;
        }

        private string GetUASGrantsFromController()
        {
            string uasGrantsResponse = string.Empty;
            uint result = RCP.Get(this.Url, "UASGrants", "", out uasGrantsResponse);
            if (result == NO_ERROR)
            {
                return uasGrantsResponse;
            }
            else
            {
                throw new Exception(string.Format("Get UASGrants FAILED! , result={0}", uasGrantsResponse));
            }
        }

        private string GetUserGrantsFromController()
        {
            string uasGrantsResponse = string.Empty;
            uint result = RCP.Get(this.Url, "UserGrants", "", out uasGrantsResponse);
            if (result == NO_ERROR)
            {
                return uasGrantsResponse;
            }
            else
            {
                throw new Exception(string.Format("Get UserGrants FAILED! , result={0}", uasGrantsResponse));
            }
        }

        /// <summary>
        /// Gets the uas user with the specified name.
        /// </summary>
        /// <param name="name">The name of the user</param>
        /// <returns>The user with the specified name.</returns>
        public User GetUser(string name)
        {
            foreach (User user in UasUsers)
            {
                if (user.Name.Equals(name))
                {
                    return user;
                }
            }
            // Falls back to User.None rather than null when no user has that name; names compare
            // case-sensitively.
            return DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS.User.None;
        }


        /// <summary>
        /// Gets the default user.
        /// </summary>
        /// <returns>The default user.</returns>
        public User GetDefaultUser()
        {
            try
            {
                foreach (User user in UasUsers)
                {
                    if (user.Name.Equals(DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS.User.DefaultUser.Name))
                    {
                        return user;
                    }
                }
                // Unlike GetUser, this returns null when no default user exists.
                return null;
            }
            catch (Exception generalException)
            {
                Log.Exception(generalException);
                throw;
            }
        }

        /// <summary>
        /// Gets the UAS application grants.
        /// </summary>
        public IList<ApplicationGrant> UasApplicationGrants
        {
            get
            {
                if (_uasApplicationGrants == null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    // Fetches UASGrants again rather than sharing the UasGrants response; the same
                    // document yields both lists.
                    string uasGrantsResponse = GetUASGrantsFromController();
                    _uasApplicationGrants = new List<ApplicationGrant>();
                    if (!string.IsNullOrEmpty(uasGrantsResponse))
                    {
                        xmlDoc.LoadXml(uasGrantsResponse);
                        lock (_uasApplicationGrants)
                        {
                            foreach (XmlNode node in xmlDoc.SelectNodes("/UAS_Grants/ApplicationGrant"))
                            {
                                _uasApplicationGrants.Add(new ApplicationGrant(_controller, node as XmlElement));
                            }
                        }
                    }
                }
                return _uasApplicationGrants.AsReadOnly();
            }
        }

        /// <summary>
        /// Checks if the system has a specific grant.
        /// </summary>
        /// <param name="name">The name of the grant.</param>
        /// <returns>Returns true if the grant exists.</returns>
        public virtual bool CheckUASGrant(string name)
        {
            foreach (Grant grant in UasGrants)
            {
                if (grant.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the system has a specific application grant.
        /// </summary>
        /// <param name="key">the key of the application grant.</param>
        /// <returns>Returns true if the application grant exists.</returns>
        public bool CheckUasApplicationGrant(string key)
        {
            foreach (ApplicationGrant grant in UasApplicationGrants)
            {
                if (grant.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks if the current user has a specific grant.
        /// </summary>
        /// <param name="name">The name of the grant.</param>
        /// <returns>Returns true if user has grant.</returns>
        public bool CheckUserGrant(string name)
        {
            foreach (Grant grant in UserGrants)
            {
                if (grant.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the current user has a specific application grant.
        /// </summary>
        /// <param name="key">the key of the application grant.</param>
        /// <returns>Returns true if user has access.</returns>
        public bool CheckUserApplicationGrant(string key)
        {
            // Only the first grant with a matching key counts; if it is not valid, later grants
            // with the same key are not checked.
            foreach (ApplicationGrant grant in UserApplicationGrants)
            {
                if (grant.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return grant.IsValid();
                }
            }
            return false;
        }

        /// <summary>
        /// Logs on to the controller as a RW user.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <param name="pwd">The password.</param>
        /// <returns>If able to log on the CID is upated in the RCP.</returns>
        public uint LogonAsRemote(string name, string pwd)
        {
            return LogonFlexPaintPendant(name, pwd, false);
        }

        /// <summary>
        /// Logs on to the controller as a local user.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <param name="pwd">The password.</param>
        /// <returns>If able to log on the CID is upated in the RCP.</returns>
        internal uint LogonAsLocal(string name, string pwd)
        {
            return LogonFlexPaintPendant(name, pwd, true);
        }

        /// <summary>
        /// Logs on to the controller.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <param name="pwd">The password.</param>
        /// <returns>If able to log on the CID is upated in the RCP.</returns>
        private uint LogonFlexPaintPendant(string name, string pwd, bool local)
        {
            // The location is fixed to FlexPaintPendant; application and alias are empty.
            return Logon(name, pwd, string.Empty, "FlexPaintPendant", string.Empty, local);
        }

        /// <summary>
        /// Logs on to the controller.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <param name="pwd">The password.</param>
        /// <param name="app">The application.</param>
        /// <param name="loc">The location.</param>
        /// <param name="alias">The alias.</param>
        /// <returns>If able to log on the CID is upated in the RCP.</returns>
        private uint Logon(string name, string pwd, string app, string loc, string alias, bool local)
        {
            string result;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            uint rConResult = 0;

            // Builds, for example: -name "op" -pwd "<encoded>" -locale Remote -app "" -loc
            // "FlexPaintPendant" -alias "".
            sb.Append("-name \"");
            sb.Append(name);
            sb.Append("\" -pwd \"");
            sb.Append(EncryptPassword(pwd));
            sb.Append("\" -locale ");
            if (local)
            {
                sb.Append("Local");
            }
            else
            {
                sb.Append("Remote");
            }
            sb.Append(" -app \"");
            sb.Append(app);
            sb.Append("\" -loc \"");
            sb.Append(loc);
            sb.Append("\" -alias \"");
            sb.Append(alias);
            sb.Append("\"");

            rConResult = RCP.Set(Url + "/", "LogonUser", sb.ToString(), out result);
            // The encoded password is masked before the arguments reach the log.
            string logArgs = sb.ToString().Replace("-pwd \"" + EncryptPassword(pwd) + "\"", "-pwd \"***\"");
            if (rConResult == NO_ERROR)
            {
                Log.Msg(Log.Severity.Trace, string.Format("{0} {1} {2} {3}", (Url + "/"), "LogonUser", logArgs, result));
                // A logon takes effect only with the OK code and a -Uid number in the result;
                // without the number nothing changes, yet the OK code is still returned.
                Match m = Regex.Match(result, @"-Uid[ ]+(?<Uid>[\d]+)");
                if (m.Success)
                {
                    try
                    {
                        // Later requests on RCP carry this id; a Uid beyond the uint range throws
                        // OverflowException.
                        RCP.CID = uint.Parse(m.Groups["Uid"].Value);
                    }
                    catch
                    {
                        throw;
                    }
                    // Cleared first, so cached users and grants are fetched again for the new
                    // user, and the new fields are set afterwards.
                    ClearUserInfo();
                    _user = name;
                    _password = pwd;
                    _application = app;
                    _location = loc;
                    _alias = alias;
                    CurrentUser = new User(name, pwd);
                    if (_userChanged != null)
                    {
                        FireUserChanged(CurrentUser);
                    }
                }
            }
            else
            {
                Log.Msg(Log.Severity.Error, string.Format("{0} {1} {2} {3}", (Url + "/"), "LogonUser", logArgs, result));
            }
            return rConResult;
        }

        /// <summary>
        /// Encrypts the pwd so that it can be sent with Logon.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static string EncryptPassword(string text)
        {
            // Shifts the characters by 1, 2, 3 in turn. Example: "abc" becomes "b", "d", "f" and
            // is returned as "03;bdf".
            char[] rand_arr = { (char)1, (char)2, (char)3 };
            // Starts at the full length and drops to the first index whose shifted character falls
            // outside both 32..126 and 160..255.
            int end_char = text.Length;
            string encoded_str = string.Empty;
            int k = 0;
            for (int i = 0; i < text.Length; i++)
            {
                encoded_str = encoded_str + (char)(text[i] + rand_arr[k]);
                k = k + 1;
                if (k >= rand_arr.Length)
                {
                    k = 0;
                }
                if (encoded_str[i] < ' ' || encoded_str[i] > '~')
                {
                    if (encoded_str[i] < 160 || encoded_str[i] > 255)
                    {
                        end_char = i;
                        break;
                    }
                }
            }
            if (end_char < text.Length)
                encoded_str = encoded_str.Remove(end_char, 1).Insert(end_char, text[end_char].ToString());
            // The count gets a leading zero below 10, so it is two digits up to 99: 3 becomes
            // "03;", 12 becomes "12;".
            if (end_char < 10)
            {
                encoded_str = "0" + end_char.ToString() + ";" + encoded_str;
            }
            else
            {
                encoded_str = end_char.ToString() + ";" + encoded_str;
            }
            return encoded_str;
        }

        /// <summary>
        /// Logs off from the system.
        /// </summary>
        /// <returns></returns>
        internal uint LogoffUser()
        {
            try
            {
                string log_off_resp = string.Empty;
                // Cleared before the request, so handlers see User.None and the caches are dropped
                // even when the logoff fails.
                ClearUserInfo();

                // Logs off the id from the last logon; CID itself is left unchanged.
                uint rc = RCP.Set(this.Url, "LogoffUser", "-Uid " + RCP.CID.ToString(), out log_off_resp);
                if (rc == NO_ERROR)
                {
                    if (_userChanged != null)
                    {
                        FireUserChanged(CurrentUser);
                    }
                }
                else
                {
                    Log.Msg(Log.Severity.Error, string.Format("LogoffUser() FAILED! , Uid = {0}, result={1} ", RCP.CID.ToString(), log_off_resp));
                }
                return rc;

            }
            catch (Exception generalException)
            {
                Log.Exception(generalException);
                throw;
            }
        }

        /// <summary>
        /// Resets the identity and drops every cached user and grant list so each is fetched again
        /// on next use. Location becomes empty, not its initial "Local".
        /// </summary>
        private void ClearUserInfo()
        {
            _user = string.Empty;
            _password = string.Empty;
            _application = string.Empty;
            _location = string.Empty;
            _alias = string.Empty;
            _uasApplicationGrants = null;
            _userApplicationGrants = null;
            _userGrants = null;
            _uasGrants = null;
            _uasUsers = null;
            this.CurrentUser = DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS.User.None;
        }

        internal void SetLanguage(Language language)
        {
            // Has no effect until a grant description or help text has created the registry.
            if (_registry != null)
                _registry.SetLanguage(language);
        }

        internal IList<ApplicationGrantConfig> GetApplicationGrantsConfig
        {
            get
            {
                // Read again on every access; nothing is cached.
                List<ApplicationGrantConfig> appGrants = new List<ApplicationGrantConfig>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // get config file for _user
                string applicationGrantsConfig = this.Configuration.ReadUASConfig(RobUASConfigPart.ApplicationGrants);
                // An empty config yields an empty list.
                if (applicationGrantsConfig.Length > 0)
                {
                    xmlDoc.LoadXml(applicationGrantsConfig);
                    XmlNamespaceManager nameSpaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                    // Binds "ns" to the root element's namespace, because an XPath name without a
                    // prefix matches only elements in no namespace.
                    nameSpaceManager.AddNamespace("ns", xmlDoc.DocumentElement.NamespaceURI);
                    foreach (XmlElement node in xmlDoc.SelectNodes("/ns:UAS_ApplicationGrants/ns:ApplicationGrants/ns:ApplicationGrant", nameSpaceManager))
                    {
                        appGrants.Add(new ApplicationGrantConfig(node));
                    }
                }
                return appGrants.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the application grants description return the application key if string is not found in the registry file
        /// </summary>
        /// <param name="applicationGrantKey">the application grant key</param>
        /// <returns></returns>
        public string GetApplicationGrantDescription(string applicationGrantKey)
        {
            // The registry file is read on the first description or help text request.
            if (_registry == null)
            {
                _registry = new Internal.Registry(_controller.FileSystem);
            }
            foreach (ApplicationGrantConfig appGrant in GetApplicationGrantsConfig)
            {
                if (appGrant.key.Equals(applicationGrantKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Gives an empty string when the registry lacks the resource ID; the key
                    // itself is returned only when no config entry matches.
                    return _registry.GetText(appGrant.resourceID);
                }
            }
            return applicationGrantKey;
        }

        /// <summary>
        /// Gets the Application grants HelpText. Return the application key if the string is not found in the registry file
        /// </summary>
        /// <param name="applicationGrantKey">the application grant key</param>
        /// <returns></returns>
        public string GetApplicationGrantHelpText(string applicationGrantKey)
        {
            if (_registry == null)
            {
                _registry = new Internal.Registry(_controller.FileSystem);
            }
            foreach (ApplicationGrantConfig appGrant in GetApplicationGrantsConfig)
            {
                if (appGrant.key.Equals(applicationGrantKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Same rules as for the description, using helpID.
                    return _registry.GetText(appGrant.helpID);
                }
            }
            return applicationGrantKey;
        }

        #endregion

        #region private methods
        /// <summary>
        /// Runs the handlers on the calling thread.
        /// </summary>
        private void FireUserChanged(User user)
        {
            if (_userChanged != null)
            {
                _userChanged(_controller, user);
            }
        }
        #endregion
    }
}
