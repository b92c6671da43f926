namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// Can specify languages for FlexPendants where multilanguage operation is configured
    /// </summary>
    public class Language
    {
        private string m_Name;

        /// <summary>
        /// Gets the name of the language
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
        }
        /// <summary>
        /// Only this assembly can create instances; the name is stored as given, without any null
        /// check.
        /// </summary>
        internal Language(string language)
        {
            m_Name = language;
        }
    }
}
