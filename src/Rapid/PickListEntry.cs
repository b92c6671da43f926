using System;
using System.Diagnostics.CodeAnalysis;


namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// A PickList entity on the robot controller.
    /// </summary>
    public class PickListEntry
    {
        /// <summary>
        /// The PickList that owns this entry.
        /// </summary>
        public string PickListName { get; internal set; }
        /// <summary>
        /// The RAPID symbol name for this entry.
        /// </summary> 
        public string RapidName { get; internal set; }
        /// <summary>
        /// Alternative number for this entry.
        /// </summary>
        public int Alt { get; internal set; }
        /// <summary>
        /// The type of data/target body.
        /// </summary>
        public int Type { get; internal set; }
        public bool Keyword { get; internal set; }

        /// <summary>
        /// Parses one '#'-separated record in the order name, RAPID name, alt, type, keyword. For
        /// example, "PL1#tgt10#2#5#1" gives Alt 2, Type 5 and Keyword true. A record with fewer
        /// than five fields throws IndexOutOfRangeException, and a non-numeric number field throws
        /// FormatException.
        /// </summary>
        internal PickListEntry(string pickListEntry)
        {
            var fields = pickListEntry.Split('#');
            this.PickListName = fields[0];
            this.RapidName = fields[1];
            this.Alt = int.Parse(fields[2]);
            this.Type = int.Parse(fields[3]);
            // Only the value 1 sets Keyword; 0 or any other number gives false.
            this.Keyword = int.Parse(fields[4]) == 1 ? true : false;



        }

        #region Object misc

        /// <summary>
        /// Entries are equal when the list name and RAPID name match ignoring case and Alt is the
        /// same. Type and Keyword are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PickListEntry)
                return(obj as PickListEntry).PickListName.Equals(this.PickListName, StringComparison.OrdinalIgnoreCase)
                    && (obj as PickListEntry).RapidName.Equals(this.RapidName, StringComparison.OrdinalIgnoreCase) && (obj as PickListEntry).Alt == this.Alt;
            else
                return base.Equals(obj);
        }
        /// <summary>
        /// Hashes only the list name, with the same case-insensitive comparer as Equals, so equal
        /// entries always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(PickListName);
        }

        #endregion
    }
}
