/*
 * Wraps one ITransport and forwards Get, Set, QSend, Subscribe and Unsubscribe to it. Non-success
 * return codes are looked up in an XML table of descriptions and logged as warnings. A
 * CommunicationTimedOutException from the transport raises the CommunicationTimedOut event before
 * it propagates, except in Unsubscribe, where it is logged and swallowed. GetArray builds on Get
 * and repeats requests until the reply's header says the whole array has been sent. AddRef and
 * Release keep a reference count and drop the transport when the count reaches zero.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Diagnostics;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport;
using System.Dynamic;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices.ComTypes;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    /// <summary>
    /// Implements the RCP and all TCPMessages exchanged with the RoboSystem.
    /// </summary>
    sealed class RobotCommunicationProtocol
    {
        #region private members

        /// <summary>Unique client ID.</summary>
        private uint _CID;
        /// <summary>Return codes description.</summary>
        private XmlDocument _xmlErrorCodes;
        /// <summary>Transport for RCP messages</summary>
        private ITransport _transport;
        /// <summary>
        /// Counts AddRef calls. Release decrements it and clears _transport once it reaches zero.
        /// </summary>
        uint m_RefCount;

        /// <summary>
        /// Raised by the forwarding methods with the timeout exception, just before that exception
        /// is rethrown (or, in Unsubscribe, logged).
        /// </summary>
        internal event Handler<CommunicationTimedOutException> CommunicationTimedOut;

        #endregion

        #region public properties

        /// <summary>
        /// The setter copies the value into the transport whenever one is present, so the
        /// transport's CID follows this one. With no transport, only the local field changes.
        /// </summary>
        internal uint CID
        {
            get
            {
                return _CID;
            }
            set
            {
                _CID = value;
                if (_transport != null)
                {
                    _transport.CID = _CID;
                }
            }
        }

        /// <summary>Gets whether this connection is connected, i.e. the transportlayer is connected to the ROBOT.</summary>
        public bool Connected
        {
            // Reads the transport directly with no null check, so it throws a
            // NullReferenceException once Release has cleared _transport.
            get
            {
                return _transport.Connected;
            }
        }

        public string GUID
        {
            get
            {
                return _transport.GUID;
            }
        }

        public string Host
        {
            get
            {
                // Strips leading and trailing '/' and '\' characters from the transport URL, for
                // example "//host/" becomes "host".
                return _transport.Url.Trim('/', '\\');
            }
        }
        public string Url
        {
            get
            {
                return _transport.Url;
            }
        }

        internal ITransport Transport
        {
            get
            {
                return _transport;
            }
        }

        #endregion

        #region public methods

        #region Constructors and Destructors
        /// <summary>
        /// Creates a TransportLayer object that implements the RAP protocol
        /// </summary>
        internal RobotCommunicationProtocol(ITransport transport)
        {
            Log.Msg(Log.Severity.Debug, GetType().ToString() + "::RobotCommunicationProtocol(...)");
            _transport = transport;

            m_RefCount = 0;
            // Assigning through the property rather than the field also pushes CID 0 into the
            // transport.
            CID = 0;

            _xmlErrorCodes = new XmlDocument();
            // With a null resolver, Load does not fetch external resources such as DTDs referenced
            // by the return-code file.
            _xmlErrorCodes.XmlResolver = null;

            // who knows where its placed?
            string xmlFile;
            // On Windows CE the file is read from a fixed path. Elsewhere it is read relative to
            // the process's current directory at construction time, so a different working
            // directory finds a different file or none.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                xmlFile = @"\tps\Resources\RobReturnCodes.xml";
            }
            else
            {
                xmlFile = Directory.GetCurrentDirectory() + @"\Resources\RobReturnCodes.xml";
            }

            // A missing file only produces a warning. _xmlErrorCodes then stays empty, and
            // TraceError finds no description for any code and logs nothing.
            if (File.Exists(xmlFile))
            {
                _xmlErrorCodes.Load(xmlFile);
            }
            else
            {
                Log.Msg(Log.Severity.Warning, GetType().ToString() + "::RobotCommunicationProtocol(...): can't find '" + xmlFile + "'");
            }
        }

        #endregion
        #region Get functions

        /// <summary>
        /// Only this overload passes url, property, arguments and reply to TraceError, so its
        /// warnings carry the full command. Both catch branches log and rethrow with "throw;".
        /// Timeouts also raise CommunicationTimedOut first.
        /// </summary>
        public uint Get(string url, string property, string arguments, out string result)
        {
            try
            {
                uint hr = _transport.Get(url, property, arguments, out result);
                TraceError(hr, url, property, arguments, result);
                return hr;
            }
            catch (CommunicationTimedOutException ex)
            {
                Log.Exception(ex);
                if (CommunicationTimedOut != null)
                {
                    CommunicationTimedOut(ex);
                }
                throw;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint QSend(string url, string property, string arguments, out string result)
        {
            try
            {
                // Traces the code without command context. Exceptions other than timeouts pass
                // through unlogged.
                uint hr = _transport.QSend(url, property, arguments, out result);
                TraceError(hr);
                return hr;
            }
            catch (CommunicationTimedOutException ex)
            {
                if (CommunicationTimedOut != null)
                {
                    CommunicationTimedOut(ex);
                }
                throw ex;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint QSend(byte[] data, out string result)
        {
            try
            {
                uint hr = _transport.QSend(data, out result);
                TraceError(hr);
                return hr;
            }
            catch (CommunicationTimedOutException ex)
            {
                if (CommunicationTimedOut != null)
                {
                    CommunicationTimedOut(ex);
                }
                throw ex;
            }
        }

        #endregion

        #region Set methods

        /// <summary>
        /// Same as the four-argument Set, but forwards an explicit timeout to the transport.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint Set(string url, string property, string arguments, out string result, int timeout)
        {
            try
            {
                uint hr = _transport.Set(url, property, arguments, out result, timeout);
                TraceError(hr);
                return hr;
            }
            catch (CommunicationTimedOutException ex)
            {
                if (CommunicationTimedOut != null)
                {
                    CommunicationTimedOut(ex);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Timeouts raise the event and are rethrown. Other exceptions propagate without being
        /// logged here.
        /// </summary>
        public uint Set(string url, string property, string arguments, out string result)
        {
            try
            {
                uint hr = _transport.Set(url, property, arguments, out result);
                TraceError(hr);
                return hr;
            }
            catch (CommunicationTimedOutException ex)
            {
                if (CommunicationTimedOut != null)
                {
                    CommunicationTimedOut(ex);
                }
                throw;
            }
        }

        #endregion

        #region Array methods

        /// <summary>
        /// Shortcut when wanting the whole array
        /// </summary>
        public string[] GetArray(string url, string property)
        {
            // Chains to the five-argument overload through the three-argument one, sending offset
            // 0 and count -1.
            return GetArray(url, property, string.Empty);
        }

        /// <summary>
        /// Shortcut when wanting an array of the available length while specifying extra arguments
        /// </summary>
        public string[] GetArray(string url, string property, string arguments)
        {
            return GetArray(url, property, arguments, 0, -1);
        }

        /// <summary>
        /// Shortcut for the occasional user not willing to check the result.
        /// </summary>
        /// <param name="url">url to the array attribute</param>
        /// <param name="property">the name of the attribute</param>
        /// <param name="arguments">extra arguments if any</param>
        /// <param name="offset">the index to start from</param>
        /// <param name="count">the number of elements to fetch</param>
        /// <returns>The fetched elements</returns>
        public string[] GetArray(string url, string property, string arguments, int offset, int count)
        {
            // The return code is discarded, so callers of this overload only see the elements.
            uint noop;
            return GetArray(url, property, arguments, offset, count, out noop);
        }

        /// <summary>
        /// Fetches the specified attribute from the robot. The array is crawled in chunks
        /// matching the RAP limitations as long as the replies ask for more.
        /// </summary>
        /// <param name="url">url to the array attribute</param>
        /// <param name="property">the name of the attribute</param>
        /// <param name="arguments">extra arguments if any</param>
        /// <param name="offset">the index to start from</param>
        /// <param name="count">the number of elements to request</param>
        /// <param name="hr">the return code of the last request</param>
        /// <returns>An array of strings containg the requested elements</returns>
        public string[] GetArray(string url, string property, string arguments, int offset, int count, out uint hr)
        {
            // Each round sends "-mark {mark} -noelts {count} -cc 0 ", plus a tab and the arguments
            // when there are any, and splits the reply on tabs. When element 0 starts with the
            // info prefix and has at least four comma-separated fields, these set noelts, all and
            // mark. They also size a fresh slot array and reset the index. For example, header
            // values "3,0,13,0" give three slots, and because all is 0 another round follows with
            // -mark 13. count stays the same every round, and hr is not checked between rounds.
            try
            {
                // list for accumulating our elements
                List<string> lstMerged = new List<string>();
                // resulting array
                string[] mergedArray = new string[0];

                string returned;
                int noelts = 0;
                int index = 0;

                bool bLast;

                int intAll = 1;
                int mark = offset;

                hr = 0;

                do
                {
                    bLast = true;
                    StringBuilder sb = new StringBuilder();
                    sb.Append("-mark ");
                    sb.Append(mark);
                    sb.Append(" -noelts ");
                    sb.Append(count);
                    sb.Append(" -cc 0 ");
                    if (arguments.Length > 0)
                    {
                        sb.Append('\t');
                        sb.Append(arguments);
                    }
                    hr = this.Get(url, property, sb.ToString(), out returned);
                    string[] elements = returned.Split('\t');

                    if (elements.Length > 0)
                    {
                        // check an 'info' command
                        if (elements[0].StartsWith("-noelts,all,mark,cc"))
                        {
                            // Int32.Parse accepts leading and trailing white space, so a space
                            // between the prefix and the first number still parses. A non-numeric
                            // field throws a FormatException, which this method does not catch.
                            string[] info = elements[0].Substring("-noelts,all,mark,cc".Length).Split(',');

                            if (info.Length > 3)
                            {
                                // update number of elements available
                                noelts = Int32.Parse(info[0].Trim('\t'));

                                intAll = Int32.Parse(info[1].Trim('\t'));

                                // make sure next round will start where the data should
                                mark = Int32.Parse(info[2].Trim('\t'));

                                // cc not used
                                Int32.Parse(info[3].Trim('\t'));

                                // The loop keeps going only while the header's "all" field is 0.
                                // Without a valid header, bLast stays true and the loop ends after
                                // this round.
                                if (intAll == 0)
                                {
                                    bLast = false;
                                }

                                // allocate exactly as much space as currently known
                                mergedArray = new string[noelts];

                                // reset index
                                index = 0;
                            }
                        }

                        // merge the result
                        for (int i = 1; i < elements.Length; i++)
                        {
                            if (elements[i].Trim('\0').Length > 0)
                            {
                                mergedArray[index] = elements[i];
                                index++;
                            }

                        }

                        // add the array to the merged list
                        lstMerged.AddRange(mergedArray);
                    }
                    else
                    {
                        Log.Msg(Log.Severity.Warning, GetType().ToString() + "::GetArray(url='" + url + "', property='" + property + "', arguments='" + arguments + "', offset=" + offset.ToString() + ", count=" + count.ToString() + "): Result=" + returned);
                    }
                }
                // continue as long as the reply asks for more
                while (!bLast);

                // return our merged array
                return lstMerged.ToArray();
            }
            catch (CommunicationTimedOutException)
            {
                // Get has raised CommunicationTimedOut already
                throw;
            }
        }

        /// <summary>
        /// Get all child elements of the given url.
        /// </summary>
        public string[] GetChildren(string url)
        {
            try
            {
                // Asks for the "Childs" property as a whole array, with offset 0 and no extra
                // arguments. Any failure is logged here and rethrown.
                return GetArray(url, "Childs");
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }
        }
        #endregion
        #region Event methods

        public bool Subscribe(RobEventSubscription eventSubscription)
        {
            try
            {
                // Returns the transport's own success flag. Timeouts raise the event and are
                // rethrown.
                return _transport.Subscribe(eventSubscription);
            }
            catch (CommunicationTimedOutException ex)
            {
                if (CommunicationTimedOut != null)
                {
                    CommunicationTimedOut(ex);
                }
                throw ex;
            }
        }

        public void Unsubscribe(RobEventSubscription eventSubscription)
        {
            try
            {
                // Timeouts and RapFormatException are logged and swallowed here, so a caller
                // cannot tell from this method whether the robot dropped the subscription. Other
                // exceptions propagate.
                _transport.Unsubscribe(eventSubscription);
            }
            catch (CommunicationTimedOutException ex)
            {
                if (CommunicationTimedOut != null)
                {
                    CommunicationTimedOut(ex);
                }
                Log.Exception(ex);
            }
            catch (RapFormatException ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion
        #region Reference counting methods

        /// <summary>
        /// Each AddRef needs a matching Release before the transport is dropped.
        /// </summary>
        internal void AddRef()
        {
            m_RefCount++;
        }

        /// <summary>
        /// The decrement stops at zero, and a Release when the count is already zero still clears
        /// _transport. After that, only AddConnectionChanged and the CID setter check for null.
        /// Every other member dereferences the transport directly.
        /// </summary>
        internal void Release()
        {
            if (m_RefCount > 0)
            {
                m_RefCount--;
            }
            if (m_RefCount == 0)
            {
                _transport = null;
            }
        }

        #endregion

        #endregion

        #region private methods

        /// <summary>
        /// Logs with an empty command, so the warning shows only the description.
        /// </summary>
        private void TraceError(uint code)
        {
            TraceError(code, string.Empty);
        }

        /// <summary>
        /// Formats the context as "url, prop, arg, 'res'" for the warning line.
        /// </summary>
        private void TraceError(uint code, string url, string prop, string arg, string res)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(url);
            sb.Append(", ");
            sb.Append(prop);
            sb.Append(", ");
            sb.Append(arg);
            sb.Append(", '");
            sb.Append(res);
            sb.Append("'");
            TraceError(code, sb.ToString());
        }

        private void TraceError(uint code, string command)
        {
            // Success returns immediately, without formatting or an XML lookup.
            if (code == RobReturnCodes.SYS_CTRL_S_OK)
                return;

            string strCode = code.ToString("x");
            // Left-pads the lowercase hex with zeros to eight digits. For example, 0x1F4 becomes
            // "1f4", then "000001f4", then "0x000001F4" after the upper-casing below, matching the
            // Value attribute format used in the lookup.
            for (; strCode.Length < 8; strCode = "0" + strCode)

            {

            }
            strCode = "0x" + strCode.ToUpper();

            // Selects the first /RobReturnCodes/Code element whose Value attribute equals the
            // formatted code. Codes missing from the file are not logged at all. A matching
            // element is expected to carry a Description attribute.
            XmlNode codeElement = _xmlErrorCodes.SelectSingleNode("/" + "RobReturnCodes" + "/" + "Code" + "[@" + "Value" + "='" + strCode + "']");
            if (codeElement == null)
                return;

            Log.Msg(Log.Severity.Warning, "Robot error: " + codeElement.Attributes["Description"].Value + ", cmd:" + command);
        }
        #endregion

        internal void AddConnectionChanged(Handler<ITransport, bool> handler)
        {
            // Silently does nothing after Release has cleared the transport.
            if (_transport != null)
                _transport.AddConnectionChanged(handler);
        }

        internal bool Connect()
        {
            try
            {
                // The catch rethrows unchanged, so transport failures reach the caller as-is.
                return _transport.Connect();
            }
            catch
            {
                throw;
            }
        }
    }
}
