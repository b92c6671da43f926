/*
 * Represents one pick list of a RAPID task, built from a header string of the form name#index, and
 * loads its entries from the controller the first time they are asked for. The index selects the
 * list in the Pallet query and is cast to the list type; it is also the only basis of equality and
 * the hash code. Instructions caches the parsed entries in a volatile field so later reads skip
 * the controller.
 */
using System;
using System.Diagnostics.Contracts;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    public class PickList : RobotClient
    {
        private bool _notInUse = false;
        private RobPickListType _pickListType;
        private readonly int _index;
        private string _name;

        public bool NotInUse
        {
            get { return _notInUse; }
        }

          

        public RobPickListType PickListType
        {
            get { return _pickListType; }
        }

        public string Name
        {
            get => _name;

            internal set => this._name = value;
        }

        private volatile PickListEntry[] m_Instructions;

        internal PickList(Task task, string picklistHead) : base(task.Url, task.RCP)
        {
            this.m_Instructions = null;
            // For example "Colors#2" gives Name "Colors", index 2 and PickListType
            // (RobPickListType)2; a header without '#' or with a non-numeric index throws.
            var fields = picklistHead.Split('#');
            this.Name = fields[0];
            this._index = int.Parse(fields[1]);
            this._pickListType = (RobPickListType)_index;
        }

        public override string ToString()
        {
           
            return Name;
        }

        public PickListEntry[] Instructions
        {
            get
            {
                UInt32 rc;
                // Reading the volatile field once into a local keeps one array throughout; two
                // threads may both fetch, and the last write wins.
                PickListEntry[] instructions = this.m_Instructions;
                if (instructions != null)
                {
                    return instructions;
                }
                
                string[] entries = this.RCP.GetArray(this.Url, "Pallet", "-Pallet " + _index.ToString(), 0, -1,out rc); 
                if (rc == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    instructions = new PickListEntry[entries.Length];
                }
                else
                {
                    Log.Msg(Log.Severity.CommDebug, this.GetType() +
                        "Instructions {get} returned error code : '" + rc + "'");
                    // A failure returns null and caches nothing, so the next read asks the
                    // controller again.
                    return null;
                }
                for (int i = 0; i < entries.Length; i++)
                {
                    instructions[i] = new PickListEntry(entries[i]);
                }
                this.m_Instructions = instructions;
                return instructions;
            }
        }



        #region Object misc

        /// <summary>
        /// Two pick lists are equal when their indexes match, whatever their names.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PickList)
                return (obj as PickList)._index.Equals(this._index);
            else
                return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return _index.GetHashCode();
        }

        #endregion
    }
}
