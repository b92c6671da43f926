namespace DRAVEVIO.Robotics.Paint.Math
{
    /// <summary>
    /// A frame: a translation and a rotation.
    /// </summary>
    public class Transformation
    {
        public Vector Translation { get; private set; }
        public Rotation Rotation { get; private set; }

        public Transformation(Vector translation, Rotation rotation)
        {
            Translation = translation;
            Rotation = rotation;
        }
    }
}
