namespace DRAVEVIO.Robotics.Paint.Math
{
    /// <summary>
    /// A rotation given as a quaternion.
    /// </summary>
    public class Rotation
    {
        public double qw { get; private set; }
        public double qx { get; private set; }
        public double qy { get; private set; }
        public double qz { get; private set; }

        public Rotation(double qw, double qx, double qy, double qz)
        {
            this.qw = qw;
            this.qx = qx;
            this.qy = qy;
            this.qz = qz;
        }
    }
}
