using System;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// representation of a range of text, from a start to an end position
    /// </summary>
    public class TextRange
    {
        /// <summary> text range from the start to the end of any text</summary>
        public static TextRange Default = new TextRange(TextPosition.Empty, TextPosition.Infinite);

        /// <summary>
        /// start position
        /// </summary>
        public TextPosition Start;

        /// <summary>
        /// end position
        /// </summary>
        public TextPosition End;

        /// <summary>
        /// Both positions start at (0,0), the same as TextPosition.Empty.
        /// </summary>
        public TextRange()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextRange"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        public TextRange(string[] values)
        {
            // Needs at least four entries in the order start line, start column, end line, end
            // column. Non-numeric text throws.
            this.Start = new TextPosition(int.Parse(values[0]), int.Parse(values[1]));
            this.End = new TextPosition(int.Parse(values[2]), int.Parse(values[3]));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextRange"/> struct.
        /// </summary>
        /// <param name="startLine">The start line.</param>
        /// <param name="startColumn">The start column.</param>
        /// <param name="endLine">The end line.</param>
        /// <param name="endColumn">The end column.</param>
        public TextRange(int startLine, int startColumn, int endLine, int endColumn)
        {
            // Start and End are struct fields of a class, so their members can be assigned in
            // place.
            this.Start.Line = startLine;
            this.Start.Column = startColumn;
            this.End.Line = endLine;
            this.End.Column = endColumn;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TextRange"/> struct.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        public TextRange(TextPosition start, TextPosition end)
        {
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextRange"/> struct.
        /// </summary>
        /// <param name="other">The other.</param>
        public TextRange(TextRange other)
        {
            this.Start = other.Start;
            this.End = other.End;
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Start.ToString());
            sb.Append(",");
            sb.Append(this.End.ToString());
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TextRange))
                return false;
            else
            {
                TextRange r2 = (TextRange)obj;
                // Equality is by value of both positions, which matches GetHashCode since both
                // come from the same numbers.
                return (this.Start.Equals(r2.Start) && this.End.Equals(r2.End));
            }
        }

        /// <summary>
        /// Determines whether the given text range is contained within this instance.
        /// </summary>
        /// <param name="textRange">The text range.</param>
        /// <returns>returns <code>true</code> if the given text range is contained within this instance; otherwise <code>false</code></returns>
        public bool Contains(TextRange textRange)
        {
            // Identical bounds always count as contained.
            if (this.Start.CompareTo(textRange.Start) == 0 && this.End.CompareTo(textRange.End) == 0)
                return true;

            // Both ends are inclusive and use CompareTo, so an end at line -1 covers any finite
            // end. For example, (1,0)-(-1,-1) contains (4,2)-(9,7).
            if (this.Start.CompareTo(textRange.Start) <= 0 && this.End.CompareTo(textRange.End) >= 0)
                return true;

            return false;
        }


        public bool IsMultiLine()
        {
            // Only lines are compared. For example, (2,0)-(2,-1) is single-line, and so is any
            // range whose end line is -1.
            if (this.End.Line - this.Start.Line > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Grows this range in place to cover both ranges. For example, (2,5)-(4,1) united with
        /// (3,0)-(6,2) becomes (2,5)-(6,2).
        /// </summary>
        public void Union(TextRange textRange)
        {
            if (this.Start.CompareTo(textRange.Start) > 0)
                this.Start = textRange.Start;

            if (this.End.CompareTo(textRange.End) < 0)
                this.End = textRange.End;
        }

        public bool Contains(TextPosition position)
        {
            // Both bounds are inclusive under the -1 ordering of TextPosition.
            if (this.Start.CompareTo(position) <= 0 && this.End.CompareTo(position) >= 0)
                return true;

            return false;
        }

        public static bool operator ==(TextRange range1, TextRange range2)
        {
            // The casts to object avoid calling this operator again. Two nulls are equal, and one
            // null is never equal to a range.
            if ((object)range1 == null || (object)range2 == null)
                return (object)range1 == (object)range2;
            return range1.Start == range2.Start && range1.End == range2.End;
        }

        public static bool operator !=(TextRange range1, TextRange range2)
        {
            if ((object)range1 == null || (object)range2 == null)
                return (object)range1 != (object)range2;
            return range1.Start != range2.Start || range1.End != range2.End;
        }

        #region IComparable<TextPosition> Members
        /// <summary>
        /// Gets the hash code of this instance.
        /// </summary>
        /// <returns>returns the hash code</returns>
        public override int GetHashCode()
        {
            // Hashes the "line,column,line,column" text, so ranges that are equal by Equals hash
            // alike.
            return this.ToString().GetHashCode();
        }
        #endregion
    }
}
