using System;
using DRAVEVIO.Robotics.Paint.Convert;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion
{
    /// <summary>
    /// This class represents a robtarget joint, the returned object family from a DataWriteItem of a RobTarget joint.
    /// </summary>
    public class RobTypeJoint
    {
        /// <summary>
        /// Returns the state of a RobtypeJoint
        /// </summary>
        public JointState JointState { get; private set; }

        /// <summary>
        /// Returns the <see cref="System.Double"/> value from the robjoint object.
        /// </summary>
        public Double Value { get; private set; }

        /// <summary>
        /// Sets up the RobTypeJoint.
        /// </summary>
        public RobTypeJoint(string value)
        {
            // Expects "number,state", e.g. "12.5,Rot" gives Value 12.5 with Revolution. A null
            // value throws here, and a decimal comma ("12,5,Rot") makes three parts and fails the
            // check below.
            string[] splitValues = value.Split(',');

            if (splitValues.Length != 2)
                throw new Exception(this.GetType().ToString() + "Could not construct object due to illegal input value!");

            this.Value = Convert.Convert.ToDouble(splitValues[0]);

            // Matching is exact and case-sensitive. An unknown token raises no error and leaves
            // JointState at its default enum value.
            switch (splitValues[1])
            {
                case "Rot":
                    this.JointState = JointState.Revolution;
                    break;
                case "NoPos":
                    this.JointState = JointState.NoPosition;
                    break;
                case "Lin":
                    this.JointState = JointState.Linear;
                    break;
                case "NoAct":
                    this.JointState = JointState.NotActivated;
                    break;
                default:
                    break;
            }
        }
    }
}
