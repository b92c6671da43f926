using DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal
{
    /// <summary>
    /// Represents a <see cref="Titles"/> class.
    /// </summary>
    internal class Titles
    {
        #region Fields

        /// <summary>
        /// The pre path of the <see cref="Title"/>.
        /// </summary>
        private string _prePath; //null-allowed

        /// <summary>
        /// The post path of the <see cref="Title"/>.
        /// </summary>
        private string _postPath; //null-allowed

        /// <summary>
        /// The file system helper of the robot.
        /// </summary>
        private FileSystemHelper _fileSystemHelper;

        /// <summary>
		/// Generic dictionary containing all Titles.
        /// </summary>
        private Dictionary<int, Dictionary<int, Title>> _titles;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new instance of the Titles class.
        /// </summary>
        /// <param name="fileSystemHelper">The file system helper of the robot</param>
        /// <param name="xmlReader">The XmlReader positioned on the information about the Titles.</param>
        internal Titles(FileSystemHelper fileSystemHelper, XmlReader xmlReader)
        {
            _titles = new Dictionary<int, Dictionary<int, Title>>();

            _fileSystemHelper = fileSystemHelper;
            _prePath = xmlReader.GetAttribute("prepath");
            _postPath = xmlReader.GetAttribute("postpath");

        }

        #endregion
        #region Methods

        /// <summary>
        /// Gets the title of the <see cref="Title"/>.
        /// </summary>
        /// <param name="messageData">The <see cref="MessageData"/> of the usage instance.</param>
        /// <returns>The matching <see cref="Title"/>, or null if none is found.</returns>
        public Title GetTitle(MessageData messageData)
        {
            // The lock on the dictionary serializes the lazy load with concurrent GetTitle and
            // SetLanguage calls.
            lock (_titles)
            {
                // An empty dictionary means not loaded, so a failed or title-less load is retried
                // on every call.
                if (_titles.Count == 0)
                {
                    //Load titles from registry                
                    GetTitles();
                }

                //Get Title            
                Title result = null;
                if (_titles.ContainsKey(messageData.Domain))
                {
                    Dictionary<int, Title> dictionary = _titles[messageData.Domain];
                    if (dictionary.ContainsKey(messageData.Number))
                    {
                        result = dictionary[messageData.Number];
                    }
                }

                return result;
            }
        }

        internal void SetLanguage(Language language)
        {
            lock (_titles)
            {
                // The next GetTitle finds the dictionary empty and reloads it from file.
                _titles.Clear();
            }
        }

        /// <summary>
        /// Loads all titles from the robot. Only used internally.
        /// </summary>
        private void GetTitles()
        {
            try
            {
                Dictionary<int, Title> titles;
                Dictionary<int, Dictionary<int, Title>> tmpTitles = new Dictionary<int, Dictionary<int, Title>>();
                // A null prepath or postpath concatenates as an empty string.
                Stream stream = _fileSystemHelper.FileServices.Get(_fileSystemHelper.TranslatePath(_prePath + "%LANGUAGE%" + _postPath));

                //open stream and find the xml nodes.                
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.IgnoreComments = true;
                xmlReaderSettings.IgnoreProcessingInstructions = true;
                xmlReaderSettings.IgnoreWhitespace = true;

                using (Stream stream2 = stream)
                {
                    XmlReader xmlReader = XmlReader.Create(stream2, xmlReaderSettings);

                    //read each node
                    bool nodeAlreadyRead = false;
                    // After a Title was built from the reader, the current node is examined
                    // without another Read, so a Title element that directly follows is not
                    // skipped.
                    while (nodeAlreadyRead || (xmlReader.Read()))
                    {
                        nodeAlreadyRead = false;
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals("Title"))
                        {
                            nodeAlreadyRead = true;
                            //Create new title
                            Title title = new Title(xmlReader);

                            //Only ADD new dictionary once PER Domain
                            if (!tmpTitles.ContainsKey(title.Domain))
                            {
                                titles = new Dictionary<int, Title>();
                                tmpTitles.Add(title.Domain, titles);
                            }
                            else
                            {
                                titles = tmpTitles[title.Domain];
                            }
                            //Only ADD Title PER domain and number
                            if (!titles.ContainsKey(title.Number))
                            {
                                titles.Add(title.Number, title);
                            }
                        }
                    }
                    // The cache is filled only after the whole file parsed, so a failure leaves it
                    // empty and the load is retried later.
                    foreach (KeyValuePair<int, Dictionary<int, Title>> pair in tmpTitles)
                    {
                        this._titles.Add(pair.Key, pair.Value);
                    }
                }
            }

            catch (Exception e)
            {
                Log.Msg(Log.Severity.Error, this.GetType().ToString() + " GetTitles() failed!");
                Log.Exception(e);
            }
        }

        #endregion
    }
}
