using System.IO;

namespace DRAVEVIO.Robotics.Paint.Collections
{
    /// <summary>
    /// Builds a byte buffer from appended parts.
    /// </summary>
    public class MemoryBuilder
    {
        private MemoryStream _stream;

        public MemoryBuilder(int capacity)
        {
            _stream = new MemoryStream(capacity);
        }

        public void Append(byte[] data)
        {
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// The bytes appended so far.
        /// </summary>
        public byte[] Buffer
        {
            get { return _stream.ToArray(); }
        }
    }
}
