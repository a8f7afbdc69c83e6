/*
 * Reports the Windows account running the process and whether it holds the built-in Administrator
 * role; each call reads WindowsIdentity.GetCurrent() again instead of caching it.
 */
using Dratavo.Connect.Common.Definitions;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Dratavo.Connect.Installer.Common.Services
{
    [SupportedOSPlatform("Windows")]
    public class CurrentWindowsIdentityService : ICurrentIdentityService
    {
        public string GetUserName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        public bool IsPrivileged()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            var oWindowsPrincipal = new WindowsPrincipal(identity);
            return oWindowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
