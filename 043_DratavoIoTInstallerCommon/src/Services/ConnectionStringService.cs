/*
 * Checks SQL Server connection settings for the installer and rewrites the database connection
 * settings of installed services. TestBasicConnectionAsync validates the input, sysadmin role,
 * server version and database states against master. It then probes each known product database
 * through TestConnectionToDbAsync and stops at the first error. ChangeConnectionStringAsync stops
 * each service, re-encrypts a certificate for one service through ReEncryptLsCertAsync while the
 * old settings are still on disk, writes the new settings and restarts the service. SqlTestResult
 * carries either an error message or the validated settings together with the database list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Windows.Utilities;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.LoggingService.Models;

namespace Dratavo.IoT.Installer.Common.Services
{
    public class ConnectionStringService : IConnectionStringService
    {
        /// <summary>
        /// Inside a static field initializer the current method belongs to this class, so
        /// DeclaringType is ConnectionStringService and log entries carry this class as their
        /// source.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IWatchdogService WatchdogService { get; }

        private InstallerActionFactory InstallerActionFactory { get; }

        public ConnectionStringService(IWatchdogService watchdogService, InstallerActionFactory installerActionFactory)
        {
            WatchdogService = watchdogService;
            InstallerActionFactory = installerActionFactory;
        }

        /// <summary>
        /// Returns an ERROR result with a translated message at the first failing check, and
        /// exceptions raised inside the connection steps become results instead of propagating.
        /// Only a SUCCESS result carries the credentials, the master connection string and the
        /// server version. translate maps resource keys to text, and some of those texts are format
        /// strings filled with a user id, role names or an exception message.
        /// </summary>
        public async Task<SqlTestResult> TestBasicConnectionAsync(string sqlServerName, bool isIntegratedSecurity, string sqlUsername,
                                                                  string sqlPassword, bool requiresSqlServerLocally,
                                                                  Func<string, string> translate)
        {
            if (string.IsNullOrEmpty(sqlServerName))
            {
                return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_EmptyServerName"), null);
            }

            // The locality check runs only when the caller requires a local server, and it comes
            // before the credential check, so a remote name fails here even when the credentials
            // are empty.
            if (requiresSqlServerLocally && !SQLServerHelper.SqlServerIsLocal(sqlServerName, Log.Wrap()))
            {
                return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_SQLServerNotLocal"), null);
            }

            // A username and password are needed only for SQL authentication; with integrated
            // security both may be empty.
            if (!isIntegratedSecurity && (string.IsNullOrEmpty(sqlUsername) || string.IsNullOrEmpty(sqlPassword)))
            {
                return new SqlTestResult(SqlTestStatus.ERROR, translate("Common_EmptyUsernamePassword"), null);
            }

            // Connecting to master lets the test pass before any product database exists; the same
            // string is reused for the role check, the version read and the database listing.
            var (connectionString, loggableConnectionString) = SQLHelper.BuildSQLConnectionStringLegacy(isIntegratedSecurity, sqlServerName, "master", sqlUsername, sqlPassword, null);

            string sqlServerVersion;
            try
            {
                // Only the loggable variant is written to the log; connectionString itself is what
                // the connection uses.
                Log.Debug("testing connection string: {LoggableConnectionString}", loggableConnectionString);
                if (isIntegratedSecurity)
                {
                    // The sysadmin check runs before the version check, so a user without the role
                    // gets the role message even on an unsupported server. On failure the role
                    // text and the Windows group detail are joined by a newline and formatted with
                    // the user id and the comma-separated role names returned by the check.
                    var (roleExists, userId, roleNames) = await SQLHelper.DoesCurrentWindowsUserHasSysAdminRoleAsync(connectionString);
                    if (!roleExists)
                    {
                        var missingRolesString = string.Join(", ", roleNames);
                        return new SqlTestResult(SqlTestStatus.ERROR,
                                                 string.Format(CultureInfo.CurrentCulture, $"{translate("Invalid_SQL_Role")}{Environment.NewLine}{translate("DBSQL_WindowsGroup_Detail")}",
                                                               userId, missingRolesString), null);
                    }
                }
                else
                {
                    var (roleExists, username) = await SQLHelper.DoesCurrentSqlUserHaveSysAdminRoleAsync(connectionString);
                    if (!roleExists)
                    {
                        return new SqlTestResult(SqlTestStatus.ERROR, string.Format(CultureInfo.CurrentCulture, translate("Invalid_SQL_Role"), username), null);
                    }
                }

                // A separate connection is opened after the role check, and ServerVersion can only
                // be read once it is open.
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();

                sqlServerVersion = connection.ServerVersion;
                // The major version is the text before the first dot. For example, "15.00.2000"
                // gives index 2 and major 15, which passes, while "13.0.5026" gives 13 and is
                // rejected below. A missing dot or a dot at position 0 makes the version unknown.
                var indexOfFirstDot = sqlServerVersion.IndexOf('.');
                if (indexOfFirstDot <= 0)
                {
                    return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_UnknownVersion"), null);
                }

                if (!int.TryParse(sqlServerVersion.AsSpan(0, indexOfFirstDot), out var majorVersion))
                {
                    return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_UnknownVersion"), null);
                }

                if (majorVersion < 14)
                {
                    return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_InvalidVersion"), null);
                }

                // The full version string is only logged and does not affect the result.
                const string query = "SELECT @@VERSION";
                using var command = new SqlCommand(query, connection);
                var result = await command.ExecuteScalarAsync();
                Log.Debug("DB version: {Res}", result);
            }
            catch (SqlException sqlExp)
            {
                // The invalid-credentials error number gets its own message; for any other SQL
                // error number, the server's message is embedded in the generic SQL text.
                if (sqlExp.Number == SQLHelper.sqlInvalidCredCode)
                {
                    return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_ConnectFailed_Message"), null);
                }
                else
                {
                    return new SqlTestResult(SqlTestStatus.ERROR, string.Format(CultureInfo.CurrentCulture, translate("DBSQL_SQLException"), sqlExp.Message), null);
                }
            }
            catch (Exception exp)
            {
                return new SqlTestResult(SqlTestStatus.ERROR, string.Format(CultureInfo.CurrentCulture, translate("Common_Exception"), exp.Message), null);
            }

            // Starting with an empty list means the error result below reports no databases when
            // the listing fails.
            var existingDbs = new List<(string, string)>();
            try
            {
                existingDbs = await SQLHelper.ListDatabasesAsync(connectionString, ConnectDbs.All);
            }
            catch (Exception exp)
            {
                return new SqlTestResult(SqlTestStatus.ERROR, string.Format(CultureInfo.CurrentCulture, translate("Common_Exception"), exp.Message), existingDbs);
            }

            // check all databases online
            if (existingDbs.Any(db => db.Item2 == "OFFLINE"))
            {
                // One listed database in the OFFLINE state blocks the whole test; the list is
                // still returned so the caller can see it.
                return new SqlTestResult(SqlTestStatus.ERROR, string.Format(CultureInfo.CurrentCulture, translate("DBSQL_OfflineDB")), existingDbs);
            }

            // Identify the migration status of each database
            var testResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectManagementServer", true, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            // Each probe returns null when its database is absent, is not ONLINE or answers the
            // migration query. A non-null result is an error that ends the sequence, so later
            // databases are not probed. The boolean picks the EF Core migration record for some
            // databases and a custom migration record for others.
            if (testResult != null)
            {
                return testResult;
            }

            testResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectDeviceStateHistory", false, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (testResult != null)
            {
                return testResult;
            }

            testResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectLoggingService", false, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (testResult != null)
            {
                return testResult;
            }

            testResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectDeviceTypeDefinition", true, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (testResult != null)
            {
                return testResult;
            }

            testResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectFileStoreService", true, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (testResult != null)
            {
                return testResult;
            }

            testResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectAuditLoggingHistory", false, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (testResult != null)
            {
                return testResult;
            }

            // The internal constructor leaves Status at its default, so Status is set explicitly
            // here along with the validated settings.
            return new SqlTestResult(existingDbs)
            {
                Status = SqlTestStatus.SUCCESS,
                Message = string.Empty,
                IsIntegratedSecurity = isIntegratedSecurity,
                Username = sqlUsername,
                Password = sqlPassword,
                Server = sqlServerName,
                ConnectionString = connectionString,
                SqlServerVersion = sqlServerVersion
            };
        }

        /// <summary>
        /// A database missing from the list, or listed in a state other than ONLINE, is skipped and
        /// counts as fine; only a failing migration query produces an error. The migration status
        /// is only logged, so any readable answer passes.
        /// </summary>
        private async Task<SqlTestResult> TestConnectionToDbAsync(List<(string DbName, string Status)> existingDbs,
                                                                  string dbName, bool useEf, string sqlServerName, bool isIntegratedSecurity, string sqlUsername, string sqlPassword, Func<string, string> translate)
        {
            if (existingDbs.Any(db => db.DbName == dbName && db.Status == "ONLINE"))
            {
                // This connection string targets the database itself rather than master, with the
                // same credentials as the basic test.
                var (connectionString, loggableConnectionString) =
                    SQLHelper.BuildSQLConnectionStringLegacy(isIntegratedSecurity, sqlServerName, dbName, sqlUsername, sqlPassword);

                try
                {
                    string migrationStatus;
                    if (useEf)
                    {
                        migrationStatus = await SQLHelper.GetLatestEfCoreMigrationRecordAsync(connectionString);
                    }
                    else
                    {
                        migrationStatus = await SQLHelper.GetLatestCustomMigrationRecordAsync(connectionString);
                    }

                    Log.Debug("{DbName} DB migration status: {MigrationStatus}", dbName, migrationStatus);
                }
                catch (Exception exp)
                {
                    // The error is logged with the loggable connection string, and the returned
                    // result keeps the database list.
                    Log.Error(exp, "query to {ConnectionStringLoggableConnectionString} failed", loggableConnectionString);
                    return new SqlTestResult(SqlTestStatus.ERROR, string.Format(CultureInfo.CurrentCulture, translate("Common_Exception"), exp.Message), existingDbs);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the server, the integrated-security flag and, for SQL authentication only, the
        /// user id from the AppSettings section of the service's JSON config, which is located from
        /// its executable path; the password is not read. Returns false on any exception, for
        /// example when useWindowsIntegratedSecurity is missing or not a boolean and bool.Parse
        /// throws. Out values assigned before the failure, such as server, keep what was read.
        /// </summary>
        public bool TryExtractConnectionStringNoPassword(string servicePath, out string server, out string sqlUsername, out bool isIntegratedSec)
        {
            server = null;
            sqlUsername = null;
            isIntegratedSec = false;

            try
            {
                var settingsFilePath = Paths.GetPathForAppConfigJson(Paths.GetNameFromExecPath(servicePath));
                var jsonReader = new JsonConfig(Log.Wrap());

                server = jsonReader.ExtractSettingFromJsonFile(settingsFilePath,
                                                               "dbServerName",
                                                               "AppSettings");

                isIntegratedSec = bool.Parse(jsonReader.ExtractSettingFromJsonFile(settingsFilePath,
                                                                                   "useWindowsIntegratedSecurity",
                                                                                   "AppSettings"));

                // With integrated security, sqlUsername stays null.
                if (!isIntegratedSec)
                {
                    sqlUsername = jsonReader.ExtractSettingFromJsonFile(settingsFilePath,
                                                                        "dbUserId",
                                                                        "AppSettings");
                }

                return true;
            }
            catch (Exception exp)
            {
                Log.Warning("Cannot extract connection string information: {ExMessage}", exp.Message);
            }

            return false;
        }

        /// <summary>
        /// Services are processed one at a time in the given order. A failure to start is collected
        /// and reported after the loop. Any other exception is logged and rethrown at once, and the
        /// remaining services are not processed. When startService is false, services are neither
        /// stopped nor started, and only their configs change.
        /// </summary>
        public async Task ChangeConnectionStringAsync(IEnumerable<ServiceDescription> serviceNames, string server,
                                                      string sqlUsername, string sqlPassword, bool isIntegratedSec,
                                                      Action<string> statusUpdate, bool startService = true,
                                                      FileContainer container = null, bool skipLsCertReEncryption = false)
        {
            // A null container falls back to the shared PassthroughFileContainer instance for path
            // resolution and the protector lookup.
            container ??= PassthroughFileContainer.Instance;

            var failedToStart = new List<string>();
            // Null credentials become empty strings so that the dbUserId override and the password
            // encryption always get a string; for example, integrated security with a null user
            // writes an empty dbUserId.
            sqlUsername ??= string.Empty;
            sqlPassword ??= string.Empty;

            // One dictionary is shared by all services. dbPasswordSecured is added and overwritten
            // inside the loop because each service's encrypted password comes from that service's
            // own protector.
            var configOverrides = new Dictionary<string, string>
            {
                { "dbServerName", server },
                { "dbUserId", sqlUsername },
                { "useWindowsIntegratedSecurity", isIntegratedSec.ToString() },
            };

            foreach (var service in serviceNames)
            {
                try
                {
                    statusUpdate($"Updating connection string for {service.DisplayName}...");
                    var serviceName = Paths.GetNameFromExecPath(service.PathName);

                    var appsettingsPath = container.ResolvePath(Paths.GetPathForAppConfigJson(serviceName));

                    // get data provider before applying
                    var configProtector = InstallerExtras.GetConfigDataProtector(appsettingsPath, serviceName, container);
                    // The protector is built from the service's config as it stands before the
                    // update, and ReEncryptLsCertAsync also uses it to decrypt the old password
                    // still stored there.
                    configOverrides["dbPasswordSecured"] = configProtector.Encrypt(sqlPassword);

                    // Update connection strings
                    if (startService)
                    {
                        statusUpdate($"Waiting for {service.DisplayName} to stop...");
                        WatchdogService.StopService(service.ServiceName);
                    }

                    statusUpdate($"Changing connection string for {service.DisplayName}...");
                    // This step must run before UpdateAppSettingsConfig, because
                    // ReEncryptLsCertAsync reads the old server, user and encrypted password from
                    // the same file to rebuild the old protector; after the update it would read
                    // the new values. It applies only to the service named SOTICONNECTLS, and the
                    // caller can skip it.
                    if (!skipLsCertReEncryption && service.ServiceName == "SOTICONNECTLS")
                    {
                        await ReEncryptLsCertAsync(appsettingsPath, configProtector, server, sqlUsername, sqlPassword,
                                                   isIntegratedSec, container);
                    }

                    AppConfigHelper.UpdateAppSettingsConfig(appsettingsPath, configOverrides);

                    if (startService)
                    {
                        statusUpdate($"Waiting for {service.DisplayName} to start...");
                        var statusTransform = WatchdogService.StartService(service.ServiceName);
                        // A start failure does not stop the loop; the display name is kept for the
                        // exception thrown after all services are processed.
                        if (!statusTransform.Success)
                        {
                            failedToStart.Add(service.DisplayName);
                        }
                    }
                }
                catch (Exception exp)
                {
                    Log.Error(exp, "Failed to update connection string for {Service}: {Message}", service.ServiceName, exp.Message);

                    throw;
                }
            }

            if (failedToStart.Count > 0)
            {
                // This is thrown only after every service's config has been written. For example,
                // two failures give a message ending in "A,B", with display names joined by commas
                // and no spaces.
                throw new Exception(
                        $"Connection strings are updated but the following services failed to start:{Environment.NewLine}" +
                        $"{string.Join(',', failedToStart)}");
            }
        }

        /// <summary>
        /// Moves the active certificate's stored content from a protector derived from the old
        /// connection settings to one derived from the new settings. It does nothing for installs
        /// older than V2024_1_0, when no active certificate exists, or when the certificate already
        /// decrypts with the new protector.
        /// </summary>
        private async Task ReEncryptLsCertAsync(string appSettingsPath, BaseDataProtector configProtector,
                                                string newServer, string newSqlUsername, string newSqlPassword,
                                                bool newIntergatedSec, FileContainer container)
        {
            var existingVersion = VersionHelper.GetExistingVersion(container);
            if (existingVersion < VersionOrder.V2024_1_0)
            {
                return;
            }

            // Existing lsDataProtector setup
            var dbName = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "dbName");
            // Together with dbName, these are the old values still in the file; dbName is reused
            // unchanged for the new connection because only the server and credentials change.
            var dbServer = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "dbServerName");
            var username = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "dbUserId");
            var encryptedPassword = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath,
                                                                                 "dbPasswordSecured");
            // The password is decrypted with the protector the caller built from this same file
            // before it was rewritten.
            var decryptedPassword = configProtector.Decrypt(encryptedPassword);
            // A missing or unparsable flag is treated as SQL authentication.
            if (!bool.TryParse(AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath,
                                                                            "useWindowsIntegratedSecurity"),
                               out var integratedSec))
            {
                integratedSec = false;
            }

            var oldLsProtector = LsConnectionStringDataProtector.GetDataProtector(dbServer, dbName, username, decryptedPassword, integratedSec);

            // New lsDataProtector setup
            var (newDbConnStr, _) = SQLHelper.BuildSQLConnectionStringLegacy(newIntergatedSec, newServer, dbName, newSqlUsername, newSqlPassword);
            // Certificates are looked up through the new connection, so the new server and
            // credentials must already work; only the first active certificate is handled.
            var activeCerts =
                await SQLHelper.GetActiveHttpConnectCertificatesAsync(newDbConnStr, ComponentType.LicenseManagementService);

            var activeCert = activeCerts.FirstOrDefault();
            if (activeCert == null)
            {
                return;
            }

            var newLsProtector = LsConnectionStringDataProtector.GetDataProtector(newServer, dbName, newSqlUsername, newSqlPassword, newIntergatedSec);
            // If the certificate already decrypts under the new protector, nothing is rewritten,
            // so a repeated run stops here.
            var needsReEncryption = await DoesLsCertNeedsReEncryptionAsync(newLsProtector, newDbConnStr, activeCert);
            if (!needsReEncryption)
            {
                Log.Information("LS cert re-encryption is not needed");
                return;
            }

            // The content is fetched through the new connection but decrypted with the old
            // protector. Null content means the old settings cannot read it, and the exception
            // thrown below reaches ChangeConnectionStringAsync, which logs and rethrows it.
            var (pfxBytes, passphrase) =
                await SQLHelper.FetchActiveCertificateContentAsync(newDbConnStr, true, null,
                                                                   activeCert.CertificateType.ToString(),
                                                                   activeCert.Protocol.ToString(), oldLsProtector);
            if (pfxBytes == null || passphrase == null)
            {
                Log.Error("Failed to decrypt existing LS cert");
                throw new InstallerBaseException(InstallerErrorCode.FailToDecryptCertificate,
                                                 "Failed to decrypt existing LS certificate");
            }

            // The certificate is loaded with the decrypted passphrase and the Exportable key
            // storage flag, so its key can be exported from this object.
            var pfxCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(pfxBytes, passphrase,
                                                                                             System.Security.Cryptography.X509Certificates
                                                                                                 .X509KeyStorageFlags
                                                                                                 .Exportable);
            // The subject text joins the component name, protocol and certificate type; the save
            // action receives the new protector, so the stored copy is written through it.
            var subjectName =
                $"{Enum.GetName(typeof(ComponentType), ComponentType.LicenseManagementService)}  {activeCert.Protocol} {activeCert.CertificateType}";
            await InstallerActionFactory.GetSaveCertificateFromInstallerAction(null).SaveCertificateFromInstallerAsync(newDbConnStr, pfxCert,
                                                                                                                    Enum.GetName(typeof(CertificateType),
                                                                                                                         activeCert.
                                                                                                                             CertificateType),
                                                                                                                    activeCert.FileName, passphrase,
                                                                                                                    subjectName,
                                                                                                                    Enum.GetName(
                                                                                                                        typeof(Protocol),
                                                                                                                        activeCert.Protocol),
                                                                                                                    activeCert.RootThumbprint,
                                                                                                                    dataProtector: newLsProtector);
        }

        /// <summary>
        /// Returns false only when fetching the active certificate with the new protector yields
        /// both the bytes and the passphrase; null content or any exception means the stored copy
        /// still needs re-encryption.
        /// </summary>
        private async Task<bool> DoesLsCertNeedsReEncryptionAsync(BaseDataProtector newLsProtector, string connectionStr, CertificateInstallerDto cert)
        {
            try
            {
                var (pfxBytes, passphrase) =
                    await SQLHelper.FetchActiveCertificateContentAsync(connectionStr, true, null,
                                                                       cert.CertificateType.ToString(),
                                                                       cert.Protocol.ToString(), newLsProtector);
                return pfxBytes == null || passphrase == null;
            }
            catch (Exception e)
            {
                Log.Debug("Active LS cert {CertType} {CertProtocol} {CertThumbprint} is not compatible with new data protector. Re-encryption is needed. Error is {Error}",
                          cert.CertificateType, cert.Protocol, cert.Thumbprint, e.Message);

                return true;
            }
        }
    }

    /// <summary>
    /// Holds the outcome of TestBasicConnectionAsync. ExistingDbs is never null because both
    /// constructors replace a null list with an empty one, and its private setter keeps it from
    /// being replaced from outside.
    /// </summary>
    public class SqlTestResult
    {
        public SqlTestResult(SqlTestStatus status, string message, List<(string DbName, string Status)> existingDbs)
        {
            Status = status;
            Message = message;
            ExistingDbs = existingDbs ?? new List<(string, string)>();
        }

        internal SqlTestResult(List<(string DbName, string Status)> existingDbs)
        {
            ExistingDbs = existingDbs ?? new List<(string, string)>();
        }

        public SqlTestStatus Status { get; set; }

        public string Message { get; set; }

        public bool IsIntegratedSecurity { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Server { get; set; }

        public string ConnectionString { get; set; }

        public string SqlServerVersion { get; set; }

        public List<(string DbName, string Status)> ExistingDbs { get; private set; }

        /// <summary>
        /// A database counts as present only when it is listed as ONLINE, the same rule
        /// TestConnectionToDbAsync uses; the name comparison is exact and case-sensitive.
        /// </summary>
        public bool CheckDbPresent(string dbName)
        {
            return ExistingDbs.Any(db => db.DbName == dbName && db.Status == "ONLINE");
        }

        public override string ToString()
        {
            return $"DB test result: {Status} {Message}";
        }
    }
}
