// Stand-in for an IRC5 paint robot controller: one connected client and its subscriptions.
using System.Net.Sockets;
using System.Text;

namespace VirtualController
{
    /// <summary>
    /// One subscription of a session to a property of an url.
    /// </summary>
    public class Subscription
    {
        public readonly Session Session;
        public readonly int Id;
        public readonly string Url;
        public readonly string Property;
        public readonly string Argument;

        public Subscription(Session session, int id, string url, string property, string argument)
        {
            Session = session;
            Id = id;
            Url = url;
            Property = property;
            Argument = argument;
        }
    }

    /// <summary>
    /// A client connection. It speaks the library's line protocol (see TcpTransport.cs in the library):
    /// requests "&lt;seq&gt; OP fields...", replies "&lt;seq&gt; &lt;hr&gt; &lt;result&gt;", events "EVENT &lt;id&gt; &lt;data&gt;",
    /// every field percent-escaped.
    /// </summary>
    public class Session
    {
        private readonly Device _device;
        private readonly TcpClient _client;
        private readonly StreamWriter _writer;
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>The Uid of the user logged on through this session (0: none).</summary>
        public int Uid;

        /// <summary>The user logged on through this session.</summary>
        public string User;

        /// <summary>Local or Remote, as the logon said.</summary>
        public string Locale;

        public Session(Device device, TcpClient client)
        {
            _device = device;
            _client = client;
            _client.NoDelay = true;
            _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n" };
        }

        public IList<Subscription> Subscriptions
        {
            get
            {
                lock (_subscriptions)
                    return new List<Subscription>(_subscriptions);
            }
        }

        public void Start()
        {
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                StreamReader reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] f = line.Split(' ');
                    for (int i = 2; i < f.Length; i++)
                        f[i] = Uri.UnescapeDataString(f[i]);
                    if (f[1] == "UNSUB")
                    {
                        lock (_subscriptions)
                            _subscriptions.RemoveAll(s => s.Id.ToString() == f[2]);
                        Send(f[0] + " " + Reply.S_OK + " ");
                        continue;
                    }
                    Request request = new Request { Session = this, Op = f[1], Url = "", Property = "", Args = "" };
                    if (f[1] == "QSENDB")
                        request.Buffer = Convert.FromBase64String(f[2]);
                    else
                    {
                        request.Url = Request.Normalize(f[2]);
                        request.Property = f[3];
                        request.Args = f[4];
                    }
                    Subscription subscription;
                    string initial;
                    Reply reply = _device.Handle(request, out subscription, out initial);
                    if (subscription != null)
                    {
                        lock (_subscriptions)
                            _subscriptions.Add(subscription);
                    }
                    Send(f[0] + " " + reply.Hr + " " + Uri.EscapeDataString(reply.Result));
                    if (subscription != null && initial != null)
                        Push(subscription, initial);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
            {
            }
            _device.Closed(this);
        }

        public void Push(Subscription subscription, string data)
        {
            Send("EVENT " + subscription.Id + " " + Uri.EscapeDataString(data ?? ""));
        }

        private void Send(string line)
        {
            try
            {
                lock (_writer)
                {
                    _writer.WriteLine(line);
                    _writer.Flush();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
            }
        }

        public void Close()
        {
            _client.Close();
        }
    }
}
