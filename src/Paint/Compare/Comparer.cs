namespace DRAVEVIO.Robotics.Paint.Compare
{
    /// <summary>
    /// Compares names for sorting.
    /// </summary>
    public static class Comparer
    {
        public static int Compare(string x, string y)
        {
            return string.CompareOrdinal(x, y);
        }
    }
}
