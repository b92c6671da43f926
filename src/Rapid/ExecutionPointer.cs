#region Using Directives
using System;
using System.Text;
using System.Text.RegularExpressions;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

#endregion

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  /// <summary>
  /// (PUBLISH=CONTROLLER.IRC5.RAPID.EXECUTIONPOINTER)
  /// Summary:    Access to the position of the execution point for a task.
  /// </summary>
  public abstract class ExecutionPointer : RobotClient
    {
        #region Public events

        /// <summary>
        /// (USE)
        /// Summary:    Raised when the execution pointer changes.
        /// </summary>
        public abstract event Handler<ExecutionPointer> Changed;

        #endregion

        #region Private classes

        /// <summary>
        /// (IGNORE)
        /// Summary:    Methods and properties associated with the position of the execution point for a task.
        /// </summary>
        protected class PPPositionData
        {
            public TextRange Range;
            public string Module;
            public string Routine;
            /// <summary>
            /// Holds the digits only, since the sign is outside the capture group. "-CC -3" gives
            /// 3.
            /// </summary>
            public long CC;

            #region ExecType anomaly in PPPositionData: String vs Int

            // ExecType on PPPositionData is a number. When no ExecType is given,
            // an ExecType of 0 is used, which is the ExecType of rapid execution.
            public int ExecType;

            #endregion
        }

        #endregion

        #region Protected internal

        /// <summary>
        /// Null until a subclass stores parsed data. ToString relies on that to fall back to the
        /// base text.
        /// </summary>
        protected PPPositionData PositionData;

        internal ExecutionPointer(RobotClient robotClient) : base(robotClient.Url, robotClient.RCP)
        {

        }

        /// <summary>
        /// (IGNORE)
        /// Summary:    Unpacks the position data of the execution pointer.
        /// </summary>
        /// <param name="strData">
        /// The parameter (strData) is of type String
        /// </param>
        /// <returns>
        /// Returns:    The unpacked position data, or null if the data could not be parsed.
        /// </returns>
        protected PPPositionData UnpackPPPositionData(string strData)
        {
            PPPositionData ppData = new PPPositionData();

            // For example, "-BegPos 12,3 -EndPos 12,20 -Module M -Routine main -CC +1 -ExecType 2"
            // gives range (12,3)-(12,20), module M, routine main, CC 1 and ExecType 2. The match
            // is not anchored, so text before or after is allowed.
            Match match = Regex.Match(strData, "-BegPos (?<BeginLine>\\d+),(?<BeginColumn>\\d+) -EndPos (?<EndLine>\\d+),(?<EndColumn>\\d+) -Module (?<Module>\\w+)? -Routine (?<Routine>\\w+)? -CC [+-](?<CC>\\d+)( -ExecType )?(?<ExecType>\\d+)?");

            if (!match.Success)
                return null;

            // A digit run too large for Int32 makes Parse throw an OverflowException rather than
            // returning null.
            ppData.Range = new TextRange(
                                      new TextPosition(
                                          Int32.Parse(match.Groups["BeginLine"].Value),
                                          Int32.Parse(match.Groups["BeginColumn"].Value)),
                                          new TextPosition(
                                             Int32.Parse(match.Groups["EndLine"].Value),
                                             Int32.Parse(match.Groups["EndColumn"].Value)
                                      ));

            // Module and Routine are optional in the pattern. An unmatched group gives an empty
            // string, not null.
            ppData.Module = match.Groups["Module"].Value;
            ppData.Routine = match.Groups["Routine"].Value;
            ppData.CC = Int64.Parse(match.Groups["CC"].Value);

            #region ExecType anomaly in PPPositionData: String v
            // ExecType is optional. When it is absent, 0 is stored.
            if (match.Groups["ExecType"].Success)
                ppData.ExecType = Int32.Parse(match.Groups["ExecType"].Value);
            else
                ppData.ExecType = 0;
            #endregion
            return ppData;
        }

        #endregion
        #region Public properties

        /// <summary>
        /// (USE)
        /// Summary:    Name of the module where the arrow is located.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Module string.
        /// </returns>
        public abstract string Module
        {
            get;
        }

        /// <summary>
        /// (USE)
        /// Summary:    Name of the routine where the arrow is located.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Routine string.
        /// </returns>
        public abstract string Routine
        {
            get;
        }

        /// <summary>
        /// (USE)
        /// Summary:    Range of the selected text (starting line/terminating line)
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current Range.
        /// </returns>
        public abstract TextRange Range
        {
            get;
        }

        #region ExecType anomaly in PPPositionData:  ExecutionPointer class should refer to Int from getExecutionPoint

        /// <summary>
        /// (USE)
        /// Summary:    The execution type of the execution pointer.
        /// </summary>
        /// <returns>
        /// Returns:    The value from the current execution type.
        /// </returns>
        public abstract RobExecutionType Type
        {
            get;
        }
        #endregion

        #endregion

        #region Public method overload list

        /// <summary>
        /// (OVERRIDE)
        /// Summary:    Prints this object
        /// </summary>
        /// <returns>
        /// Returns:    A string describing this object.
        /// </returns>
        public override string ToString()
        {
            StringBuilder res = new StringBuilder();

            if (PositionData == null)
                return base.ToString();

            // The result looks like EP(module,range). Module and Range come from the subclass, not
            // directly from PositionData.
            res.Append("EP(");
            res.Append(Module);
            res.Append(",");
            res.Append(Range.ToString());
            res.Append(")");

            return res.ToString();
        }

    #endregion
  }
}
