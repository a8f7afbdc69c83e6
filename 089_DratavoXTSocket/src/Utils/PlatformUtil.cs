namespace Dratavo.XTSocket.Utils
{
    using System.Runtime.InteropServices;
    using Dratavo.XTSocket.OS;

    /// <summary>
    /// Provides utility methods for handling platform-specific configurations.
    /// </summary>
    internal static class PlatformUtil
    {
        /// <summary>
        /// Gets the current platform the application is running on.
        /// </summary>
        public static Platform currentPlatform
        {
            get
            {
                // Windows is checked first, and every other platform falls through to the checks
                // below.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return Platform.Windows;
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // macOS is reported as Linux too, so both share one Unix-style code path for
                    // callers.
                    return Platform.Linux;
                }

                // Any other operating system, FreeBSD for example, gets Unsupported.
                return Platform.Unsupported;
            }
        }
    }
}
