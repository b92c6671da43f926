/*
 * Wraps one RAPID data symbol of a task so callers can read, write and watch its value through the
 * controller connection held by the RobotClient base. Reads go through the task's Rapid.GetValue
 * with the symbol's URL, and the result is cached in m_Value while value-change handlers exist.
 * Writes go straight to RCP.Set on a URL built from the controller URL and the symbol URL. The
 * first ValueChanged handler opens a controller event subscription whose callback clears the cache
 * and re-reads the value for each handler, and removing the last handler closes it. Indexers hand
 * out VariableArrayItem objects for array elements, turning zero-based indices into one-based
 * ones.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
	#region Variable
    /// <summary>class for local, persistant or instance rapid data</summary>
	public class Variable : RobotClient, IComparable
	{
		#region Member Variables
		/// <summary> Der Name der Persistenten-Variablen</summary>
		private string m_Name;
		/// <summary>
		/// Symbol descriptor that supplies the name, URL, kind and array shape; most properties
		/// below switch on its Type and cast it to the matching internal symbol class.
		/// </summary>
		internal RobSymbolBase _robSymbolDynamic;
		private Task m_Task;
		private bool m_bIsString;
		/// <summary>
		/// Cached value text; an empty string means nothing is cached, which forces the Value
		/// getter to read from the controller.
		/// </summary>
		private string m_Value;
		/// <summary>
		/// Guards m_Value and the first-handler check in ValueChanged.add, so two concurrent adds
		/// cannot both see an empty handler list and open two subscriptions.
		/// </summary>
		private readonly object m_Lock = new object();





		#endregion

		#region Events

		/// <summary>
		/// Controller subscription on the symbol's Value, set when the first handler is added and
		/// cleared when the last one is removed.
		/// </summary>
		private RobEventSubscription m_eventValueChanged;
		private Handler<Variable, string> m_OnValueChangedHandler;
		/// <summary>
		/// Private event over the same handler field, with accessors synchronized on the instance.
		/// </summary>
		private event Handler<Variable, string> m_OnValueChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnValueChangedHandler = (Handler<Variable, string>) Delegate.Combine(this.m_OnValueChangedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnValueChangedHandler = (Handler<Variable, string>) Delegate.Remove(this.m_OnValueChangedHandler, value);
			}
		}

		/// <summary>
		/// The new handler is called at once with the current Value, so every subscriber starts
		/// with a reading before any change arrives.
		/// </summary>
		public virtual event Handler<Variable, string> ValueChanged
		{
			add
			{
				object s;
				Monitor.Enter(s = this.m_Lock);
				try
				{
					// A null or empty delegate means no controller subscription exists yet, so
					// this branch is the only place one is created.
					if ((this.m_OnValueChangedHandler == null) || (this.m_OnValueChangedHandler.GetInvocationList().Length < 1))
					{
						// Clearing the cache makes the following Value read fetch fresh text
						// instead of a copy cached before the subscription.
						this.m_Value = string.Empty;
						this.m_OnValueChangedHandler = (Handler<Variable, string>) Delegate.Combine(this.m_OnValueChangedHandler, value);
                        this.m_eventValueChanged = new RobEventSubscription(Url, "Value", "", new RobotEventHandler(OnValueChanged));
						RCP.Subscribe(this.m_eventValueChanged);
					}
					else
					{
						this.m_OnValueChangedHandler = (Handler<Variable, string>) Delegate.Combine(this.m_OnValueChangedHandler, value);
					}
					// Runs inside m_Lock, so a slow handler here also holds up other adds and the
					// cache reset in OnValueChanged.
					value(this, this.Value);
				}
				finally
				{
					Monitor.Exit(s);
				}
			}
			// Only removing the last handler unsubscribes from the controller; while other
			// handlers remain, the subscription stays open.
			remove
			{
				this.m_OnValueChangedHandler = (Handler<Variable, string>) Delegate.Remove(this.m_OnValueChangedHandler, value);
				if ((this.m_OnValueChangedHandler == null) || (this.m_OnValueChangedHandler.GetInvocationList().Length < 1))
				{
					RCP.Unsubscribe(this.m_eventValueChanged);
					this.m_eventValueChanged = null;
				}
			}
		}


		/// <summary>
		/// Controller event callback: clears the cache, then calls each handler on its own so an
		/// exception in one is logged and the rest still run. With three handlers on a
		/// non-persistent symbol, only the first handler's Value read reaches the controller; the
		/// next two get the text it cached.
		/// </summary>
		private void OnValueChanged(RobotEventData msg)
		{
			if (this.m_OnValueChangedHandler == null)
				return;
			try
			{
				lock (m_Lock)
					m_Value = string.Empty;
				Delegate[] handlers = this.m_OnValueChangedHandler.GetInvocationList();
				foreach (Handler<Variable, string> handler in handlers)
				{
					try
					{
						handler(this, this.Value);
					}
					catch (Exception e2)
					{
						Log.Exception(e2);
                    }
				}
			}
			catch (Exception e1)
			{
				Log.Exception(e1);
			}
		}


		#endregion

		#region Constructor / Destructor

        /// <summary>
        /// Data type text that VariableArrayItem copies from its parent; Variable itself only sets
        /// it to empty.
        /// </summary>
        internal string m_strType = "";

        /// <summary>
        /// Element constructor used by VariableArrayItem: it reuses the owner's symbol and takes
        /// the task from the owner, not from the task argument, so m_Name stays empty and the base
        /// URL is the task URL plus the owner's symbol name.
        /// </summary>
        internal Variable(Task task, Variable owner)
            : base(task.Url + "/" + owner._robSymbolDynamic.Name, task.RCP)
		{
			m_Value = string.Empty;
			m_Name = string.Empty;
			m_Task = owner.m_Task;
            _robSymbolDynamic = owner._robSymbolDynamic;
		}
		/// <summary>initialisiert die Instanz der Persistenten-Variablen</summary>
		/// <param name="task">Persistente-Variable gehört zu diesem Task</param>
		/// <param name="robSymbolDynamic">Eine Persistente-Variable</param>
		internal Variable(Task task, RobSymbolBase robSymbolDynamic)
			: base(task.Url + "/" + robSymbolDynamic.Name, task.RCP)
		{
			m_Value = string.Empty;
			m_Name = robSymbolDynamic.Name;
			m_Task = task;
			_robSymbolDynamic = robSymbolDynamic;
        }
		#endregion

		#region Properties

		/// <summary>Der Name des Symbol</summary>
		public string Name
		{
			get
			{
				return _robSymbolDynamic.Name;
            }
		}

		/// <summary>Lesen oder schraiben des Wertes der Persistenten-Varialben</summary>
        public virtual string Value
		{
			#region Get

			// Reads from the controller when the cache is empty, when no ValueChanged handler is
			// attached, or always for Persistent symbols; any exception is logged and an empty
			// string is returned.
			get
			{
				try
				{
					lock (m_Lock)
					{
						// Only a subscribed, non-persistent symbol with cached text skips the
						// round trip: a Variable-kind symbol with one handler and cached "5"
						// returns "5" directly, while the same symbol with no handlers reads again
						// on every call.
						if ((m_Value.Length == 0) || (m_OnValueChangedHandler == null) || (m_OnValueChangedHandler.GetInvocationList().Length == 0) || _robSymbolDynamic.Type == RobSymbolType.Persistent)
							m_Value = m_Task.Rapid.GetValue(_robSymbolDynamic.Url);

                        return m_Value;
					}
				}
				catch (Exception e)
				{
					Log.Exception(e);
                }
                return "";
			}
			#endregion

			#region Set

			// Writes through RCP.Set on the full URL and does not touch the cache, so a subscribed
			// reader keeps getting the old text until the change event clears it; failures are
			// only logged.
			set
			{
				try
				{
                    string strResult = null;
                    if (m_bIsString)
                    {
                        RCP.Set(GetFullURL(), "Value", "\"" + value + "\"", out strResult);
                        // when setting a string, we need to add "" around the expression
                    }
                    else
                        RCP.Set(GetFullURL(), "Value", value, out strResult);
				}
				catch (Exception e)
				{
					Log.Exception(e);
				}
			}
			#endregion
		}

		/// <summary>
		/// Controller URL for this connection, then the symbol URL with its leading slashes
		/// removed, so exactly one slash joins them.
		/// </summary>
		private string GetFullURL()
		{
			return Controller.GetUrl(RCP) + "/" + _robSymbolDynamic.Url.TrimStart('/');
        }

		/// <summary> liefert den Datentype der Persistente-Variable</summary>
		public string Type
		{
			// Returns empty when there is no symbol and "?" when reading the data type attribute
			// throws.
			get
			{
				try
				{
					if (_robSymbolDynamic != null)
						return _robSymbolDynamic.GetValue(RobSymbolBase.NAME_OF_DATATYPE);
					return string.Empty;
				}
				catch (Exception e)
				{
					Log.Exception(e);
					return "?";
				}
            }
		}




		/// <summary>liefert den Typ (Persistent,Variable,Constant)</summary>
		public RobSymbolType DefinitionType
		{
			get
			{
				return _robSymbolDynamic.Type;
			}
		}



		/// <summary>Liefert ob die Persistente-Variable lokal ist.</summary>
		public bool Local
		{
			get
			{
                // Local is held as an integer flag on each symbol kind; only the value 1 counts as
                // local, and any other kind gives false.
                switch (_robSymbolDynamic.Type)
                {
                    case RobSymbolType.Constant:
                        return (_robSymbolDynamic as Constant).Local == 1;
                    case RobSymbolType.Variable:
                        return (_robSymbolDynamic as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.Variable).Local == 1;
                    case RobSymbolType.Persistent:
                        return (_robSymbolDynamic as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.Persistent).Local == 1;
                    default:
                        return false;
                }
			}
		}

		/// <summary> Liefert eine Konstante ob die Persistente-Variable ist ein Array.</summary>
		public bool IsArray
		{
			get
			{
                // A positive NDim marks an array; other kinds report false.
                switch (_robSymbolDynamic.Type)
                {
                    case RobSymbolType.Constant:
                        return (_robSymbolDynamic as Constant).NDim > 0;
                    case RobSymbolType.Variable:
                        return (_robSymbolDynamic as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.Variable).NDim > 0;
                    case RobSymbolType.Persistent:
                        return (_robSymbolDynamic as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.Persistent).NDim > 0;
                    default:
                        return false;
                }
			}
		}

		/// <summary> Liefert die Dimension des Array, falls die Persistente-Variable ein Array ist.</summary>
		public int[] Dimensions
		{
			get
			{
                // Returns the symbol's own Dim array; null for kinds other than constant, variable
                // or persistent.
                switch (_robSymbolDynamic.Type)
                {
                    case RobSymbolType.Constant:
                        return (_robSymbolDynamic as Constant).Dim;
                    case RobSymbolType.Variable:
                        return (_robSymbolDynamic as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.Variable).Dim;
                    case RobSymbolType.Persistent:
                        return (_robSymbolDynamic as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.Persistent).Dim;
                    default:
                        return null;
                }
			}
		}

		#endregion

		#region IComparable Member
		/// <summary>
		/// Orders by lower-cased name through the shared comparer; an object that is not a Variable
		/// compares as equal (0).
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			if (!(obj is Variable))
				return 0;

			Variable other = obj as Variable;
			return Compare.Comparer.Compare(Name.ToLower(), other.Name.ToLower());
		}

		#endregion

		#region Public Methods


		/// <summary>
		/// Equals and GetHashCode both ignore case on Name so they stay consistent: "Reg1" and
		/// "REG1" are equal and hash alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is Variable))
				return false;

			Variable other = obj as Variable;
			return Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
		}

		public override string ToString()
		{
			return Name;
        }

        /// <summary>
        /// The caller's array is cloned before each entry is shifted to one-based, so it is left
        /// unchanged; [0,2] becomes {1,3}.
        /// </summary>
        public Variable this[int[] index]
        {
            get
            {
                int[] arIndices = (int[])index.Clone();
                for (int i = 0; i < arIndices.Length; i++)
                    arIndices[i]++; // all arrays start in index 1
                return new VariableArrayItem(this, m_Task, arIndices);
            }
        }

        /// <summary>
        /// Shifts the single index to one-based: this[0] addresses element {1}.
        /// </summary>
        public Variable this[int index]
        {
            get
            {
                int[] arIndices = new int[1];
                arIndices[0] = index + 1; // all arrays start in index 1
                return new VariableArrayItem(this, m_Task, arIndices);
            }
        }

		#endregion


        /// <summary>
        /// A positive ReadOnly flag on a variable or persistent symbol counts as read-only;
        /// constants and other kinds report false.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if (RobSymbol.Type == RobSymbolType.Variable) 
                {
                    return (RobSymbol as Robotics.Paint.Controller.IRC5.Rapid.Internal.Variable).ReadOnly > 0;
                }
                if (RobSymbol.Type == RobSymbolType.Persistent)
                {
                    return (RobSymbol as Robotics.Paint.Controller.IRC5.Rapid.Internal.Persistent).ReadOnly > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Trims the slashes from the symbol URL and splits it on '/'; only a four-segment path
        /// yields a module, taken from the third segment ("a/b/c/d" gives "c"), and any other depth
        /// gives an empty string.
        /// </summary>
        public string Module
        {
            get
            {
                string strURL = this._robSymbolDynamic.Url.Trim(new char[] { '/' });
                string[] arStr = strURL.Split(new char[] { '/' });
                if (arStr.Length != 4)
                    return string.Empty;
                else
                    return arStr[2];
            }
        }

        /// <summary>
        /// Only a five-segment symbol path gives a name from the path (its third segment); any
        /// other depth falls back to the owning task's name, or an empty string when there is no
        /// task.
        /// </summary>
        public string Task
        {
            get
            {
                string strURL = this._robSymbolDynamic.Url.Trim(new char[] { '/' });
                string[] arStr = strURL.Split(new char[] { '/' });
                if (arStr.Length != 5)
                    return m_Task != null? m_Task.Name : string.Empty;
                else
                    return arStr[2];
            }
        }

        #region static methods

        /// <summary>
        /// Wraps the given variable in a RecordVariable bound to the given Rapid instance.
        /// </summary>
        public static RecordVariable AsRecord(Rapid rapid, Variable variable)
        {
            return new RecordVariable(rapid, variable);
        }

        #endregion

        /// <summary>
        /// Get the symbol declaration for this variable.
        /// </summary>
        /// <returns>The symbol declaration for this variable.</returns>
        public SymbolDecl GetSymbolDecl()
        {
            // Asks for "SymbolDecl" on the module URL (RCP URL, RAPID, task, module), passing the
            // symbol URL without its leading slash; a return code other than OK is logged and
            // gives an empty SymbolDecl, and otherwise the reply is split on spaces into its
            // fields.
            string strSymbolDecl;

            //  Construct the URL for which the request is to be made.
            StringBuilder urlBuilder = new StringBuilder();

            urlBuilder.Append("/" + RCP.Url);
            urlBuilder.Append("/" + "RAPID/");
            urlBuilder.Append(Task);
            urlBuilder.Append("/" + Module);

            string resUrl = this._robSymbolDynamic.Url;
            if (resUrl.StartsWith("/"))
                resUrl = resUrl.Substring(1);

            //  Send the request and wait for the response.
            uint retCode = RCP.Get(urlBuilder.ToString(), "SymbolDecl", resUrl, out strSymbolDecl);
            if (retCode != RobReturnCodes.SYS_CTRL_S_OK)
            {
                Log.Msg(Log.Severity.Error, this.GetType().ToString() + "GetSymbolDecl:: ReturnCode=" + retCode.ToString());
                return new SymbolDecl();
            }

            string[] arSym = strSymbolDecl.Split(new char[] {' '});
            return new SymbolDecl(arSym);
        }


        /// <summary>
        /// Underlying symbol descriptor; the ReadOnly property reads its flags through this.
        /// </summary>
        public RobSymbolBase RobSymbol
        {
            get
            {
                return _robSymbolDynamic;
            }
        }


	}
	#endregion
}
