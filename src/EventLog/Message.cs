using DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal;
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog
{
    /// <summary>
    /// Represents an message in <see cref="EventLog"/>.
    /// </summary>    
    public class Message : IComparable
    {
        #region Fields
        /// <summary>
        /// Holds the EventLogInstance
        /// </summary>
        private Internal.Registry m_Registry;

        /// <summary>
        /// The <see cref="MessageData"/> description of the <see cref="Message"/>.
        /// </summary>
        private MessageData m_MessageData;
        #endregion Fields

        #region Properties
        internal Internal.Registry Registry { get { return m_Registry; } }
        internal MessageData MessageData { get { return m_MessageData; } }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="message">Message is a config-file line read from an event-log file addressable in the IRC5 file system.
        ///<para/>Ex: "-SQN 4494 -Domain 8 -Type "State Change" -Number 3424 -TargetName "Mechanical Unit Group Guard Lo0 open" -TimeStamp 1401715900, -Params "Guard lo0" "  ""
        /// <para/>-SQN: Sequence number</param>
        internal Message(Internal.Registry registry, string message)
        {
            // Parsing relies on fixed field order and single-space separators: only "-SQN " and
            // "-Params " are searched, and every other field is found by skipping its label
            // length. Reordered or missing fields throw from Substring or Parse.
            var start = message.IndexOf("-SQN ") + "-SQN ".Length;
            var end = message.IndexOf(' ', start);
            this.m_MessageData.SequenceNumber = int.Parse(message.Substring(start, end - start));

            // end + 1 skips the space after the previous value.
            start = end + 1 + "-Domain ".Length;
            end = message.IndexOf(' ', start);
            this.m_MessageData.Domain = int.Parse(message.Substring(start, end - start));

            start = end + 1 + "-Type \"".Length;
            end = message.IndexOf('"', start);
            // Only these three type texts are accepted, and any other throws ArgumentException.
            switch (message.Substring(start, end - start))
            {
                case "State Change":
                    this.m_MessageData.Type = EventType.Information;
                    break;
                case "Error":
                    this.m_MessageData.Type = EventType.Error;
                    break;
                case "Warning":
                    this.m_MessageData.Type = EventType.Warning;
                    break;
                default:
                    throw new ArgumentException(this.GetType().ToString(), message.Substring(start + "-Domain ".Length));
            }

            // Steps past the closing quote of the type text.
            end++;
            start = end + 1 + "-Number ".Length;
            end = message.IndexOf(' ', start);
            this.m_MessageData.Number = int.Parse(message.Substring(start, end - start));

            start = end + 1 + "-TargetName \"".Length;
            end = message.IndexOf('"', start);
            // An empty target ("") leaves Target null.
            if (end - start > 0)
            {
                this.m_MessageData.Target = message.Substring(start, end - start);
            }

            end++;
            start = end + 1 + "-TimeStamp ".Length;
            end = message.IndexOf(' ', start);
            // No space after the timestamp means it is the last field. The value is seconds since
            // 1970-01-01 00:00:00.
            if (end < 0)
            {
                this.m_MessageData.Time = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(long.Parse(message.Substring(start)));
            }
            else
            {
                this.m_MessageData.Time = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(long.Parse(message.Substring(start, end - start)));
            }

            m_MessageData.Params = null;
            m_MessageData.Text = message;

            // Params are only looked for when more text follows the timestamp.
            if (end > 0)
            {
                start = message.IndexOf("-Params ");
                if (start > 0)
                {
                    string paramsText = message.Substring(start + "-Params ".Length).Trim(new char[] { ' ' });

                    // Replace "," by \a (alert, signal) which is a character not used
                    // to prevent confusion with e.g.: "Ergo,nomic Transducer","Valve"
                    string separatedParams = paramsText.Replace("\",\"", "\a").Trim(new char[] { '\"' });

                    // For example, `"A","B,C"` becomes "A\aB,C" and then ["A", "B,C"], keeping the
                    // comma inside the second parameter.
                    string[] items = separatedParams.Split('\a');

                    m_MessageData.Params = new string[items.Length];
                    for (int i = 0; i < items.Length; i++)
                    {
                        m_MessageData.Params[i] = items[i].Trim('\"');
                    }
                }
            }

            m_Registry = registry;
        }
        #endregion Constructor

        #region Public interface
        /// <summary>
        /// Returns the title of the event message. 
        /// Returns empty string if the event message title is not found in <see cref="EventLog"/>.
        /// </summary>
        public String Title
        {
            get
            {
                // Never empty, because the registry falls back to an "EVENT n FROM DOMAIN d" text.
                return this.Registry.GetTitle(this.MessageData);
            }
        }

        /// <summary>
        /// Gets the recommended actions of the event message.
        /// </summary>
        public string Actions
        {
            get
            {
                return this.Registry.GetActions(this.MessageData);
            }
        }

        /// <summary>
        /// Gets the <see cref="DateTime" /> when the message occurred.
        /// </summary>
        public DateTime Time
        {
            get
            {
                return this.MessageData.Time;
            }
        }

        /// <summary>
        /// Returns the description of the event message. 
        /// Returns empty string if the event message description is not found in <see cref="EventLog"/>.
        /// </summary>
        public String Description
        {
            get
            {
                try
                {
                    return this.Registry.GetDescription(this.MessageData);
                }
                catch (Exception e)
                {
                    DRAVEVIO.Robotics.Paint.Logging.Log.Exception(e);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the unique sequence number of the <see cref="Message"/>.
        /// <para>Note that the sequence number increases by one for every new message.</para>
        /// </summary>
        public int SequenceNumber
        {
            get
            {
                return this.MessageData.SequenceNumber;
            }
        }

        /// <summary>
        /// Gets the unique message id of the <see cref="Message"/>.
        /// <para>The id is specified by the Domain and the Number.</para>
        /// </summary>
        public int ID
        {
            get
            {
                // For example, Domain 8 and Number 3424 give 83424; this is unique only while
                // Number stays below 10000.
                return this.MessageData.Domain * 10000 + this.MessageData.Number;
            }
        }

        /// <summary>
        /// Gets the <see cref="EventType">type</see> of the <see cref="Message"/>.
        /// </summary>
        public EventType Type
        {
            get
            {
                return m_MessageData.Type;
            }
        }

        /// <summary>
        /// Compares the current Message against another message.
        /// </summary>
        /// <param name="obj">The message to compare against.</param>
        /// <returns>A number less than zero, zero or greater than zero based on the sort order of the target.</returns>
        public int CompareTo(object obj)
        {
            // Cast the other object to a message, or throw if it is not a message.
            Message other = (obj as Message);
            if (other == null)
            {
                throw new ArgumentException("object is not a " + this.GetType().ToString());
            }

            // Orders by time, while Equals and GetHashCode use the sequence number, so a result of
            // zero does not mean the messages are equal.
            return this.Time.CompareTo(other.Time);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            return this.SequenceNumber.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="other">The other Message to compare to.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public bool Equals(Message other)
        {
            return (this.SequenceNumber == other.SequenceNumber);
        }

        #endregion
    }
}
