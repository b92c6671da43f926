using System;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// representation of a row and column
    /// </summary>
    public struct TextPosition : IComparable<TextPosition>
    {
        /// <summary> text position up to column</summary>
        public static TextPosition Empty = new TextPosition(0, 0);
        /// <summary> text position til the end of the line</summary>
        public static TextPosition Infinite = new TextPosition(-1, -1);

        /// <summary>
        /// The line nummer
        /// </summary>
        public int Line;

        /// <summary>
        /// the column
        /// </summary>
        public int Column;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextPosition"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        public TextPosition(string[] values)
        {
            // Needs at least two entries: line, then column. Non-numeric text throws.
            this.Line = int.Parse(values[0]);
            this.Column = int.Parse(values[1]);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextPosition"/> struct.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="column">The column.</param>
        public TextPosition(int line, int column)
        {
            this.Line = line;
            this.Column = column;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextPosition"/> struct.
        /// </summary>
        /// <param name="other">The other.</param>
        public TextPosition(TextPosition other)
        {
            this.Line = other.Line;
            this.Column = other.Column;
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Line);
            sb.Append(",");
            sb.Append(this.Column);
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TextPosition))
                return false;
            else
            {
                TextPosition p2 = (TextPosition)obj;
                return (this.Line == p2.Line) && (this.Column == p2.Column);
            }
        }

        public static bool operator ==(TextPosition pos1, TextPosition pos2)
        {
            return (pos1.Line == pos2.Line) && (pos1.Column == pos2.Column);
        }

        public static bool operator !=(TextPosition pos1, TextPosition pos2)
        {
            return ((pos1.Line != pos2.Line) || (pos1.Column != pos2.Column));
        }

        #region IComparable<TextPosition> Members
        /// <summary>
        /// Gets the hash code of this instance.
        /// </summary>
        /// <returns>returns the hash code</returns>
        public override int GetHashCode()
        {
            // A struct's default hash is derived from its field values, so positions that are
            // equal by Equals hash alike.
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares this instance to the given one
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(TextPosition other)
        {
            // Line -1 means "to the end". It sorts after any non-negative line, and on the same
            // line column -1 sorts after any non-negative column. For example, (3,-1) > (3,80) and
            // (-1,0) > (500,9).
            if (this.Equals(other))
                return 0;
            else
            {
                // This is checked before the plain line comparison, so -1 does not sort as a small
                // number.
                if (this.Line == -1 && other.Line >= 0) return 1;
                else if (other.Line == -1 && this.Line >= 0) return -1;
                else if (this.Line > other.Line) return 1;
                else if (this.Line == other.Line)
                {
                    if (this.Column == -1 && other.Column >= 0)
                        return 1;
                    else if (other.Column == -1 && this.Column >= 0)
                        return -1;

                    // Here the lines are equal. Columns that are not handled by the -1 rule
                    // compare numerically.
                    return this.Column.CompareTo(other.Column);
                }
                else return -1;
            }
        }

        #endregion
    }
}
