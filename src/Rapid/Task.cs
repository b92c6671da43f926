namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    using System;
    using System.Collections.Generic;
    using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

    /// <summary>
    /// A RAPID task of the controller, e.g. T_ROB1.
    /// </summary>
    public class Task : RobotClient
    {
        private Rapid _rapid;
        private string _name;
        private bool? _motion;
        private List<Module> _lstModules = new List<Module>();
        private Handler<Task, RobotEventData> _taskChanged;
        private RobEventSubscription _taskSubscription;
        private ProgramPointer _programPointer;
        private MotionPointer _motionPointer;

        /// <summary>
        /// The task URL is the RAPID URL plus "/" and the task name.
        /// </summary>
        internal Task(string name, Rapid rapid, RobotCommunicationProtocol rcp)
            : base(rapid.Url + "/" + name, rcp)
        {
            this._name = name;
            this._rapid = rapid;
        }

        public string Name
        {
            get { return this._name; }
        }

        public Rapid Rapid
        {
            get { return this._rapid; }
        }

        public ProgramPointer ProgramPointer
        {
            // Created on first access and reused after that.
            get { return this._programPointer ?? (this._programPointer = new ProgramPointer(this)); }
        }

        public MotionPointer MotionPointer
        {
            get { return this._motionPointer ?? (this._motionPointer = new MotionPointer(this)); }
        }

        internal FileSystemHelper FileSystem
        {
            get { return this._rapid.FileSystem; }
        }

        /// <summary>
        /// Whether the task controls motion (SYS CAB_TASKS -MotionTask).
        /// </summary>
        public bool Motion
        {
            get
            {
                // The result is cached after the first lookup, so later configuration changes are
                // not seen. If several CAB_TASKS entries match the name, the last one decides. No
                // match gives false.
                if (this._motion == null)
                {
                    this._motion = false;
                    foreach (Configuration.Attribute attribute in this._rapid.Controller.Configuration.GetDomain("SYS").GetType("CAB_TASKS").Attributes)
                    {
                        if (this._name.Equals(attribute.GetCachedValue("Name"), StringComparison.OrdinalIgnoreCase))
                            this._motion = attribute.HasEntry("MotionTask");
                    }
                }
                return this._motion.Value;
            }
        }

        /// <summary>
        /// The modules of the task.
        /// </summary>
        public IList<Module> Modules
        {
            get
            {
                // The lock keeps concurrent callers from loading the list twice. The list loads
                // only while it is empty, so a task with no modules asks the controller again on
                // every access.
                lock (this._lstModules)
                {
                    if (this._lstModules.Count == 0)
                    {
                        foreach (string s in RCP.GetChildren(this.Url))
                        {
                            string[] parts = s.Split(';');
                            // A child entry "name;SYS" is a system module. Anything else,
                            // including no second part, is a program module.
                            this._lstModules.Add(new Module(parts[0], parts.Length > 1 && parts[1] == "SYS" ? ModuleType.System : ModuleType.Program, this, RCP));
                        }
                    }
                    // A read-only wrapper over the cached list, not a copy.
                    return this._lstModules.AsReadOnly();
                }
            }
        }

        public Module GetModule(string name)
        {
            foreach (Module module in this.Modules)
            {
                // The name is matched ignoring case, the first match wins, and null means no
                // module has that name.
                if (module.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return module;
            }
            return null;
        }

        /// <summary>
        /// The instruction types that the task's modules declare.
        /// </summary>
        public InstructionType[] GetInstructionTypes()
        {
            List<InstructionType> types = new List<InstructionType>();
            // The symbol type filter asks only for routine symbols.
            foreach (Internal.RobSymbolBase symbol in Internal.RobSymbolHelper.SearchSymbolsBody(RCP, this.Url, "-Output 15 -SymTyp " + (int)SymbolType.Routine))
                types.Add(new InstructionType(this._rapid, symbol));
            return types.ToArray();
        }

        /// <summary>
        /// Gets a data declared in one of the task's modules, or null.
        /// </summary>
        public Variable GetVariable(string name)
        {
            // The symbol is looked up under the task URL plus "/" and the name. Null means the
            // controller reported no such symbol.
            Internal.RobSymbolBase symbol = Internal.RobSymbolHelper.GetSymbolProperties(RCP, this.Url, this.Url + "/" + name);
            return symbol == null ? null : new Variable(this, symbol);
        }

        /// <summary>
        /// The pick list of a head "Name#index".
        /// </summary>
        public PickList GetPickList(string head)
        {
            return new PickList(this, head);
        }

        /// <summary>
        /// The task's service routines.
        /// </summary>
        public ServiceRoutine[] GetServiceRoutines()
        {
            return Array.ConvertAll(RCP.GetArray(this.Url, "ServiceRoutines"), s => new ServiceRoutine(s));
        }

        /// <summary>
        /// Raised when a module of the task changes.
        /// </summary>
        internal event Handler<Task, RobotEventData> TaskChanged
        {
            add
            {
                lock (this)
                {
                    // Only the first handler subscribes on the controller, so there is at most one
                    // subscription per task however many handlers attach.
                    if (this._taskChanged == null)
                    {
                        this._taskSubscription = new RobEventSubscription(this.Url, "TaskChanged", "", new RobotEventHandler(OnTaskChanged));
                        RCP.Subscribe(this._taskSubscription);
                    }
                    this._taskChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this._taskChanged -= value;
                    // The subscription is dropped only once the last handler is gone.
                    if (this._taskChanged == null && this._taskSubscription != null)
                    {
                        RCP.Unsubscribe(this._taskSubscription);
                        this._taskSubscription = null;
                    }
                }
            }
        }

        private void OnTaskChanged(RobotEventData data)
        {
            // Copying to a local means a handler removed on another thread cannot leave a null
            // between the check and the call.
            Handler<Task, RobotEventData> handler = this._taskChanged;
            if (handler != null)
                handler(this, data);
        }

        public override string ToString()
        {
            return this._name;
        }
    }
}
