/*
 * Pairs one RobObjectType with a list of TextRange entries and renders both as one line of text.
 * The constructor creates the list empty, and TextRanges returns that same list, so callers fill
 * it. ToString locks on the list while it walks it.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// ObjectChilds.
    /// </summary>
    public class ObjectChilds
    {
        #region Data members

        private RobObjectType _robObjectType;
        /// <summary>
        /// ToString takes its lock on this list instance, so only writers that lock the same
        /// instance are kept out while it renders.
        /// </summary>
        private List<TextRange> _lstTextRanges;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the RobObjectType
        /// </summary>
        public RobObjectType RobObjectType
        {
			get { return _robObjectType; }
		}

        /// <summary>
        /// Gets the text ranges
        /// </summary>
        public List<TextRange> TextRanges
        {
			get { return _lstTextRanges; }
		}

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes ObjectChilds
        /// </summary>
        /// <param name="robObjectType">rapid objectype</param>
        internal ObjectChilds(RobObjectType robObjectType)
        {
            _robObjectType = robObjectType;
            _lstTextRanges = new List<TextRange>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>Child Details in string format</returns>
        public override string ToString()
        {
            StringBuilder strBldObj = new StringBuilder();
            strBldObj.Append(_robObjectType.ToString());
            // Every range is then preceded by its own space, so with ranges A and B the text is
            // the type, two spaces, A, a space, B; with no ranges it ends in one trailing space.
            strBldObj.Append(" ");

            // Locking stops cooperating writers from changing the list mid-loop, which would make
            // the foreach throw.
            lock (_lstTextRanges)
            {
                foreach (TextRange txtRange in _lstTextRanges)
                {
                    strBldObj.Append(" ");
                    strBldObj.Append(txtRange.ToString());
                }
            }
            return strBldObj.ToString();
        }
        #endregion
    }
}
