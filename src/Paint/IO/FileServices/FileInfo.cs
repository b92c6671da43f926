namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    /// <summary>
    /// An entry of a directory listing on the controller.
    /// </summary>
    public class FileInfo
    {
        public string Name { get; private set; }

        internal FileInfo(string name)
        {
            Name = name;
        }
    }
}
