namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
    /// <summary>
    /// Contains information about the state of a Call Back Condition.
    /// </summary>
    public class CBCState
    {
        /// <summary>
        /// Gets the next Call Back Condition in the queue/list of CBCs.
        /// </summary>
        /// <value>Next CBC in line</value>
        public int NextCBC { get; private set; }

        /// <summary>
        /// Gets the test result of the condition, whether it is a global stop condition, a global warning condition or nothing on the current point is specified.
        /// </summary>
        /// <value>Result of test of the specidied CBC</value>
        public CBCTestResult TestResult { get; private set; }

        /// <summary>
        /// Gets the status of the Call Back Condition - if it has been Fired or if it Ignored this value.
        /// </summary>
        /// <value>CBC Status</value>
        public CBCStatus Status { get; private set; }

        /// <summary>
        /// Initializes a new instance of CBCState
        /// </summary>
        /// <param name="nextCBC">Next CBC in queue</param>
        /// <param name="testResult">CBC Test result</param>
        /// <param name="status">CBC Status</param>
        public CBCState(int nextCBC, CBCTestResult testResult, CBCStatus status)
        {
            // The setters are private and only this constructor assigns them, so a CBCState never
            // changes after it is built. nextCBC has no range check, and neither enum argument is
            // checked against its defined members.
            this.NextCBC = nextCBC;
            this.TestResult = testResult;
            this.Status = status;
        }
    }
}
