/*
 * Represents one element of an array RAPID symbol, addressed by one-based indices appended in
 * braces to the parent's URL. Value reads and writes go to the controller on every call, and the
 * element keeps the last text read only to detect changes. It opens no controller subscription of
 * its own: adding a handler subscribes to the parent's ValueChanged, and each parent notification
 * re-reads the element and fires the element's handlers only if its text differs.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Compare;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
	#region VariableArrayItem

    /// <summary>class for local, persistant or instance rapid data with array items</summary>
    public class VariableArrayItem : Variable
	{
		#region Member Variables

        /// <summary>array index</summary>
        internal int[] m_Index;
        /// <summary>
        /// Parent array variable whose change events drive this element's notifications.
        /// </summary>
        internal Variable m_Parent;
        /// <summary>
        /// Last value read, kept apart from the base class cache; m_Parent_ValueChanged compares
        /// against it.
        /// </summary>
        private string m_Value;

		#endregion

		#region Constructor / Destructor

		/// <summary>
		/// The index array must already be one-based, since the Variable indexers shift it before
		/// calling; the type text is read from the parent once, here.
		/// </summary>
		internal VariableArrayItem(Variable parent, Task task, int[] index) : base(task, parent)
		{
			this.m_Parent = parent;
			m_Index = index;
            m_strType = parent.Type;
			m_Value = string.Empty;
        }

		#endregion


		#region Properties

		/// <summary> Liefert den Namen der Persistente-Variable</summary>
		public new string Name
		{
			// Elements have no name of their own; this hides Name only when the object is used as
			// a VariableArrayItem, while a Variable-typed reference still returns the parent's
			// symbol name.
			get
			{
				return "";
			}

		}

		/// <summary> Liefert eine Konstante ob die Persistente-Variable ist ein Array.</summary>
		public new bool IsArray
		{
			get
			{
				return false;
            }
		}

		/// <summary> Liefert die Dimension des Array, falls die Persistente-Variable ein Array ist.</summary>
		public new int[] Dimensions
		{
			get
			{
				return null;
			}
		}

        /// <summary>
        /// Elements cannot be indexed further through this type; the result is null.
        /// </summary>
        public new Variable this[int[] index]
        {
            get
            {
                return null;
            }
		}

		#endregion


		/// <summary>über lässt und verändert den Wert der Persistenten-Varialben</summary>
        public override string Value
		{
			#region Get

			// Joins the indices with commas, so {2,3} reads from Url + "{2,3}"; the reply is
			// stored in m_Value and returned, with no cache check and no exception handling.
			get
			{
                StringBuilder builder = new StringBuilder();
                foreach (int index in this.m_Index)
                {
                    if (builder.Length != 0)
                        builder.Append(",");
                    builder.Append(index.ToString());
                }
                string strResult = null;
                RCP.Get(this.Url + "{" + builder.ToString() + "}", "Value", "", out strResult);
                m_Value = strResult;
                return strResult;

			}
			#endregion

			#region Set

			// Writes to the same braced URL; unlike Variable.Value, no quotes are added around the
			// text.
			set
			{
                StringBuilder builder = new StringBuilder();
                foreach (int index in m_Index)
                {
                    if (builder.Length != 0)
                        builder.Append(",");
                    builder.Append(index.ToString());
                }
                string strResult = null;
                RCP.Set(this.Url + "{" + builder.ToString() + "}", "Value", value, out strResult);
			}
			#endregion
		}

        Handler<Variable, string> m_OnValueChangedHandler;
        /// <summary>event für wird ausgelöst wenn der Wert  der Persistenten-Varialben geändert wird.</summary>
        private event Handler<Variable, string> m_OnValueChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_OnValueChangedHandler = (Handler<Variable, string>)Delegate.Combine(m_OnValueChangedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_OnValueChangedHandler = (Handler<Variable, string>)Delegate.Remove(m_OnValueChangedHandler, value);
            }
        }



        /// <summary>
        /// Each added handler subscribes to the parent again, so with two element handlers the
        /// parent calls m_Parent_ValueChanged twice per change; the second call sees no difference
        /// and fires nothing.
        /// </summary>
        public override event Handler<Variable, string> ValueChanged
        {
            add
            {
                // Baseline read taken before attaching to the parent, whose add runs
                // m_Parent_ValueChanged at once and compares against this value.
                m_Value = this.Value;

                this.m_OnValueChangedHandler = (Handler<Variable, string>)
                    Delegate.Combine(this.m_OnValueChangedHandler, value);

                if (m_Parent != null)
                    m_Parent.ValueChanged += new Handler<Variable, string>(m_Parent_ValueChanged);

                value(this, this.m_Value);
            }
            remove
            {
                // Removing detaches one matching parent subscription, keeping the parent's count
                // in step with the handlers added here.
                m_Value = this.Value;

                this.m_OnValueChangedHandler = (Handler<Variable, string>)
                    Delegate.Remove(this.m_OnValueChangedHandler, value);

                if (m_Parent != null)
                    m_Parent.ValueChanged -= new Handler<Variable, string>(m_Parent_ValueChanged);
            }
        }


        /// <summary>
        /// Re-reads the element and fires only when the text changed since the last read, so a
        /// parent change that touched only another element leaves this one's handlers silent.
        /// </summary>
        void m_Parent_ValueChanged(Variable sender, string value)
        {
            string old_value = m_Value;
            m_Value = Value;
            if (!old_value.Equals(m_Value))
            {
                if (this.m_OnValueChangedHandler != null)
                {
                    m_OnValueChangedHandler(this, m_Value);
                }
            }

        }


	}
	#endregion
}
