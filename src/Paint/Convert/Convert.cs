using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Convert
{
    /// <summary>
    /// Converts between numbers and their RAPID text (invariant culture).
    /// </summary>
    public static class Convert
    {
        public static double ToDouble(this string value)
        {
            return double.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static string ToString(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string ToString(double value, int digits)
        {
            return System.Math.Round(value, digits).ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
