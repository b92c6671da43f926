using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using VirtualController;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Robotics.Tests
{
    /// <summary>
    /// Starts the stand-in controller once for all tests, on the address in VC_HOST (default 127.0.0.1).
    /// </summary>
    public sealed class VirtualControllerFixture : IDisposable
    {
        /// <summary>
        /// ?? falls back only when the variable is unset; an empty value is used as it is.
        /// </summary>
        public readonly string Host = Environment.GetEnvironmentVariable("VC_HOST") ?? "127.0.0.1";
        public readonly Device Device;

        public VirtualControllerFixture()
        {
            Device = new Device(Host);
            Device.Start();
        }

        /// <summary>Finds the stand-in by netscan and connects to it, as a caller does.</summary>
        public Controller Connect()
        {
            // Single throws unless the scan finds exactly one controller.
            return Controller.Create(NetScanner.Scan(Host).Single());
        }

        /// <summary>Waits until the condition holds, at most five seconds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            // At most 100 waits of 50 ms, so 5 s. The condition is tested once more after the last
            // wait.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        public void Dispose()
        {
            Device.Dispose();
        }
    }

    /// <summary>
    /// Every class in this collection shares one fixture instance, so there is one device for all
    /// of them.
    /// </summary>
    [CollectionDefinition("VirtualController")]
    public class VirtualControllerCollection : ICollectionFixture<VirtualControllerFixture>
    {
    }
}
