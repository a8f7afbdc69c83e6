/*
 * Finds the name of the process owner from WindowsIdentity and caches it after the first
 * successful read. If the platform does not support WindowsIdentity, a volatile flag is set and
 * every later call goes straight to Environment.UserName. A SecurityException falls back to
 * Environment.UserName without setting the flag, so the next call tries again. Any other exception
 * returns null.
 */
using System;
using Dratavo.Connect.LoggingService.Utilities.UserName;
using System.Security;
using System.Security.Principal;

namespace Dratavo.Connect.LoggingService.Utilities.UserName
{
    public class SystemUserNameGetter : IUserNameGetter
    {
        private string cachedUserName;
        private volatile bool platformDoesNotSupportWindowsIdentity = false;

        public string TryGetCurrentUserName()
        {
            if (platformDoesNotSupportWindowsIdentity)
            {
                return Environment.UserName;
            }

            try
            {
                if (cachedUserName == null)
                {
                    // The name is cached only when the read succeeds; a call that throws leaves
                    // the cache null, so the read is tried again next time.
                    cachedUserName = TryReadWindowsIdentityUserName();
                }

                return cachedUserName;
            }
            catch (PlatformNotSupportedException)
            {
                platformDoesNotSupportWindowsIdentity = true;
                return Environment.UserName;
            }
            catch (SecurityException)
            {
                return Environment.UserName;
            }
            catch
            {
                return null;
            }
        }

        private static string TryReadWindowsIdentityUserName()
        {
            // This method wraps WindowsIdentity.Name property that is
            // available on Microsoft Windows starting from .NET Core 2.0.
            using (var identity = WindowsIdentity.GetCurrent())
            {
                // A null Name is stored as an empty string, so it counts as cached and GetCurrent
                // is not called again.
                return identity.Name ?? "";
            }
        }
    }
}
