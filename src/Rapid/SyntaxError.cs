namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    using System;
    using System.Text;

    /// <summary>
    ///     Represents a syntax error found when loading a module to a task.
    /// </summary>
    public class SyntaxError
    {
        Task m_Task;
        string m_Module;
        TextPosition m_Position;
        EventLog.MessageData m_Message;

        /// <summary>
        ///     The task in which the syntax error was foond.
        /// </summary>
        public string Task
        {
            get { return m_Task.Name; }
        }

        /// <summary>
        ///     The module in which the syntax error was foond.
        /// </summary>
        public string Module
        {
            get { return m_Module; }
        }

        /// <summary>
        ///     The position in the loaded module of the syntax error.
        /// </summary>
        public TextPosition Position
        {
            get { return m_Position; }
        }

        /// <summary>
        ///     The ID of the syntax error.
        /// </summary>
        public int ID
        {
            get { return m_Message.Number; }
        }

        /// <summary>
        ///     A descriptive message of the syntax error.
        /// </summary>
        public string Message
        {
            get
            {
                // The text is looked up through the task's controller event log on every read.
                // Only the message data is kept here.
                return m_Task.Rapid.Controller.EventLog.Registry.GetDescription(m_Message);
            }
        }

        internal SyntaxError(Task task, string module, TextPosition position, EventLog.MessageData message)
        {
            m_Task = task;
            m_Module = module;
            m_Position = position;
            m_Message = message;
        }

        /// <summary>
        ///     Returns a formated message of the syntax error.
        /// </summary>
        public override string ToString()
        {
            // Builds "Task/Module(line,column): title : description", with title and description
            // taken from the event log registry.
            StringBuilder sb = new StringBuilder();
            sb.Append(Task);
            sb.Append('/');
            sb.Append(Module);
            sb.Append('(');
            sb.Append(m_Position.Line + 1);
            sb.Append(',');
            sb.Append(m_Position.Column + 1);
            sb.Append("): ");
            sb.Append(m_Task.Rapid.Controller.EventLog.Registry.GetTitle(m_Message));
            sb.Append(" : ");
            sb.Append(m_Task.Rapid.Controller.EventLog.Registry.GetDescription(m_Message));
            // Removes <br/> tags from the registry text without putting any separator in their
            // place.
            return sb.ToString().Replace("<br/>", "");
        }
    }
}
