/*
 * Reports the current Windows account's name and whether its principal is in the built-in
 * Administrator role, reading the process identity afresh on every call.
 */
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Dratavo.IoT.Installer.Common.Services
{
    [SupportedOSPlatform("windows")]
    public class CurrentWindowsIdentityService : ICurrentIdentityService
    {
        public string GetUserName() => WindowsIdentity.GetCurrent().Name;

        public bool IsPrivileged()
        {
            var user = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(user);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
