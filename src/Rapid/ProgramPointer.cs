/*
 * Tracks and moves the program pointer of a RAPID task. Position data of type PP is either polled
 * with a PPPosition Get or pushed by a subscription that exists while at least one Changed handler
 * is attached, and during that time UpdateData skips polling. A failed poll clears PositionData,
 * and each getter maps null data to an empty string, TextRange.Default or RobExecutionType.None.
 * The Set and SetUrl overloads build an option string made of an execution level letter plus
 * either a position and module, a routine, or a routine URL, send it to the controller as a PP Set
 * and return the controller's code.
 */
using System;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// The rob's current execution position.
    /// </summary>
    public class ProgramPointer : ExecutionPointer
    {
        /// <summary>
        /// Protected, so subclasses can reach the handler list; the public Changed event adds and
        /// removes through it.
        /// </summary>
        protected event Handler<ExecutionPointer> m_Changed;
        /// <summary>
        /// Non-null only while the controller subscription is open; UpdateData checks it to decide
        /// whether to poll.
        /// </summary>
        private RobEventSubscription m_robEventSubscription;
        public override event Handler<ExecutionPointer> Changed
        {
            add
            {
                // Only the first handler opens the subscription; later handlers just join the
                // delegate.
                if (m_Changed == null || m_Changed.GetInvocationList().Length < 1)
                {
                    try
                    {
                        m_Changed += value;
                        // The subscription field is still null here, so UpdateData polls once and
                        // seeds PositionData before events arrive.
                        UpdateData();
                        // Passes 0u as the last argument, where the motion pointer passes 1000u.
                        m_robEventSubscription = new RobEventSubscription(Url, "PPPosition", "-PPType PP -ExLev Current -Subscribe", new RobotEventHandler(RobotEventHandler), 0u);
                        // If the controller refuses, the handler is taken back out, so the next
                        // add retries the whole setup.
                        if (!RCP.Subscribe(m_robEventSubscription))
                        {
                            m_robEventSubscription = null;
                            m_Changed -= value;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                        m_robEventSubscription = null;
                        m_Changed -= value;
                    }
                }
                else
                {
                    m_Changed += value;
                }
            }
            remove
            {
                m_Changed -= value;
                // Once no handlers remain the subscription is dropped and the getters go back to
                // polling.
                if (m_Changed == null || m_Changed.GetInvocationList().Length < 1)
                {
                    if (m_robEventSubscription != null)
                    {
                        RCP.Unsubscribe(m_robEventSubscription);
                    }
                    m_robEventSubscription = null;
                }
            }
        }

        /// <summary>
        /// Releases a subscription still open at collection; exceptions are swallowed because one
        /// escaping a finalizer would end the process.
        /// </summary>
        ~ProgramPointer()
        {
            try
            {
                if (m_robEventSubscription != null)
                {
                    RCP.Unsubscribe(m_robEventSubscription);
                }
                m_robEventSubscription = null;
            }
            catch { }
        }

        /// <summary>
        /// Stores the pushed data first, then calls each handler inside its own try, so a throwing
        /// handler is logged and the rest still run. If unpacking throws, the outer catch logs it,
        /// no handler is called and PositionData keeps its old value.
        /// </summary>
        protected void RobotEventHandler(RobotEventData msg)
        {
            if (msg != null)
            {
                try
                {
                    PositionData = UnpackPPPositionData(msg.Data);
                    if (m_Changed != null)
                    {
                        foreach (var handler in m_Changed.GetInvocationList())
                        {
                            try
                            {
                                (handler as Handler<ExecutionPointer>).Invoke(this);
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(ex);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }


        internal ProgramPointer(Task task)
            : base(task)
        {
            this.PositionData = new ExecutionPointer.PPPositionData();
        }
        internal void UpdateData()
        {

            if (m_robEventSubscription == null)
            {
                String data = String.Empty;
                UInt32 rc = default;
                try
                {
                    rc = RCP.Get(Url, "PPPosition", "-PPType PP -ExLev Current", out data);

                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                // Any return code other than OK sets PositionData to null, so the getters report
                // empty values instead of stale ones.
                if (rc == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    PositionData = UnpackPPPositionData(data);
                }
                else
                {
                    PositionData = null;
                }
            }
        }

        public override string Routine
        {
            get
            {
                try
                {
                    // Polls first when not subscribed; a null result from a failed poll yields an
                    // empty string.
                    UpdateData();
                    if (PositionData == null)
                    {
                        return String.Empty;
                    }
                    else
                        return PositionData.Routine;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return "";
            }
        }


        public override string Module
        {
            get
            {
                try
                {
                    UpdateData();
                    if (PositionData == null)
                    {
                        return String.Empty;
                    }
                    else
                        return PositionData.Module;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return "";
            }
        }


        public override TextRange Range
        {
            get
            {
                UpdateData();
                if (PositionData == null)
                {
                    // Null data, for example after a failed poll, gives TextRange.Default.
                    return TextRange.Default;
                }
                else
                {
                    return PositionData.Range;
                }
            }
        }


        public override RobExecutionType Type
        {
            get
            {
                UpdateData();
                if (PositionData == null)
                {
                    // Null data gives RobExecutionType.None; otherwise the raw ExecType is cast to
                    // the enum.
                    return RobExecutionType.None;
                }
                else
                {
                    return (RobExecutionType)PositionData.ExecType;
                }
            }
        }



        /// <summary>
        /// Set the execution pointer to the position in the given module.
        /// </summary>
        /// <param name="module">Module name</param>
        /// <param name="position">Position data (TextPosition)</param>
        /// <returns>ERR_OK or other ErrorId if failed.</returns>
        public UInt32 Set(string module, TextPosition position)
        {
            // Passes RobExecutionLevel.None, which ToExLev turns into 'C', while the routine and
            // URL overloads default to Normal ('N').
            return Set(module, position, RobExecutionLevel.None);
        }

        /// <summary>
        /// Set the execution pointer to the position in the given module.
        /// </summary>
        /// <param name="module">Module name</param>
        /// <param name="position">Position data (TextPosition)</param>
        /// <param name="exLev">Execution level</param>
        /// <returns>ERR_OK or other ErrorId if failed.</returns>
        public UInt32 Set(string module, TextPosition position, RobExecutionLevel exLev)
        {
            // For level Trap, position p and module "MainModule" this builds "-ExLev T -Pos "
            // followed by p.ToString(), then " -Module MainModule".
            StringBuilder buf = new StringBuilder();
            buf.Append("-ExLev ");
            buf.Append(ToExLev(exLev));
            buf.Append(" ");
            buf.Append("-Pos ");
            buf.Append(position.ToString());
            buf.Append(" -Module ");
            buf.Append(module);
            // The reply data is discarded; only the return code reaches the caller.
            var data = String.Empty;
            return RCP.Set(Url, "PP", buf.ToString(), out data);
        }

        /// <summary>
        /// Set the execution pointer to the beginning of a rapid routine.
        /// </summary>
        /// <param name="routine">Rapid routine name</param>
        /// <returns>ERR_OK or other ErrorId if failed.</returns>
        public UInt32 Set(string routine)
        {
            return Set(routine, RobExecutionLevel.Normal);
        }

        /// <summary>
        /// Set the execution pointer to the beginning of a rapid routine.
        /// </summary>
        /// <param name="routine">Rapid routine name</param>
        /// <param name="exLev">Execution level</param>
        /// <returns>ERR_OK or other ErrorId if failed.</returns>
        public UInt32 Set(string routine, RobExecutionLevel exLev)
        {
            // For routine "main" at level Normal the option string is "-ExLev N -Routine main".
            StringBuilder buf = new StringBuilder();
            buf.Append("-ExLev ");
            buf.Append(ToExLev(exLev));
            buf.Append(" ");
            buf.Append("-Routine ");
            buf.Append(routine);
            var data = String.Empty;
            return RCP.Set(Url, "PP", buf.ToString(), out data);
        }

        /// <summary>
        /// Switch program layer
        /// </summary>
        /// <param name="url">Module or routine url working path</param>
        /// <returns>ERR_OK or other ErrorId if failed.</returns>
        public UInt32 SetUrl(string url)
        {
            return SetUrl(url, RobExecutionLevel.Normal);
        }

        /// <summary>
        /// Switch program layer
        /// </summary>
        /// <param name="url">Module or routine url working path</param>
        /// <param name="exLev">Execution level</param>
        /// <returns>ERR_OK or other ErrorId if failed.</returns>
        public UInt32 SetUrl(string url, RobExecutionLevel exLev)
        {
            // Same shape as the routine overload but with the -RoutineURL option, for example
            // "-ExLev N -RoutineURL " followed by the url.
            StringBuilder buf = new StringBuilder();
            buf.Append("-ExLev ");
            buf.Append(ToExLev(exLev));
            buf.Append(" ");
            buf.Append("-RoutineURL ");
            buf.Append(url);
            var data = String.Empty;
            return RCP.Set(Url, "PP", buf.ToString(), out data);
        }

        /// <summary>
        /// Maps the level to its one-letter option; every value other than Normal, Trap and User,
        /// None included, becomes 'C'.
        /// </summary>
        private char ToExLev(RobExecutionLevel exLev)
        {
            switch (exLev)
            {
                case RobExecutionLevel.Normal:
                    return 'N';
                case RobExecutionLevel.Trap:
                    return 'T';
                case RobExecutionLevel.User:
                    return 'U';
                default:
                    return 'C';
            }
        }


    }
}
