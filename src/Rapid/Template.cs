namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Represents a Rapid template.
    /// </summary>
    public abstract class Template
    {
        /// <summary>
        /// Name of the template.
        /// </summary>
        protected string _name;

        /// <summary>
        /// Gets or sets the template's name.
        /// </summary>
        public virtual string Name
        {
            get
            {
                // The backing field is protected, so derived classes can read or set it without
                // going through an override.
                return this._name;
            }

            set
            {
                this._name = value;
            }
        }
    }
}
