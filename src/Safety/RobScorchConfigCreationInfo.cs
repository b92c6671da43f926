using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    /// <summary>
    /// Creation metadata of a safety configuration. The setters are internal, so code outside this
    /// assembly can only read it.
    /// </summary>
    public class RobScorchConfigCreationInfo
    {
        public DateTime CreationDate { get; private set; }

        public string CreatedBy { get; private set; }

        public string ConfigurationName { get; private set; }

        internal void SetCreationDate(DateTime value)
        {
            CreationDate = value;
        }

        internal void SetCreatedBy(string value)
        {
            CreatedBy = value;
        }

        internal void SetConfigurationName(string value)
        {
            ConfigurationName = value;
        }
    }
}
