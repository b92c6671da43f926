using DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal
{
    /// <summary>
    /// Represents an description registry that enables fetching the titles and descriptions of eventlog messages.
    /// </summary>
    internal class Registry
    {
        #region Fields

        /// <summary>
        /// The list of <see cref="Titles"/> in the <see cref="Registry"/>.
        /// </summary>
        private List<Titles> m_lstTitles;

        /// <summary>
        /// The list of <see cref="Entries"/> in the <see cref="Registry"/>.
        /// </summary>
        private List<Entries> m_lstEntries;

        /// <summary>
        /// The list of <see cref="Domains"/> in the <see cref="Registry"/>.
        /// </summary>
        private List<Domains> m_lstDomains;

        /// <summary>
        /// The file system helper of the <see cref="Registry"/>.
        /// </summary>
        private FileSystemHelper m_FileSystemHelper;
        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="Registry"/> class.
        /// </summary>
        /// <param name="fileSystemHelper">The file system helper of the <see cref="Registry"/>.</param>
        internal Registry(FileSystemHelper fileSystemHelper)
        {
            // Any failure while loading is logged and swallowed, so the registry can end up empty.
            // Lookups then fall back: GetTitle returns "EVENT n FROM DOMAIN d", and GetDescription
            // and GetActions return an empty string.
            try
            {
                this.m_FileSystemHelper = fileSystemHelper;
                this.m_lstTitles = new List<Titles>();
                this.m_lstEntries = new List<Entries>();
                this.m_lstDomains = new List<Domains>();

                //create xml file from system
                Stream stream = m_FileSystemHelper.FileServices.Get(m_FileSystemHelper.TranslatePath("%SYSTEM%/INTERNAL/elogtext_registry.xml"));

                // Without a registry file the three lists stay empty and the constructor does not
                // fail.
                if (stream == null)
                {
                    return;
                }

                //open xmlreader
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.IgnoreComments = true;
                xmlReaderSettings.IgnoreProcessingInstructions = true;
                xmlReaderSettings.IgnoreWhitespace = true;

                // Parsing goes into temporary lists that are added to the fields only after the
                // whole file was read, so an exception mid-file leaves the fields empty rather
                // than half filled.
                List<Entries> lstEntries2 = new List<Entries>();
                List<Titles> lstTitles2 = new List<Titles>();
                List<Domains> lstDomains2 = new List<Domains>();

                using (Stream stream2 = stream)
                {
                    XmlReader xmlReader = XmlReader.Create(stream2, xmlReaderSettings);

                    //read each node
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Each constructor gets the reader positioned on its element. List
                            // order follows document order, which decides which set wins when
                            // several match.
                            if (xmlReader.Name.Equals("entry"))
                            {
                                lstEntries2.Add(new Entries(m_FileSystemHelper, xmlReader));
                            }
                            else if (xmlReader.Name.Equals("titles"))
                            {
                                lstTitles2.Add(new Titles(m_FileSystemHelper, xmlReader));
                            }
                            else if (xmlReader.Name.Equals("domains"))
                            {
                                lstDomains2.Add(new Domains(fileSystemHelper, xmlReader));
                            }
                        }
                    }
                    stream2.Flush();
                    // Close the stream.                        
                    stream2.Close();
                }
                this.m_lstEntries.AddRange(lstEntries2);
                this.m_lstTitles.AddRange(lstTitles2);
                this.m_lstDomains.AddRange(lstDomains2);
            }

            catch (Exception e)
            {
                Log.Msg(Log.Severity.Error, this.GetType().ToString() + " Registry(...) failed!");
                Log.Exception(e);
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Gets the title as a string of a <see cref="Message"/>.
        /// </summary>
        /// <param name="messageData">The <see cref="MessageData"/> of the <see cref="Message"/>.</param>
        /// <returns>The title of the <see cref="Message"/> as a string.</returns>
        public string GetTitle(MessageData messageData)
        {

            //Find Entyr of messageData in (m_lstTitles)        
            foreach (Titles titles in this.m_lstTitles)
            {
                // The first Titles set that knows this domain and number wins.
                var title = titles.GetTitle(messageData);
                if (title != null)
                {
                    return title.FormatMessage(messageData);
                }
            }

            Log.Msg(Log.Severity.Warning, this.GetType().ToString() + "::GetTitle(...): Message for event " + messageData.Number + " in domain " + messageData.Domain + " not found");

            // For example, Number 3424 in Domain 8 gives "EVENT 3424 FROM DOMAIN 8".
            return string.Format("EVENT {0} FROM DOMAIN {1}", messageData.Number, messageData.Domain);
        }

        /// <summary>
        /// Gets the entry that contains the message.
        /// </summary>
        /// <param name="messageData">The <see cref="MessageData"/> of the message.</param>
        /// <returns>The matching <see cref="Entries"/>, or null if none matches.</returns>
        private Entries GetEntries(MessageData messageData)
        {
            foreach (Entries entries in m_lstEntries)
            {
                // Min and Max are both inclusive, and the first matching range in document order
                // is returned.
                if (entries.Domain == messageData.Domain && entries.Min <= messageData.Number && entries.Max >= messageData.Number)
                {
                    //we found it, get content.
                    return entries;
                }
            }


            return null;
        }

        /// <summary>
        /// Gets the description as a string of the <see cref="Message"/>.
        /// </summary>
        /// <param name="messageData">The <see cref="MessageData"/> of the <see cref="Message"/>.</param>
        /// <returns>The description of the <see cref="Message"/> as a string.</returns>
        public string GetDescription(MessageData messageData)
        {
            // An unknown message yields an empty string, while any exception is logged and
            // rethrown to the caller.
            try
            {
                //Find Entyr of messageData in entryList (Domain, Min, Max)
                Entries entries = GetEntries(messageData);
                if (entries == null)
                {
                    Log.Msg(Log.Severity.Warning, this.GetType().ToString() + "::GetDescription(...): Message for event " + messageData.Number + " in domain " + messageData.Domain + " not found");
                    return string.Empty;
                }
                return entries.GetDescription(messageData);
            }
            catch (Exception e)
            {
                Log.Exception(e);
                throw;
            }
        }



        /// <summary>
        /// Gets the action of the <see cref="Message"/> as a string.
        /// </summary>
        /// <param name="messageData">The <see cref="MessageData"/> of the <see cref="Message"/>.</param>
        /// <returns>The action of the <see cref="Message"/> as a string. Returns an empty string if the message is not found.</returns>
        public string GetActions(MessageData messageData)
        {
            Entries entries = GetEntries(messageData);
            if (entries == null)
            {
                Log.Msg(Log.Severity.Warning, this.GetType().ToString() + "::GetActions(...): Message for event " + messageData.Number + " in domain " + messageData.Domain + " not found");
                return string.Empty;
            }
            return entries.GetAction(messageData);
        }

        /// <summary>
        /// Formats the element of the description to be beautiful.
        /// </summary>
        /// <param name="messageData">The MessageData of the Message.</param>
        /// <param name="content">The xml content of the Message.</param>
        /// <returns>The description of the Message as a string.</returns>
        internal static string FormatMessage(MessageData messageData, string content)
        {
            try
            {
                // Copies text between tags and drops the tags themselves, except that "arg" is
                // replaced by a parameter and "p" by "<br/>". For example, `Unit <arg format="%s"
                // ordinal="1" /> failed` with Params ["Guard lo0"] gives "Unit Guard lo0 failed".
                var formattedContent = new StringBuilder();

                int a = 0;
                int b = 0;

                // a is the index of the next '<' and b the index just past the previous tag; the
                // loop stops when no '<' is left or b became -1.
                while (b != -1 && (a = content.IndexOf("<", b)) != -1)
                {

                    formattedContent.Append(content.Substring(b, a - b));


                    b = content.IndexOfAny(new char[] { ' ', '>', '/' }, a);


                    // A name of at least one character is required; a closing tag such as "</p>"
                    // has '/' right after '<' and is skipped by the else branch, so only the
                    // opening "<p>" produces "<br/>".
                    if (b != -1 && b - a > 1)
                    {
                        a++;

                        string tag = content.Substring(a, b - a);

                        switch (tag)
                        {
                            case "arg":
                                {
                                    a = b + 1;
                                    b = content.IndexOf('/', a);

                                    // Attributes are read up to the next '/', which is expected to
                                    // be the one in "/>".
                                    var split = content.Substring(a, b - a).Split(' ');

                                    int ordinal = 0;

                                    foreach (var entry in split)
                                    {
                                        if (entry.StartsWith("ordinal=\""))
                                        {
                                            // Takes the text between ordinal=" and the next quote;
                                            // a non-numeric value throws FormatException.
                                            ordinal = int.Parse(entry.Substring("ordinal=\"".Length, entry.IndexOf('"', "ordinal=\"".Length) - "ordinal=\"".Length));
                                            break;
                                        }
                                    }

                                    // Ordinals are 1-based, and 0 means the attribute was absent.
                                    // A missing or out-of-range ordinal inserts nothing.
                                    if (ordinal != 0 && messageData.Params != null && ordinal - 1 < messageData.Params.Length)
                                    {
                                        formattedContent.Append(messageData.Params[ordinal - 1]);
                                    }

                                    b++;
                                }
                                break;
                            case "p":
                                formattedContent.Append("<br/>");
                                break;
                        }

                        // Skips any remaining attributes or a trailing slash up to the closing
                        // '>'.
                        if (b != -1 && content[b] != '>')
                        {
                            a = b + 1;
                            b = content.IndexOf('>', a);
                        }

                        b++;
                    }
                    else
                    {
                        b = content.IndexOfAny(new[] { ' ', '>', '/' }, b + 1);

                        if (b != -1)
                        {
                            b++;
                        }
                    }
                }



                // Appends the text after the last tag, unless a tag was left unterminated.
                if (b != -1)
                {
                    formattedContent.Append(content.Substring(b));
                }

                // unescape 
                return UnescapeXml(formattedContent.ToString());
            }

            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Gets all <see cref="Domain"/>s of the <see cref="Registry"/>.
        /// </summary>
        /// <returns>The list of <see cref="Domain"/> of the <see cref="Registry"/>.</returns>
        public List<Domain> GetDomains()
        {
            List<Domain> result = new List<Domain>();

            // Flattens all sets in list order, and duplicates across sets are kept.
            foreach (Domains domains in m_lstDomains)
            {
                foreach (Domain domain in domains.GetDomains())
                {
                    result.Add(domain);
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Each Titles set clears its cache here, so its next lookup reloads from file.
        /// </summary>
        public void SetLanguage(Language language)
        {
            foreach (Titles title in m_lstTitles)
            {
                title.SetLanguage(language);

            }
            foreach (Entries entry in m_lstEntries)
            {
                entry.SetLanguage(language);
            }
            foreach (Domains domain in m_lstDomains)
            {
                domain.SetLanguage(language);

            }
        }

        public static string EscapeXml(string s)
        {
            string xml = s;
            // '&' is replaced first so that the entities added afterwards are not escaped a second
            // time.
            if (!string.IsNullOrEmpty(xml))
            {
                // replace literal values with entities
                xml = xml.Replace("&", "&amp;");
                xml = xml.Replace("<", "&lt;");
                xml = xml.Replace(">", "&gt;");
                xml = xml.Replace("\"", "&quot;");
                xml = xml.Replace("'", "&apos;");
            }
            return xml;
        }

        public static string UnescapeXml(string s)
        {
            string xml = s;
            if (!string.IsNullOrEmpty(xml))
            {
                // replace entities with literal values
                xml = xml.Replace("&apos;", "'");
                xml = xml.Replace("&quot;", "\"");
                xml = xml.Replace("&gt;", ">");
                xml = xml.Replace("&lt;", "<");
                // "&amp;" is decoded last, so "&amp;lt;" yields the text "&lt;" rather than "<".
                xml = xml.Replace("&amp;", "&");
            }
            return xml;
        }
    }
}
