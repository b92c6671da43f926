using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    /// <summary>
    /// Lock state of the safety configuration. LockDate stays DateTime.MinValue when the reply
    /// carries no lock date.
    /// </summary>
    public class RobScorchConfigLockInfo
    {
        public bool IsLocked { get; private set; }

        public DateTime LockDate { get; private set; }

        public string LockedBy { get; private set; }

        internal void SetIsLocked(bool value)
        {
            IsLocked = value;
        }

        internal void SetLockDate(DateTime value)
        {
            LockDate = value;
        }

        internal void SetLockedBy(string value)
        {
            LockedBy = value;
        }
    }
}
