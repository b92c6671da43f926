using System;
using System.Text;
using System.Collections.Specialized;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// Information about a controller.
    /// </summary>
    /// This class represents information about a controller. You can only create a ControllerInfo instance from a
    /// NetscanMessage object.
    public class ControllerInfo : IComparable
    {
        /// <summary>
        /// Gets the host name of this controller.
        /// </summary>
        /// <value>host name.</value>
        public string Host { get; private set; }
        /// <summary>
        /// Gets the controller name of this controller.
        /// </summary>
        /// <value>controller name.</value>
        public string ControllerName { get; private set; }
        /// <summary>
        /// Gets the controller ID of this controller.
        /// </summary>
        /// <value>controller ID.</value>
        public string ControllerID { get; private set; }
        /// <summary>
        /// Gets the major revision number of this controller.
        /// </summary>
        /// <value>major revision number</value>
        public int Major { get; private set; }
        /// <summary>
        /// Gets the minor revision number of this controller.
        /// </summary>
        /// <value>minor revision number</value>
        public int Minor { get; private set; }
        /// <summary>
        /// Gets the unique GUID of this controller.
        /// </summary>
        /// <value>controller GUID</value>
        public string GUID { get; private set; }
        /// <summary>
        /// Gets whether this controller is virtual or not.
        /// </summary>
        /// <value>virtual controller</value>
        public bool Virtual { get; private set; }
        /// <summary>
        /// Gets the port that this controller is using.
        /// </summary>
        /// <value>port</value>
        internal int Port { get; private set; }
        /// <summary>
        /// Gets the physical MAC address on this controller.
        /// </summary>
        /// <value>physical MAC</value>
        public string MAC { get; private set; }
        /// <summary>
        /// Gets the system name is this controller.
        /// </summary>
        /// <value>system name</value>
        public string SystemName { get; private set; }

        /// <summary>
        /// Gets the release folder of this controller.
        /// </summary>
        /// <value>release folder</value>
        public string ReleaseFolder { get; private set; }

        /// <summary>
        /// Gets the raw value of the NetscanMessage that is used to create this ControllerInfo instance.
        /// </summary>
        /// <value>The raw value.</value>
        public string RawValue { get; private set; }
        internal int LastSeen { get; set; }

        /// <summary>
        /// Parses a netscan reply. Example: "Netscan;x;y;1:Cell;b:5520" gives ControllerName "Cell"
        /// and Port 5520. Fields without a matching key keep their defaults.
        /// </summary>
        internal ControllerInfo(string host, string value)
        {
            this.Host = host; 
            this.RawValue = value;
            this.Virtual = false;
            // The prefix check ignores case. Any other text is rejected before parsing, so no
            // property is read from it.
            if(!value.StartsWith("Netscan;", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("No netscan message");
            }

            StringDictionary fields = new StringDictionary();
            string[] data = value.Split(';');
            // The loop starts at index 3, so the first three segments are never read as fields.
            for (int i = 3; i < data.Length; i++)
            {
                // The split is at the first colon only, so a value may itself contain colons, as
                // in "9:00:11:22".
                int index = data[i].IndexOf(':');
                if (index != -1)
                {
                    string key = data[i].Substring(0, index);
                    string fieldValue = data[i].Substring(index + 1);
                    // Segments with an empty key are dropped, and the first occurrence of a key
                    // wins. StringDictionary keys ignore case, so "B:" and "b:" are the same key.
                    if (key.Length > 0 && !fields.ContainsKey(key))
                    {
                        fields.Add(key, fieldValue);
                    }
                }
            }

            if(fields.ContainsKey("1"))
            {
                this.ControllerName = fields["1"];
            }
            else
            {
                this.ControllerName = String.Empty;
            }
           if (fields.ContainsKey("2"))
            {
                this.ControllerID = fields["2"];
            }
            else
            {
                this.ControllerID = String.Empty;
            }
            if (fields.ContainsKey("3"))
            {
                this.SystemName = fields["3"];
            }
            else
            {
                this.SystemName = String.Empty;
            }
            if (fields.ContainsKey("4"))
            {
                this.GUID = fields["4"];
            }
            else
            {
                this.GUID = String.Empty;
            }
            if (fields.ContainsKey("5"))
            {
                this.ReleaseFolder = fields["5"];
            }
            else
            {
                this.ReleaseFolder = String.Empty;
            }
            if (fields.ContainsKey("7"))
            {
                // A non-numeric or out-of-range value makes int.Parse throw, and the whole
                // constructor fails.
                this.Major = int.Parse(fields["7"]);
            }
            else
            {
                this.Major = 0;
            }
            if (fields.ContainsKey("8"))
            {
                this.Minor = int.Parse(fields["8"]);
            }
            else
            {
                this.Minor = 0;
            }
            if (fields.ContainsKey("9"))
            {
                this.MAC = fields["9"];
            }
            else
            {
                this.MAC = String.Empty;
            }
            if (fields.ContainsKey("b"))
            {
                this.Port = int.Parse(fields["b"]);
            }
            else
            {
                // 5515 is used only when the reply has no "b" field.
                this.Port = 5515;
            }
            // Environment.TickCount wraps around and can go negative, so compare LastSeen values
            // by subtraction, not by ordering.
            this.LastSeen = Environment.TickCount;
        }

        /// <summary>
        /// RawValue, MAC and ReleaseFolder stay null here. guid must not be null, because Equals
        /// and GetHashCode call into it. controllerName must not be null, because ToString reads
        /// its Length.
        /// </summary>
        internal ControllerInfo(string host, string guid, string controllerName, string controllerID, int major, int minor, int port)
        {
            this.Host = host;
            this.GUID = guid;
            this.ControllerName = controllerName;
            this.ControllerID = controllerID;
            this.SystemName = String.Empty;
            this.Major = major;
            this.Minor = minor;
            this.Port = port;
            this.LastSeen = Environment.TickCount;
        }

        /// <summary>
        /// Returns the information of a controller specified with this instance in a string form.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Host);
            sb.Append(" ");
            sb.Append("'");
            // An empty name falls back to the ID, giving text such as "host 'Cell' 6.5".
            if (ControllerName.Length > 0)
                sb.Append(ControllerName);
            else
                sb.Append(ControllerID);
            sb.Append("'");
            sb.Append(" ");
            sb.Append(Major);
            sb.Append(".");
            sb.Append(Minor);
            return sb.ToString();
        }

        /// <summary>
        /// Checks if a ControllerInfo instance (the parameter) is equal to this instance of a ControllerInfo.
        /// </summary>
        /// <param name="obj">The ControllerInfo instance to check against</param>
        /// <returns>A boolean value indicating if the ControllerInfo instance passed as a parameter is the same as this one.</returns>
        /// <seealso cref="GetHashCode()" />
        public override bool Equals(object obj)
        {
            if (obj is ControllerInfo)
            {
                // Identity is the GUID alone, compared ordinally and with case. Two infos that
                // both have an empty GUID are equal.
                return (obj as ControllerInfo).GUID.Equals(GUID);
            }
            else
            {
                // Any other type falls back to reference equality.
                return base.Equals(obj);
            }

        }

        /// <summary>
        /// The hash function of a ControllerInfo object.
        /// </summary>
        /// <returns>An integer representation of this ControllerInfo object, used by hash maps.</returns>
        /// <seealso cref="Equals(Object)" />
        public override int GetHashCode()
        {
            // This must stay based on GUID alone to agree with Equals.
            return GUID.GetHashCode();
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            ControllerInfo another = obj as ControllerInfo;
            if (another == null)
                throw new ArgumentException("ControllerInfo object expected", "obj");

            // Ordering uses only SystemName, with a culture-sensitive comparison. So different
            // controllers can compare as 0 while not being Equal. Infos built by the second
            // constructor have an empty SystemName and sort first.
            return this.SystemName.CompareTo(another.SystemName);
        }
        #endregion
    }
}
