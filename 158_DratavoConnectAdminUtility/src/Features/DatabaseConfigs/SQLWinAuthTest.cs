using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Data.SqlClient;
using Microsoft.Win32.SafeHandles;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;

/// <summary>
/// Opens an integrated-security connection as another Windows account, to check that the account
/// the services will run under can reach the server. Windows only: elsewhere it reports that.
/// </summary>
public static class SQLWinAuthTest
{
    public static (bool Success, string Error) Test(string connectionString, bool useLocalSystem, string username, string password)
    {
        if (!OperatingSystem.IsWindows())
        {
            return (false, "Windows authentication can only be tested on Windows.");
        }

        try
        {
            if (useLocalSystem)
            {
                // Only a process running as LocalSystem can open the connection as that account.
                if (!WindowsIdentity.GetCurrent().IsSystem)
                {
                    return (false, "The Local System account can only be tested by a process running as Local System.");
                }

                return Open(connectionString);
            }

            var parts = username.Split('\\', 2);
            var (domain, user) = parts.Length == 2 ? (parts[0], parts[1]) : (".", parts[0]);
            if (!LogonUser(user, domain, password, 9 /* LOGON32_LOGON_NEW_CREDENTIALS */, 3 /* LOGON32_PROVIDER_WINNT50 */, out var token))
            {
                return (false, $"Logon failed for {username} (error {Marshal.GetLastWin32Error()}).");
            }

            using (token)
            {
                return WindowsIdentity.RunImpersonated(token, () => Open(connectionString));
            }
        }
        catch (Exception e)
        {
            return (false, e.Message);
        }
    }

    private static (bool, string) Open(string connectionString)
    {
        try
        {
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            return (true, string.Empty);
        }
        catch (Exception e)
        {
            return (false, e.Message);
        }
    }

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out SafeAccessTokenHandle token);
}
