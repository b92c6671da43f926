/*
 * Tracks the motion pointer of a RAPID task on the controller, reading its PPPosition data of type
 * MotionPP either on demand or from a controller event subscription. The subscription opens when
 * the first Changed handler is added and closes when the last one is removed or the object is
 * finalized. While it is open, UpdateData skips the polling Get, so Routine, Module, Range and
 * Type return the data last pushed through RobotEventHandler. Without it, each property getter
 * polls the controller first.
 */
using System;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Logging;


namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    public class MotionPointer : ExecutionPointer
    {
        protected int m_nOldLine = -1;
        /// <summary>
        /// Non-null only while a controller subscription is open; UpdateData checks it to decide
        /// whether to poll.
        /// </summary>
        private RobEventSubscription m_robEventSubscription;

        #region events

        private event Handler<ExecutionPointer> m_Changed;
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
                        // seeds PositionData with the current position before events arrive.
                        UpdateData();
                        m_robEventSubscription = new RobEventSubscription(Url, "PPPosition", "-PPType MotionPP -ExLev Current -Subscribe", new RobotEventHandler(RobotEventHandler), 1000u);
                        // If the controller refuses the subscription, the handler is removed
                        // again, so the next add starts over from the first-handler branch.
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
                // Once no handlers remain the subscription is dropped, which sends the property
                // getters back to polling.
                if (m_Changed == null || m_Changed.GetInvocationList().Length < 1)
                {
                    if (m_robEventSubscription != null)
                    {
                        RCP.Unsubscribe(m_robEventSubscription);
                    }
                    this.m_robEventSubscription = null;
                }
            }
        }

        /// <summary>
        /// Releases a subscription still open when the object is collected; exceptions are
        /// swallowed because one escaping a finalizer would end the process.
        /// </summary>
        ~MotionPointer()
        {
            try
            {
                if (m_robEventSubscription != null)
                {
                    RCP.Unsubscribe(m_robEventSubscription);
                }
                this.m_robEventSubscription = null;
            }
            catch { }
        }
        /// <summary>
        /// Called for each pushed position: the data is stored before the handlers run, so they
        /// read the new PositionData. An exception from unpacking or from any handler is logged,
        /// and a throwing handler stops the ones after it.
        /// </summary>
        private void RobotEventHandler(RobotEventData msg)
        {

            if (msg != null)
            {
                try
                {
                    PositionData = UnpackPPPositionData(msg.Data);
                    this.m_Changed?.Invoke(this);

                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }
        #endregion

        internal MotionPointer(Task task)
            : base(task)
        {
            this.PositionData = new ExecutionPointer.PPPositionData();
        }

        internal void UpdateData()
        {
            if (m_robEventSubscription == null)
            {
                string data = String.Empty;
                UInt32 rc = default;
                try
                {
                    rc = RCP.Get(Url, "PPPosition", "-PPType MotionPP -ExLev Current", out data);

                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                // A failed Get leaves the previous PositionData in place rather than clearing it.
                if (rc == RobReturnCodes.SYS_CTRL_S_OK)
                {
                    PositionData = UnpackPPPositionData(data);
                }
            }
        }


        public override string Routine
        {
            get
            {
                try
                {
                    // Each read may cost a controller round trip when no subscription is open.
                    UpdateData();
                    if (PositionData == null)
                    {
                        return string.Empty;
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
                        return string.Empty;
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
                    // Null data gives an all-zero range.
                    return new TextRange(0, 0, 0, 0);
                }
                else
                    return PositionData.Range;
            }
        }


        public override RobExecutionType Type
        {
            get
            {
                UpdateData();
                return (RobExecutionType)PositionData.ExecType;
            }
        }


    }
}
