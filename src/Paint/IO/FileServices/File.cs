using System.IO;

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    /// <summary>
    /// A file on the controller; what is written to its stream is uploaded when the stream is closed.
    /// </summary>
    public class File
    {
        private readonly FileServices _services;

        public string Path { get; private set; }

        internal File(FileServices services, string path)
        {
            _services = services;
            Path = path;
        }

        public Stream GetWriteStream()
        {
            return new UploadStream(this);
        }

        private class UploadStream : MemoryStream
        {
            private File _file;

            public UploadStream(File file)
            {
                _file = file;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && _file != null)
                {
                    File file = _file;
                    _file = null;
                    file._services.Put(file.Path, ToArray());
                }
                base.Dispose(disposing);
            }
        }
    }
}
