namespace DRAVEVIO.Robotics.Paint.Math
{
    /// <summary>
    /// A translation in space.
    /// </summary>
    public class Vector
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
