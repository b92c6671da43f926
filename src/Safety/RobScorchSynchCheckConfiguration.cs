/*
 * Holds a software-sync flag with an array of joint positions and an array of configured-joint
 * flags.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public struct RobScorchSynchCheckConfiguration
    {
        public bool swSyncAllowed;
        public double[] jointPos;
        public bool[] configuredJoints;
    }
}
