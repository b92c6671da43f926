using DRAVEVIO.Robotics.Paint.Compare;
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Represents a service routine on the robot.
    /// </summary>
    public class ServiceRoutine : IComparable
    {
        /// <summary>
        /// Gets the name of the <see cref="ServiceRoutine"/>.
        /// </summary>
        public string Name { get; private set; }

        public string Url { get; private set; }

        public int Type { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        internal ServiceRoutine(string value)
        {
            // The value must split into exactly six space-separated tokens, so a name or URL with
            // a space is rejected. Only tokens 1, 3 and 5 are kept.
            string[] items = value.Split(' ');
            if (items.Length != 6)
                throw new Exception(GetType().ToString() + "ServiceRoutine(value='" + value + "'): Invalid format");
            
            Name = items[1];
            Url = items[3];            
            // A non-numeric type token throws here.
            Type = int.Parse(items[5]);
        }

        /// <summary>
        /// Return the string value of the service routine
        /// </summary>
        /// <returns>name of the service routine</returns>
        public override string ToString()
        {
            return Name;
        }

        int IComparable.CompareTo(object obj)
        {
            var other = obj as ServiceRoutine;
            // Null or any other type sorts after this routine.
            if (other == null)
                return -1;

            // Both names are lowercased first, so names that differ only in case compare as equal.
            return Comparer.Compare(this.Name.ToLower(), other.Name.ToLower());
        }

    }
}
