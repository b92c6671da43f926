using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    /// <summary>
    /// Groups the parsed parts of a safety configuration. When UnpackSafetyConfigurationInfo builds
    /// it, all five parts are non-null even if the reply omitted their fields. Members that were
    /// not supplied keep their defaults.
    /// </summary>
    public class RobScorchConfigInfo
    {
        public RobScorchConfigVersion ConfigVersion { get; private set; }

        public RobScorchConfigLockInfo LockInfo { get; private set; }

        public RobScorchConfigValidationInfo ValidationInfo { get; private set; }

        public RobScorchConfigCreationInfo CreationInfo { get; private set; }

        public RobScorchChecksum Checksum { get; private set; }

        internal void SetConfigVersion(RobScorchConfigVersion value)
        {
            ConfigVersion = value;
        }

        internal void SetLockInfo(RobScorchConfigLockInfo value)
        {
            LockInfo = value;
        }

        internal void SetValidationInfo(RobScorchConfigValidationInfo value)
        {
            ValidationInfo = value;
        }

        internal void SetCreationInfo(RobScorchConfigCreationInfo value)
        {
            CreationInfo = value;
        }

        internal void SetChecksum(RobScorchChecksum value)
        {
            Checksum = value;
        }
    }
}
