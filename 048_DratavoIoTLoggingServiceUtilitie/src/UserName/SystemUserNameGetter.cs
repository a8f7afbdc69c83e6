/*
 * Returns the current user name, preferring the Windows identity and falling back to the OS user
 * name. The Windows name is read once and cached. A PlatformNotSupportedException sets a flag, so
 * later calls go straight to Environment.UserName. A SecurityException falls back without setting
 * the flag, and any other failure yields null.
 */
using System;
using System.Security;
using System.Security.Principal;

namespace Dratavo.IoT.LoggingService.Utilities.UserName
{
    public class SystemUserNameGetter : IUserNameGetter
    {
        private string cachedUserName;
        /// <summary>
        /// Volatile, so a flag set on one thread is seen by calls on other threads.
        /// </summary>
        private volatile bool platformDoesNotSupportWindowsIdentity;

        /// <summary>
        /// Best-effort current user name.
        /// </summary>
        public string TryGetCurrentUserName()
        {
            if (platformDoesNotSupportWindowsIdentity)
            {
                return System.Environment.UserName;
            }

            try
            {
                if (cachedUserName == null)
                {
                    cachedUserName = TryReadWindowsIdentityUserName();
                }

                return cachedUserName;
            }
            catch (PlatformNotSupportedException)
            {
                // Non-Windows (Linux/macOS/.NET): use the OS user name.
                platformDoesNotSupportWindowsIdentity = true;
                return System.Environment.UserName;
            }
            catch (SecurityException)
            {
                return System.Environment.UserName;
            }
            catch
            {
                return null;
            }
        }

        private static string TryReadWindowsIdentityUserName()
        {
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // Coalescing null keeps the result non-null, so the cache is filled after a single
            // read.
            return identity.Name ?? "";
        }
    }
}
