using System.Collections.Generic;
using System.IO;
using FluentFTP;

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    /// <summary>
    /// The controller's files, reached by FTP on its host.
    /// </summary>
    public class FileServices
    {
        private readonly FtpClient _client;
        private string _root = string.Empty;

        public FileServices(string host)
        {
            _client = new FtpClient(host);
        }

        public void SetCredentials(string user, string password)
        {
            lock (_client)
            {
                _client.Credentials = new System.Net.NetworkCredential(user, password);
                if (_client.IsConnected)
                    _client.Disconnect();
            }
        }

        public void SetRoot(string root)
        {
            _root = root ?? string.Empty;
        }

        private string Full(string path)
        {
            path = path.Replace('\\', '/');
            return path.StartsWith("/") || _root.Length == 0 ? path : _root.TrimEnd('/') + "/" + path;
        }

        private FtpClient Client
        {
            get
            {
                if (!_client.IsConnected)
                    _client.Connect();
                return _client;
            }
        }

        public byte[] GetBytes(string path)
        {
            lock (_client)
            {
                byte[] bytes;
                if (!Client.DownloadBytes(out bytes, Full(path)))
                    throw new FileNotFoundException("Could not read " + path, path);
                return bytes;
            }
        }

        public Stream Get(string path)
        {
            return new MemoryStream(GetBytes(path));
        }

        internal void Put(string path, byte[] data)
        {
            lock (_client)
                Client.UploadBytes(data, Full(path), FtpRemoteExists.Overwrite, true);
        }

        public File CreateFile(string path)
        {
            return new File(this, path);
        }

        public void DeleteFile(string path)
        {
            lock (_client)
                Client.DeleteFile(Full(path));
        }

        public bool FileExists(string path)
        {
            lock (_client)
                return Client.FileExists(Full(path));
        }

        public bool DirectoryExists(string path)
        {
            lock (_client)
                return Client.DirectoryExists(Full(path));
        }

        public void CreateDirectory(string path)
        {
            lock (_client)
                Client.CreateDirectory(Full(path));
        }

        public ICollection<FileInfo> GetDirectories(string path)
        {
            return List(path, FtpObjectType.Directory);
        }

        public ICollection<FileInfo> GetFiles(string path)
        {
            return List(path, FtpObjectType.File);
        }

        private List<FileInfo> List(string path, FtpObjectType type)
        {
            List<FileInfo> entries = new List<FileInfo>();
            lock (_client)
                foreach (FtpListItem item in Client.GetListing(Full(path)))
                    if (item.Type == type)
                        entries.Add(new FileInfo(item.Name));
            return entries;
        }
    }
}
