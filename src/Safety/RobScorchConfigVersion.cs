using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    /// <summary>
    /// Both numbers are parsed with double.Parse, which uses the current culture's decimal
    /// separator.
    /// </summary>
    public class RobScorchConfigVersion
    {
        public double MinorVersion { get; private set; }

        public double MajorVersion { get; private set; }

        internal void SetMinorVersion(double value)
        {
            MinorVersion = value;
        }

        internal void SetMajorVersion(double value)
        {
            MajorVersion = value;
        }
    }
}
