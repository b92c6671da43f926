// Stand-in for an IRC5 paint robot controller, not the controller: it answers the library's RCP requests from its
// own state, answers netscan, and serves its disk hd0a/ by FTP.
// Usage: dotnet run --project stubs/VirtualController [-- <address, default 127.0.0.1>]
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
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => device.Dispose();
                stop.WaitOne();
            }
        }
    }
}
