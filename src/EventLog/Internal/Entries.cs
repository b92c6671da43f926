using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal
{
    /// <summary>
    /// Represents an <see cref="Entries"/> class.
    /// </summary>
    internal class Entries
    {
        #region Fields
        /// <summary>
        /// The domain of the <see cref="Entries"/>.
        /// </summary>
        private int m_Domain;

        /// <summary>
        /// The min value of the numeric sequence of the <see cref="Entries"/>.
        /// </summary>
        private int m_Min;

        /// <summary>
        /// The max value of the numeric sequence of the <see cref="Entries"/>.
        /// </summary>
        private int m_Max;

        /// <summary>
        /// The pre path to the <see cref="Entries"/>.
        /// </summary>
        private string m_PrePath; //null-allowed

        /// <summary>
        /// The post path to the <see cref="Entries"/>.
        /// </summary>
        private string m_PostPath; //null-allowed

        /// <summary>
        /// A generic dictionary with Message.
        /// </summary>
        private Dictionary<int, Message> m_dicMessages;

        /// <summary>
        /// The <see cref="FileSystemHelper"/> of the RCP using the Entries.
        /// </summary>
        private FileSystemHelper FileSystemHelper;
        #endregion
        #region Constructors
        /// <summary>
        /// Creates a new instance of the Entries class.
        /// </summary>
        /// <param name="fileSystemHelper">Helper for finding paths on the robot.</param>
        /// <param name="xmlReader">XmlReader for populating the entries.</param>
        internal Entries(FileSystemHelper fileSystemHelper, XmlReader xmlReader)
        {
            try
            {
                //initialize
                m_PrePath = xmlReader.GetAttribute("prepath");
                // domain_no, min and max must be present and numeric or construction throws;
                // prepath and postpath may be missing.
                m_PostPath = xmlReader.GetAttribute("postpath");
                m_Domain = int.Parse(xmlReader.GetAttribute("domain_no"));
                m_Min = int.Parse(xmlReader.GetAttribute("min"));
                m_Max = int.Parse(xmlReader.GetAttribute("max"));
                m_dicMessages = new Dictionary<int, Message>();

                FileSystemHelper = fileSystemHelper;
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the domain of the <see cref="Entries"/>.
        /// </summary>
        public int Domain
        {
            get { return m_Domain; }
        }

        /// <summary>
        /// Gets the min value of the numeric sequence of the <see cref="Entries"/>.
        /// </summary>
        public int Min
        {
            get { return m_Min; }
        }

        /// <summary>
        /// Gets the max value of the numeric sequence of the <see cref="Entries"/>.
        /// </summary>
        public int Max
        {
            get { return m_Max; }
        }
        #endregion
        #region Message methods
        /// <summary>
        /// Loads the content of the Message.
        /// </summary>
        private void LoadContent()
        {
            // The file is loaded only once, and a non-empty dictionary means it is loaded. A file
            // that yields no messages is fetched again on every call.
            lock (m_dicMessages)
            {
                //test for an already loaded dictionary
                if (m_dicMessages.Count > 0)
                {
                    return;
                }

                // Messages are collected here and copied only after the whole file is read. A
                // parse error, such as a duplicate message number, leaves the cache empty so the
                // next call retries.
                Dictionary<int, Message> dictMessages = new Dictionary<int, Message>();
                // Message elements that appear before any Domain element are skipped.
                int domain = -1;

                Stream stream = null; //null-allowd
                string filepath = string.Empty;
                try
                {
                    try
                    {
                        //find sone with this domain
                        filepath = FileSystemHelper.TranslatePath(m_PrePath + "%LANGUAGE%" + m_PostPath);
                        stream = FileSystemHelper.FileServices.Get(filepath);
                    }

                    catch (Exception e)
                    {
                        Log.Exception(e);
                        Log.Msg(Log.Severity.Error, string.Format("Getting files from {0} failed.", filepath));
                        // A failed fetch leaves the cache empty, so lookups log a warning and
                        // return an empty string.
                        return;
                    }


                    XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                    xmlReaderSettings.IgnoreComments = true;
                    xmlReaderSettings.IgnoreProcessingInstructions = true;
                    xmlReaderSettings.IgnoreWhitespace = true;

                    using (Stream stream2 = stream)
                    {
                        try
                        {
                            XmlReader xmlReader = XmlReader.Create(stream2, xmlReaderSettings);

                            //read each node
                            bool nodeAlreadyRead = false;
                            // When set, the loop handles the node the reader is already on instead
                            // of advancing past it.
                            while (nodeAlreadyRead || (xmlReader.Read()))
                            {
                                nodeAlreadyRead = false;
                                if (xmlReader.NodeType == XmlNodeType.Element)
                                {
                                    switch (xmlReader.Name)
                                    {
                                        case "Message":
                                            if (domain == -1)
                                            {
                                                break;
                                            }
                                            nodeAlreadyRead = true;

                                            //create new Message
                                            Message message = new Message(domain, xmlReader);

                                            //add message to tmp dictionary
                                            dictMessages.Add(message.Number, message);
                                            break;
                                        case "Domain":
                                            // This element uses "domainNo", not "domain_no". A
                                            // missing or non-numeric value throws and is caught
                                            // below, so nothing is loaded.
                                            domain = int.Parse(xmlReader.GetAttribute("domainNo"));
                                            break;
                                    }
                                }
                            }
                            //add tmp dictionary to result dictionary
                            foreach (KeyValuePair<int, Message> keyValuePair in dictMessages)
                            {
                                m_dicMessages.Add(keyValuePair.Key, keyValuePair.Value);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e);
                        }

                        // Close the stream.                        
                        stream2.Close();
                    }
                }
                catch (Exception e)
                {
                    Log.Msg(Log.Severity.Error, this.GetType().ToString() + " LoadContent() failed!");
                    Log.Exception(e);
                }
            }
        }

        /// <summary>
        /// Gets the description of the <see cref="Message"/> with <see cref="MessageData"/>.
        /// </summary>
        /// <param name="messageData">The events MessageData.</param>
        /// <returns>The description of the Message as a string.</returns>
        public string GetDescription(MessageData messageData)
        {
            try
            {
                LoadContent();

                // An unknown message number logs a warning and gives an empty description rather
                // than an exception.
                lock (m_dicMessages)
                {
                    //Test if number successfully matches number on the robot.
                    if (m_dicMessages == null || !m_dicMessages.ContainsKey(messageData.Number))
                    {
                        Log.Msg(Log.Severity.Warning, this.GetType().ToString() + "::GetDescription(messageData='Domain=" + messageData.Domain + ", Number=" + messageData.Number + "')");
                        return string.Empty;
                    }

                    Message message = null;

                    try
                    {
                        // Any failure here or while formatting is logged and then propagated to
                        // the caller.
                        message = m_dicMessages[messageData.Number];
                    }

                    catch (Exception e)
                    {
                        Log.Msg(Log.Severity.Error, "Failed to get message from dictionary");
                        throw e;
                    }
                    string messageDescription = string.Empty;
                    try
                    {
                        messageDescription = message.GetDescription(messageData);
                    }

                    catch (Exception e)
                    {
                        Log.Msg(Log.Severity.Error, string.Format("seq:{0}, domain:{1}, number:{2}, target: '{3}' . ", messageData.SequenceNumber, messageData.Domain, messageData.Number, messageData.Target));
                        throw e;
                    }
                    return messageDescription;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Gets the action of the <see cref="Message"/> with <see cref="MessageData"/>.
        /// </summary>
        /// <param name="messageData">The events MessageData.</param>
        /// <returns>The action of the Message as a string.</returns>
        public string GetAction(MessageData messageData)
        {
            LoadContent();

            lock (m_dicMessages)
            {
                //Test if number successfully matches number on the robot.
                if (!m_dicMessages.ContainsKey(messageData.Number))
                {
                    Log.Msg(Log.Severity.Warning, this.GetType().ToString() + "::GetAction(messageData='Domain=" + messageData.Domain + ", Number=" + messageData.Number + "')");
                    return string.Empty;
                }

                // An unknown number gives an empty string, and a known one is formatted by its
                // Message.
                return m_dicMessages[messageData.Number].GetAction(messageData);
            }
        }
        #endregion
        internal void SetLanguage(Language language)
        {
            lock (m_dicMessages)
            {
                // Clearing makes the next lookup reload the file for the new language.
                this.m_dicMessages.Clear();
            }
        }
    }

    /// <summary>
    /// Represents an <see cref="Message"/> class.
    /// </summary>
    internal class Message
    {
        #region Fields
        /// <summary>
        /// The number of the <see cref="Message"/>.
        /// </summary>
        private int m_Number;

        /// <summary>
        /// The domain of the <see cref="Message"/>.
        /// </summary>
        private int m_Domain;

        /// <summary>
        /// The title of the <see cref="Message"/>.
        /// </summary>
        private string m_Title; //null-allowed

        /// <summary>
        /// The description of the <see cref="Message"/>.
        /// </summary>
        private string m_Description; //null-allowed

        /// <summary>
        /// The actions of the <see cref="Message"/>.
        /// </summary>
        private string m_Actions; //null-allowed
        #endregion
        #region Constructors
        /// <summary>
        /// Creates a new instance of the <see cref="Message"/> class.
        /// </summary>
        /// <param name="domain">The domain of the <see cref="Message"/>.</param>
        /// <param name="xmlReader">The xml reader positioned on the <see cref="Message"/>.</param>
        internal Message(int domain, XmlReader xmlReader)
        {
            m_Domain = domain;
            // The number attribute must be present and numeric or the constructor throws.
            m_Number = int.Parse(xmlReader.GetAttribute("number"));

            //read each node
            bool nodeAlreadyRead = false;
            // ReadInnerXml already leaves the reader on the node after the element, so Read must
            // not be called again or a sibling would be skipped.
            while (nodeAlreadyRead || (xmlReader.Read()))
            {
                nodeAlreadyRead = false;
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (xmlReader.Name)
                        {
                            case "Title":
                                nodeAlreadyRead = true;
                                // The inner XML is wrapped back in its own tag, and this markup
                                // string is what Registry.FormatMessage receives.
                                m_Title = "<Title>" + xmlReader.ReadInnerXml() + "</Title>";
                                continue;
                            case "Description":
                                nodeAlreadyRead = true;
                                m_Description = "<Description>" + xmlReader.ReadInnerXml() + "</Description>";
                                continue;
                            case "Actions":
                                nodeAlreadyRead = true;
                                m_Actions = "<Actions>" + xmlReader.ReadInnerXml() + "</Actions>";
                                continue;
                            default:
                                continue;
                        }
                    case XmlNodeType.EndElement:
                        // Returns with the reader on </Message>. Other end elements are passed
                        // over.
                        if (xmlReader.Name.Equals("Message"))
                            return;
                        else
                            break;
                }
            }
            // Reached only if the document ends before </Message>; fields already read are kept.
            Log.Msg(Log.Severity.Error, this.GetType().ToString() + "::Message(...): Error in content");

        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of the <see cref="Message"/>.
        /// </summary>
        public int Number
        {
            get { return m_Number; }
        }


        #endregion
        #region Methods

        public string GetDescription(MessageData data)
        {
            // A message without a Description element gives an empty string.
            if (m_Description == null)
            {
                return string.Empty;
            }

            return Registry.FormatMessage(data, m_Description);
        }

        public string GetAction(MessageData data)
        {
            if (m_Actions == null)
            {
                return string.Empty;
            }

            return Registry.FormatMessage(data, m_Actions);
        }

        #endregion
    }
}
