// Stand-in for an IRC5 paint robot controller, not the controller: its state, its parts, its disk and its servers.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace VirtualController
{
    /// <summary>
    /// The stand-in controller. It listens on one address: RCP on TCP 5515, netscan on UDP 5512, and its disk
    /// (a fresh copy of hd0a/) by FTP on port 21 through Debian's pyftpdlib.
    /// </summary>
    public class Device : IDisposable
    {
        public const int RcpPort = 5515;
        public const int NetscanPort = 5512;
        public const int FtpPort = 21;

        /// <summary>Every request is answered under this lock; the parts' state needs no other.</summary>
        public readonly object Sync = new object();

        private readonly Dictionary<Type, Part> _parts = new Dictionary<Type, Part>();
        private readonly List<Session> _sessions = new List<Session>();
        private TcpListener _listener;
        private UdpClient _netscan;
        private Process _ftp;
        private int _nextSubscription;

        public string Host { get; private set; }

        /// <summary>The local folder that holds the controller's disk: "/hd0a/x" is Path.Combine(Root, "hd0a/x").</summary>
        public string Root { get; private set; }

        public Device(string host)
        {
            Host = host;
            Root = Path.Combine(Path.GetTempPath(), "vc-" + Guid.NewGuid().ToString("N"));
            CopyDirectory(Path.Combine(AppContext.BaseDirectory, "hd0a"), Path.Combine(Root, "hd0a"));
            foreach (Type type in typeof(Device).Assembly.GetTypes())
                if (type.IsSubclassOf(typeof(Part)) && !type.IsAbstract)
                    _parts[type] = (Part)Activator.CreateInstance(type, this);
        }

        public T Part<T>() where T : Part
        {
            return (T)_parts[typeof(T)];
        }

        /// <summary>The local path of a path on the controller's disk ("/hd0a/...").</summary>
        public string Disk(string path)
        {
            return Path.Combine(Root, path.Replace('\\', '/').TrimStart('/'));
        }

        public void Start()
        {
            foreach (Part part in _parts.Values)
                part.Start();
            SystemPart system = Part<SystemPart>();
            _ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                new[] { "-m", "pyftpdlib", "-i", Host, "-p", FtpPort.ToString(), "-d", Root, "-u", system.FtpUser, "-P", system.FtpPassword, "-w" })
            { RedirectStandardError = true, RedirectStandardOutput = true });
            _ftp.ErrorDataReceived += (s, e) => { };
            _ftp.OutputDataReceived += (s, e) => { };
            _ftp.BeginErrorReadLine();
            _ftp.BeginOutputReadLine();
            _listener = new TcpListener(IPAddress.Parse(Host), RcpPort);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            _netscan = new UdpClient(new IPEndPoint(IPAddress.Parse(Host), NetscanPort));
            new Thread(AnswerNetscan) { IsBackground = true }.Start();
            WaitForFtp();
        }

        private void WaitForFtp()
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient probe = new TcpClient(Host, FtpPort))
                        return;
                }
                catch (SocketException)
                {
                    if (_ftp.HasExited)
                        throw new InvalidOperationException("pyftpdlib did not start (python3-pyftpdlib installed? port 21 free?)");
                    Thread.Sleep(100);
                }
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Session session = new Session(this, _listener.AcceptTcpClient());
                    lock (_sessions)
                        _sessions.Add(session);
                    session.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void AnswerNetscan()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    _netscan.Receive(ref from);
                    byte[] reply;
                    lock (Sync)
                        reply = Encoding.UTF8.GetBytes(Part<SystemPart>().NetscanLine());
                    _netscan.Send(reply, reply.Length, from);
                }
            }
            catch (Exception)
            {
                // the socket was closed
            }
        }

        internal void Closed(Session session)
        {
            lock (_sessions)
                _sessions.Remove(session);
        }

        /// <summary>
        /// Answers one request of a session. SUB registers the subscription and answers its id.
        /// </summary>
        internal Reply Handle(Request request, out Subscription subscription, out string initial)
        {
            subscription = null;
            initial = null;
            lock (Sync)
            {
                Reply reply = null;
                foreach (Part part in _parts.Values)
                {
                    try
                    {
                        reply = part.Handle(request);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("virtual controller: {0} failed: {1}", request, ex);
                        return Reply.Error(Reply.E_INVALIDARG, ex.Message);
                    }
                    if (reply != null)
                        break;
                }
                if (request.Op == "SUB")
                {
                    subscription = new Subscription(request.Session, ++_nextSubscription, request.Url, request.Property, request.Args);
                    initial = reply == null ? null : reply.Result;
                    return Reply.Ok(subscription.Id.ToString());
                }
                if (reply == null)
                {
                    Console.Error.WriteLine("virtual controller: not served: {0}", request);
                    reply = Reply.Error(Reply.E_NOTIMPL);
                }
                return reply;
            }
        }

        /// <summary>
        /// Pushes data to every subscriber of the property at the url (relative, as in <see cref="Request.Url"/>; null: any url)
        /// whose subscription the filter accepts.
        /// </summary>
        public void Publish(string url, string property, string data, Func<Subscription, bool> filter = null)
        {
            List<Session> sessions;
            lock (_sessions)
                sessions = new List<Session>(_sessions);
            foreach (Session session in sessions)
                foreach (Subscription subscription in session.Subscriptions)
                    if ((url == null || string.Equals(subscription.Url, url, StringComparison.OrdinalIgnoreCase))
                        && string.Equals(subscription.Property, property, StringComparison.OrdinalIgnoreCase)
                        && (filter == null || filter(subscription)))
                        session.Push(subscription, data);
        }

        public IList<Session> Sessions
        {
            get
            {
                lock (_sessions)
                    return new List<Session>(_sessions);
            }
        }

        public void Dispose()
        {
            if (_listener != null)
                _listener.Stop();
            if (_netscan != null)
                _netscan.Close();
            foreach (Session session in Sessions)
                session.Close();
            if (_ftp != null && !_ftp.HasExited)
            {
                _ftp.Kill(true);
                _ftp.WaitForExit(5000);
            }
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        public static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                CopyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
