/*
 * Listens for UDP datagrams on a fixed port on each IPv4 address of the local host that it can
 * bind, and republishes every datagram as a string through OnFpCommand. The constructor binds one
 * socket per address and starts an asynchronous receive. OnDataReceived decodes the bytes, hands
 * the handler call to the thread pool and starts the next receive on the same socket. One shared
 * instance is created on first use of Instance, and the _listen flag, cleared by Dispose or the
 * finalizer, stops the receive loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Net.NetworkInformation;
using System.Text;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport
{
    /// <summary>
    /// Representation and event handler for the controllervs FlexPendant commands. This is a singelton class.
    /// </summary>
    public class FpCommand : IDisposable
    {

        /// <summary>
        /// State carried through each asynchronous receive: the socket, its reused buffer and the
        /// endpoint that EndReceiveFrom fills in with the sender.
        /// </summary>
        internal struct AsyncReceive
        {
            public System.Net.Sockets.Socket Socket;
            public byte[] Buffer;
            public EndPoint EndPoint;
        }


        private const int _receivePort = 9997;
        /// <summary>
        /// Checked at the start of each receive callback; once false, no further receive is started
        /// on that socket.
        /// </summary>
        private bool _listen;
        static private FpCommand _instance;
        /// <summary>
        /// Sockets bound by the constructor, all closed together by Dispose.
        /// </summary>
        private List<Socket> _sockets = new List<Socket>();

        private Handler<string> _onFpCommand;

        /// <summary>
        /// Occurs when a message is received from the controller.
        /// </summary>
        public event Handler<string> OnFpCommand
        {
            // Accessors are synchronized on the instance; the receive path copies the delegate
            // before invoking it, so a handler added or removed meanwhile does not affect a call
            // already under way.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onFpCommand = (Handler<string>)Delegate.Combine(_onFpCommand, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onFpCommand = (Handler<string>)Delegate.Remove(_onFpCommand, value);
            }
        }

        #region Constructor / Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FpCommand"/> class.
        /// </summary>
        public FpCommand()
        {
            _listen = true;

            try
            {
                IPHostEntry ipEntry;
                try
                {
                    // If the host name cannot be resolved, the constructor returns with no sockets
                    // and the instance never raises OnFpCommand.
                    ipEntry = Dns.GetHostEntry(Dns.GetHostName());
                }
                catch { return; }


                foreach (IPAddress ip in ipEntry.AddressList)
                {
                    Socket socket = null;
                    try
                    {
                        // Only IPv4 addresses get a socket, matching the InterNetwork socket
                        // created below.
                        if (ip.AddressFamily != AddressFamily.InterNetwork)
                            continue;

                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        // ReuseAddress lets the bind succeed even when another socket already uses
                        // this port on the address.
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                        IPEndPoint ep = new IPEndPoint(ip, _receivePort);
                        socket.Bind(ep);

                        AsyncReceive asyncReceive = new AsyncReceive();
                        asyncReceive.Socket = socket;
                        asyncReceive.Buffer = new byte[1500];
                        asyncReceive.EndPoint = ep;

                        socket.BeginReceiveFrom(asyncReceive.Buffer, 0, asyncReceive.Buffer.Length, SocketFlags.None, ref asyncReceive.EndPoint, new AsyncCallback(OnDataReceived), asyncReceive);
                        _sockets.Add(socket);


                    }
                    catch (Exception e)
                    {
                        // A failure on one address closes that socket and moves on, so the other
                        // addresses still listen.
                        if (socket != null)
                            socket.Close();
                        Log.Exception(e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~FpCommand()
        {
            _listen = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the FlexPendant instance.
        /// </summary>
        /// <value>The instance.</value>
        public static FpCommand Instance
        {
            // Synchronized on the type, so concurrent first calls create only one instance; any
            // construction error is rethrown as a plain Exception that carries the original text.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                try
                {
                    if (_instance == null)
                        _instance = new FpCommand();
                    return _instance;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when data is received on the receiver socket.
        /// </summary>
        /// <param name="ar">The sate of the incomming message.</param>
        private void OnDataReceived(IAsyncResult ar)
        {
            // Returning here ends the loop for this socket, because the next receive is only
            // started at the end of this method.
            if (!_listen)
                return;

            AsyncReceive asyncReceive = (AsyncReceive)ar.AsyncState;

            int length;
            try
            {
                length = asyncReceive.Socket.EndReceiveFrom(ar, ref asyncReceive.EndPoint);
                // Decoded with code page 1252, one character per byte, over exactly the bytes
                // received.
                string strMessage = Encoding.GetEncoding(1252).GetString(asyncReceive.Buffer, 0, length);
                // Handlers run on a pool thread so a slow handler does not delay the next receive.
                ThreadPool.QueueUserWorkItem(a =>
                {
                    Handler<string> onFpCommand = _onFpCommand;
                    if (onFpCommand != null)
                        onFpCommand(strMessage);
                });
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            // Re-armed after both a success and a logged failure, so one bad receive does not end
            // listening on the socket.
            asyncReceive.Socket.BeginReceiveFrom(asyncReceive.Buffer, 0, asyncReceive.Buffer.Length, SocketFlags.None, ref asyncReceive.EndPoint, new AsyncCallback(OnDataReceived), asyncReceive);
        }

        #region IDisposable Members

        /// <summary>
        /// Clears the flag before closing, so the receive callbacks that complete because of the
        /// close return without re-arming.
        /// </summary>
        void IDisposable.Dispose()
        {
            _listen = false;
            foreach (Socket socket in _sockets)
                socket.Close();
        }

        #endregion

        #endregion
    }
}
