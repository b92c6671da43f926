using System.Runtime.CompilerServices;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    /// <summary>
    /// Makes code page 1252, which the controller's texts use, available on .NET.
    /// </summary>
    internal static class CodePages
    {
        /// <summary>
        /// Runs once at module load, before any code here requests code page 1252.
        /// </summary>
        [ModuleInitializer]
        internal static void Register()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
