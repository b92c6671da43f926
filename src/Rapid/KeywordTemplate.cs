namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Represents a keyword in Rapid specifications.
    /// </summary>
    public class KeywordTemplate : Template
    {
        private string _text;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="name">The template name.</param>
        /// <param name="text">The template text.</param>
        public KeywordTemplate(string name, string text)
        {
            // Stored as given with no null check, so ToString returns null if the text is null.
            this._text = text;
            // Assigns the field directly rather than through the virtual Name setter, so an
            // override of Name is not run during construction.
            this._name = name;
        }

        /// <summary>
        /// Gets or sets the template text.
        /// </summary>
        public string Text
        {
            get
            {
                return this._text;
            }

            set
            {
                this._text = value;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return this.Text;
        }
    }
}
