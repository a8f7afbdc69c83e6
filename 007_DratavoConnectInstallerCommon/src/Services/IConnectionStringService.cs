/*
 * Declares the installer's SQL Server connection operations: testing a connection before use,
 * reading server and credential details from an installed service's path without the password, and
 * rewriting the connection string for a set of services.
 */
using Dratavo.Connect.Common.HostAccess;

namespace Dratavo.Connect.Installer.Common.Services;

public interface IConnectionStringService
{
    Task<SqlTestResult> TestBasicConnectionAsync(string sqlServerName, bool isIntegratedSecurity, string sqlUsername, string sqlPassword, bool requiresSqlServerLocally, Func<string, string> translate);

    bool TryExtractConnectionStringNoPassword(string servicePath, out string server, out string sqlUsername, out bool isIntegratedSec);

    /// <summary>
    /// By default, each service is started afterwards, no file container is used and certificate
    /// re-encryption is not skipped; progress goes to statusUpdate.
    /// </summary>
    Task ChangeConnectionStringAsync(IEnumerable<ServiceDescription> serviceNames, string server, string sqlUsername, string sqlPassword, bool isIntegratedSec, Action<string> statusUpdate, bool startService = true, FileContainer? container = null, bool skipLsCertReEncryption = false);
}
