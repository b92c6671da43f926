// Stand-in for an IRC5 paint robot controller, not the controller: it answers the library's RCP requests from its
// own state, answers netscan, and serves its disk hd0a/ by FTP.
// Usage: dotnet run --project stubs/VirtualController [-- <address, default 127.0.0.1>]
using System.Runtime.InteropServices;

namespace VirtualController
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            using (Device device = new Device(host))
            {
                device.Start();
                Console.WriteLine("Virtual controller {0} on {1}: RCP tcp/{2}, netscan udp/{3}, FTP tcp/21. Ctrl+C stops it.",
                    device.Part<SystemPart>().ControllerName, host, Device.RcpPort, Device.NetscanPort);
                ManualResetEvent stop = new ManualResetEvent(false);
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
                    stop.WaitOne();
            }
        }
    }
}
