/*
 * Wraps a RobotCommunicationProtocol connection so controller file paths can be resolved and its
 * file services reached. TranslatePath substitutes the language name, turns a leading HOME: into
 * %HOME%, collapses ".." segments, then replaces each %NAME% token through GetEnvironmentVariable,
 * which asks the controller and caches successful answers. Without a prior SetLanguage call,
 * %LANGUAGE% is left for that lookup step.
 */
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    /// <summary>
    /// Represents a class used to help work with Filesystems on robots that sports <see cref="RobotCommunicationProtocol"/>.
    /// </summary>
    internal class FileSystemHelper
    {
        #region Fields
        /// <summary>
        /// Filled only by successful lookups in GetEnvironmentVariable.
        /// </summary>
        private Dictionary<string, string> lstEnvironmentVariables;

        private RobotCommunicationProtocol _rcp;

		/// <summary>
		/// Null until SetLanguage is called.
		/// </summary>
		private Language _language;
        #endregion

        #region Constructors
        public FileSystemHelper(RobotCommunicationProtocol rcp)
        {
            this.lstEnvironmentVariables = new Dictionary<string, string>();
            this._rcp = rcp;
            _rcp.AddRef();
        }
        #endregion

        internal void SetLanguage(Language language)
        {
            _language = language;
        }

		internal Language GetLanguage()
		{
			return _language;
		}
        #region Properties
        public RobotCommunicationProtocol RCP { get { return _rcp; } }

        public IO.FileServices.FileServices FileServices { get { return _rcp.Transport.FileServices; } }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the system variable
        /// </summary>
        public string GetEnvironmentVariable(string variable)
        {
            if (this.lstEnvironmentVariables.ContainsKey(variable))
            {
                return this.lstEnvironmentVariables[variable];
            }
            string value = null;
            // On a non-OK code nothing is cached, so the next call asks the controller again, and
            // whatever Get wrote to value is still returned.
            if (this._rcp.Get("/" + RCP.Host + "/DHROOT", "EnvironmentVar", variable, out value) == RobReturnCodes.SYS_CTRL_S_OK)
            {
                this.lstEnvironmentVariables.Add(variable, value);
            }
            return value;
        }

        public string TranslatePath(string path)
        {
            //Translations zu Language
            if (_language != null)
            {
                path = path.Replace("%LANGUAGE%", _language.Name);
            }
            // if path starts with HOME:, replace it by %HOME%.
            if (path.StartsWith("HOME:", StringComparison.OrdinalIgnoreCase))
                path = path.Replace("HOME:", "%HOME%", StringComparison.OrdinalIgnoreCase);

            int tmpPost;

            // Collapses "dir/.." pairs: for "/a/b/../c" tmpPost is 5, the last '/' at or before
            // index 3 is 2, and removing 5 characters gives "/a/c". A ".." with no earlier slash
            // ends the loop.
            while ((tmpPost = path.IndexOf(".."))!= -1)
            {
                int tmpPre = tmpPost < 2 ? -1 : path.LastIndexOf("/", tmpPost - 2);

                if (tmpPre != -1)
                {
                    path = path.Remove(tmpPre, tmpPost - tmpPre + 2);
                }
                else
                {
                    break;
                }
            }

            int tmpPre1;
            while ((tmpPre1 = path.IndexOf('%')) != -1)
            {
                tmpPost = path.IndexOf('%', tmpPre1 + 1);
                if (tmpPost == -1)
                    break;
                string variable = path.Substring(tmpPre1 + 1, tmpPost - tmpPre1 - 1);
                // Replaces every occurrence of the token, and a null lookup removes it. A '%' with
                // no closing partner ends the loop.
                path = path.Replace("%" + variable + "%", GetEnvironmentVariable(variable));
            } // end while
            return path;
        }

        internal IO.FileServices.File CreateTempFile()
        {
            string tempPath;
            // Tenths of a second since midnight: 12:00:00.000 gives 432000, so the file is
            // F432000.tmp in the TEMP folder.
            int s = (int)(DateTime.Now.TimeOfDay.TotalMilliseconds / 100);
            string environmentPath = this.GetEnvironmentVariable("TEMP");
            tempPath = Path.Combine(environmentPath, "F" + s.ToString() + ".tmp");
            return FileServices.CreateFile(tempPath);
        }

        private void SetHomeFolder()
        {
            string homeFolder = this.GetEnvironmentVariable("HOME");

            Log.Msg(Log.Severity.Information, this._rcp.Host, "Setting FileService root - HOME = {0}", homeFolder);
            this.FileServices.SetRoot(homeFolder);
        }

        internal void SetFtpCredentials(string user, string pass)
        {
            FileServices.SetCredentials(user, pass);
        }
        #endregion

    }
}
