using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{

    /// <summary> Definiert einen File-Directory</summary>
    public class StorageDevice : IComparable
    {
        #region Member Variables

        /// <summary> Name der File</summary>
        private string m_Path;
        /// <summary> deklariert den Typ</summary>
        private StorageType m_Type;
        /// <summary> deklariert den File-Directory ob enabled oder nicht</summary>
        private bool m_Enabled;
        /// <summary> deklariert den File-Directory ob ReadOnly oder nicht</summary>
        private bool m_ReadOnly;



        #endregion

        #region Properties

        /// <summary> liefert den Name des File-Directory</summary>
        public string Name
        {
            get
            {
                string str = m_Path;
                str = str.TrimEnd('/');
                // Takes the last path segment, so "disk/data/" gives "data". With no slash,
                // LastIndexOf returns -1 and the whole path is returned.
                str = str.Substring(str.LastIndexOf('/') + 1);
                return str;
            }
        }

        /// <summary> liefert der Path des File-Directory</summary>
        public string Path
        {
            get
            {
                return this.m_Path;
            }
        }

        /// <summary> liefert der Typ ((StorageType)Enum;)des File-Directory</summary>
        public StorageType Type
        {
            get
            {
                return this.m_Type;
            }
        }

        /// <summary> liefert ob der File-Directory enabled oder nicht</summary>
        public bool Enabled
        {
            get
            {
                return this.m_Enabled;
            }
        }

        /// <summary> liefert ) ob der File-Directory ReadOnly oder nicht</summary>
        public bool ReadOnly
        {
            get
            {
                return this.m_ReadOnly;
            }
        }

        #endregion

        #region Constructor / Destructor

        /// <summary>initialisiert die Instanz des File-Directory</summary>
        /// <param name="val">der File-Directory als Xml-String</param>
        internal StorageDevice(string val)
        {
            // Expects at least four semicolon-separated fields: path, type, enabled flag and
            // read-only flag. With fewer fields the indexing throws IndexOutOfRangeException.
            string[] fields = val.Split(';');
            // Trailing slashes are removed here, so Path never ends in '/'.
            m_Path = fields[0].TrimEnd('/');
            // The type is matched case-insensitively. Text that is neither a StorageType member
            // name nor a number makes Enum.Parse throw.
            m_Type = (StorageType)Enum.Parse(typeof(StorageType), fields[1], true);
            // Only "1" after trimming spaces counts as set. "true", "01" or an empty field give
            // false.
            if (fields[2].Trim(' ').Equals("1"))
                m_Enabled = true;
            else
                m_Enabled = false;
            if (fields[3].Trim(' ').Equals("1"))
                m_ReadOnly = true;
            else
                m_ReadOnly = false;
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region IComparable Member

        /// <summary>
        /// Any other object, null included, sorts first. Devices are ordered by a culture-sensitive
        /// comparison of Name, so different paths with the same last segment compare equal.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (!(obj is StorageDevice))
                return -1;

            StorageDevice other = obj as StorageDevice;
            return Name.CompareTo(other.Name);
        }

        #endregion
    }

}
