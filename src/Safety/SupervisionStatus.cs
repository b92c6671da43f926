namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    /// <summary>
    /// The supervision status of a drive module's safety violation.
    /// </summary>
    public class SupervisionStatus
    {
        public short Drive { get; private set; }
        /// <summary>
        /// False only when the controller reported "-isunsync 1"; any other value counts as
        /// synchronized.
        /// </summary>
        public bool IsSynchronized { get; private set; }
        /// <summary>
        /// Filled from the "-vnumber" field of the violation reply, while StTypeID comes from
        /// "-instanceid".
        /// </summary>
        public int InstanceId { get; private set; }
        /// <summary>
        /// May be negative, because the parser accepts a leading minus sign for the tool field.
        /// </summary>
        public short Tool { get; private set; }
        public bool[] AreJointsViolated { get; private set; }
        public bool[] IsToolPositionViolated { get; private set; }
        public bool[] IsToolPositionWarning { get; private set; }
        public bool[] IsToolSpeedViolated { get; private set; }
        public bool[] IsToolSpeedWarning { get; private set; }
        public bool[] IsAxisRangeViolated { get; private set; }
        public bool[] IsAxisRangeWarning { get; private set; }
        public RobScorchViolationType ViolationType { get; private set; }
        public int StTypeID { get; private set; }
        public bool[] Stops { get; private set; }
        public double[] SpeedLimits { get; private set; }
        public double[] SpeedRestrictions { get; private set; }
        public double[] ControllerTCPSpeed { get; private set; }
        public double[] FtCorrectionSpeed { get; private set; }
        public double[] FrameAngularSpeed { get; private set; }

        /// <summary>
        /// Leaves every array null and every number zero. The unpacker returns this when the
        /// controller reply does not match its pattern.
        /// </summary>
        public SupervisionStatus()
        {
        }

        /// <summary>
        /// The arrays are stored by reference, not copied, so the caller and this instance share
        /// them.
        /// </summary>
        public SupervisionStatus(short drive, bool isSynchronized, int instanceId, short tool, bool[] areJointsViolated,
            bool[] isToolPositionViolated, bool[] isToolPositionWarning, bool[] isToolSpeedViolated, bool[] isToolSpeedWarning,
            bool[] isAxisRangeViolated, bool[] isAxisRangeWarning, RobScorchViolationType violationType, int stTypeID, bool[] stops,
            double[] speedLimits, double[] speedRestrictions, double[] controllerTCPSpeed, double[] ftCorrectionSpeed, double[] frameAngularSpeed)
        {
            Drive = drive;
            IsSynchronized = isSynchronized;
            InstanceId = instanceId;
            Tool = tool;
            AreJointsViolated = areJointsViolated;
            IsToolPositionViolated = isToolPositionViolated;
            IsToolPositionWarning = isToolPositionWarning;
            IsToolSpeedViolated = isToolSpeedViolated;
            IsToolSpeedWarning = isToolSpeedWarning;
            IsAxisRangeViolated = isAxisRangeViolated;
            IsAxisRangeWarning = isAxisRangeWarning;
            ViolationType = violationType;
            StTypeID = stTypeID;
            Stops = stops;
            SpeedLimits = speedLimits;
            SpeedRestrictions = speedRestrictions;
            ControllerTCPSpeed = controllerTCPSpeed;
            FtCorrectionSpeed = ftCorrectionSpeed;
            FrameAngularSpeed = frameAngularSpeed;
        }
    }
}
