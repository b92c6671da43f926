using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS.Internal
{
    /// <summary>
    /// Holds the Texts described by the controller's UAS text registry file, which is read at
    /// construction.
    /// </summary>
    internal class Registry
    {
        Texts _texts;
        FileSystemHelper _fileSystemHelper;

        internal Registry(FileSystemHelper fileSystemHelper)
        {
            _fileSystemHelper = fileSystemHelper;
            XmlReader reader;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;
            using (Stream stream = _fileSystemHelper.FileServices.Get(_fileSystemHelper.TranslatePath(
                "%SYSTEM%/INTERNAL/uastext_registry.xml")))
            {
                reader = XmlReader.Create(stream, settings);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("entry"))
                    {
                        // Each entry element replaces the previous one, so the last entry in the
                        // file is the one used.
                        _texts = new Texts(_fileSystemHelper, reader);
                    }
                }
                stream.Flush();
                stream.Close();
            }
        }

        public string GetText(string resourceID)
        {
            return _texts.GetText(resourceID);
        }

        public void SetLanguage(Language language)
        {
            _texts.SetLanguage(language);
        }
    }

    /// <summary>
    /// Summary description for Text.
    /// </summary>
    internal class Texts
    {
        String _prePath = null;
        string _postPath = null;
        FileSystemHelper _fileSystemHelper;
        Dictionary<string, string> _dicTexts;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileSystemHelper">The helper used to read the text file from the controller.</param>
        /// <param name="xmlReader">The reader positioned on the registry entry holding the path from where
        /// the text file is served and the file name.</param>
        internal Texts(FileSystemHelper fileSystemHelper, System.Xml.XmlReader xmlReader)
        {
            _dicTexts = new Dictionary<string, string>();
            _fileSystemHelper = fileSystemHelper;
            _prePath = xmlReader.GetAttribute("prepath");
            _postPath = xmlReader.GetAttribute("postpath");
        }

        /// <summary>
        /// Loads the resource file if it has not been done already.
        /// </summary>
        private void LoadContent()
        {
            // Monitor locks are reentrant, so GetText can call this while it already holds the
            // same lock.
            lock (_dicTexts)
            {
                // An empty file leaves the table empty, so it is read again on every lookup.
                if (_dicTexts.Count > 0)
                {
                    // the texts have already been loaded, return
                    return;
                }

                XmlReader reader;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;
                // The path is rebuilt on each load, so after SetLanguage the next lookup reads the
                // file for whatever %LANGUAGE% then translates to.
                using (Stream stream = _fileSystemHelper.FileServices.Get(_fileSystemHelper.TranslatePath(
                    _prePath + "%LANGUAGE%" + _postPath)))
                {
                    try
                    {
                        reader = XmlReader.Create(stream, settings);
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.Name.Equals("Text"))
                                {
                                    // A duplicate or missing resourceID throws here; texts read
                                    // before it are kept and the rest are not loaded.
                                    _dicTexts.Add(reader.GetAttribute("resourceID"), reader.ReadString());
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Exception(e);
                    }
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Gets the text corresponding to a resource ID.
        /// </summary>
        /// <param name="resourceID">The resource ID identifying a text.</param>
        /// <returns>The text corresponding to the resource ID.</returns>
        public string GetText(string resourceID)
        {
            lock (_dicTexts)
            {
                if (_dicTexts.Count == 0)
                    LoadContent();
                string str;
                // An unknown resource ID yields an empty string, not null.
                if (!_dicTexts.TryGetValue(resourceID, out str))
                    str = string.Empty;
                return str;
            }
        }

        /// <summary>
        /// Sets the language to the one given.
        /// </summary>
        /// <param name="language"></param>
        internal void SetLanguage(Language language)
        {
            lock (_dicTexts)
            {
                // The language argument is not used; clearing makes the next GetText reload the
                // file.
                _dicTexts.Clear();
            }
        }

    }
}
