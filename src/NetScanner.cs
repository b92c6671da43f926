using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// Finds controllers: sends a netscan request by UDP to port 5512 of the address given
    /// (a broadcast address, or one controller's address) and collects the replies.
    /// </summary>
    public static class NetScanner
    {
        public const int Port = 5512;

        public static IList<ControllerInfo> Scan(string address, int timeout = 1000)
        {
            List<ControllerInfo> found = new List<ControllerInfo>();
            using (UdpClient udp = new UdpClient())
            {
                // Broadcast must be enabled before sending, or a send to a broadcast address fails
                // with a SocketException.
                udp.EnableBroadcast = true;
                byte[] request = Encoding.ASCII.GetBytes("Netscan");
                // IPAddress.Parse throws a FormatException for text that is not an IP address,
                // before anything is sent.
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(address), Port));
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
                while (DateTime.UtcNow < end)
                {
                    // Set to the time left on each pass so the whole scan stays within timeout.
                    // Max(1, ...) matters because a ReceiveTimeout of 0 means wait forever.
                    udp.Client.ReceiveTimeout = System.Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply;
                    try
                    {
                        reply = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        // A receive timeout arrives as a SocketException, so it ends the scan and
                        // keeps the replies gathered so far.
                        break;
                    }
                    string value = Encoding.UTF8.GetString(reply);
                    // Replies that do not start with "Netscan;" are ignored.
                    if (value.StartsWith("Netscan;", StringComparison.OrdinalIgnoreCase))
                        found.Add(new ControllerInfo(from.Address.ToString(), value));
                }
            }
            return found;
        }
    }
}
