/*
 * Checks SQL Server connection settings and rewrites the database settings of installed services.
 * TestBasicConnectionAsync checks the inputs, connects to master, checks the sysadmin role and the
 * server's major version, lists the databases and then probes each known product database that is
 * ONLINE; the first failing check ends the test with an ERROR result. ChangeConnectionStringAsync
 * goes through the services one at a time: it encrypts the password with that service's config
 * protector, optionally stops the service, writes the new settings and starts it again. For the
 * service named "SOTICONNECTLS" it first re-encrypts the active management server certificate, and
 * this must happen before the settings file is rewritten because ReEncryptLsCertAsync reads the
 * current settings from that file.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common.Services
{
    public class ConnectionStringService : IConnectionStringService
    {
        /// <summary>
        /// Stops and starts each service around its config change when ChangeConnectionStringAsync
        /// runs with startService set.
        /// </summary>
        private IWatchdogService WatchdogService { get; }
        /// <summary>
        /// Supplies the save-certificate action that ReEncryptLsCertAsync uses to store the
        /// certificate again under the new protector.
        /// </summary>
        private InstallerActionFactory InstallerActionFactory { get; }
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        public ConnectionStringService(IWatchdogService watchdogService, InstallerActionFactory installerActionFactory)
        {
            WatchdogService = watchdogService;
            InstallerActionFactory = installerActionFactory;
        }

        /// <summary>
        /// Each failed check returns an ERROR result whose message comes from translate, which maps
        /// a message key to text. Only when every step passes does the result carry the
        /// credentials, the master connection string, the server version and the database list.
        /// </summary>
        public async Task<SqlTestResult> TestBasicConnectionAsync(
            string sqlServerName,
            bool isIntegratedSecurity,
            string sqlUsername,
            string sqlPassword,
            bool requiresSqlServerLocally,
            Func<string, string> translate
        )
        {
            // An empty server name is rejected before any network access takes place.
            if (string.IsNullOrEmpty(sqlServerName))
            {
                return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_EmptyServerName"), null);
            }

            // The server-is-local check runs only when the caller requires a local SQL Server.
            if (requiresSqlServerLocally && !SQLServerHelper.SqlServerIsLocal(sqlServerName, Log.Wrap()))
            {
                return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_SQLServerNotLocal"), null);
            }

            // SQL authentication needs both a username and a password. With integrated security
            // both values are ignored here.
            if (!isIntegratedSecurity)
            {
                if (string.IsNullOrEmpty(sqlUsername) || string.IsNullOrEmpty(sqlPassword))
                {
                    return new SqlTestResult(SqlTestStatus.ERROR, translate("Common_EmptyUsernamePassword"), null);
                }
            }

            (string connString, string loggableConnectionString) connectionStringOptionsMaster  = SQLHelper.BuildSQLConnectionStringLegacy(
                isIntegratedSecurity,
                sqlServerName,
                "master",
                sqlUsername,
                sqlPassword
            );
            // This is assigned only inside the try block, and every path that leaves the try
            // without assigning it returns early, so it is always set when the success result is
            // built.
            string serverVersion;

            try
            {
                Log.Debug("testing connection string: {LoggableConnectionString}", connectionStringOptionsMaster .loggableConnectionString);
                // The role check runs before the version check. For Windows authentication the
                // error message adds the user SID and the comma-joined database-level groups as
                // format arguments {0} and {1}.
                if (isIntegratedSecurity)
                {
                    (bool isSufficient, string userSid, List<string> dbLevelGroups) = await SQLHelper.DoesCurrentWindowsUserHasSysAdminRoleAsync(connectionStringOptionsMaster .connString);
                    if (!isSufficient)
                    {
                        var groups = string.Join(", ", dbLevelGroups);
                        return new SqlTestResult(SqlTestStatus.ERROR, string.Format(
                            CultureInfo.CurrentCulture,
                            translate("Invalid_SQL_Role") + Environment.NewLine + translate("DBSQL_WindowsGroup_Detail"),
                            userSid,
                            groups
                        ), null);
                    }
                }
                else
                {
                    (bool isSufficient, string userName) = await SQLHelper.DoesCurrentSqlUserHaveSysAdminRoleAsync(connectionStringOptionsMaster .connString);
                    if (!isSufficient)
                    {
                        return new SqlTestResult(SqlTestStatus.ERROR, string.Format(
                            CultureInfo.CurrentCulture,
                            translate("Invalid_SQL_Role"),
                            userName
                        ), null);
                    }
                }

                // A separate connection is opened to read ServerVersion; the role checks above
                // receive only the connection string.
                using (var connection = new Microsoft.Data.SqlClient.SqlConnection(connectionStringOptionsMaster .connString))
                {
                    await connection.OpenAsync();
                    serverVersion = connection.ServerVersion;

                    // ServerVersion is expected to look like "14.00.1000", where dotIndex is 2 and
                    // the major part is "14". A value with no dot (-1) or a leading dot (0) counts
                    // as an unknown version.
                    int dotIndex = serverVersion.IndexOf('.');
                    if (dotIndex <= 0)
                    {
                        return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_UnknownVersion"), null);
                    }

                    if (!int.TryParse(serverVersion.AsSpan()[..dotIndex], out int majorVersion))
                    {
                        return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_UnknownVersion"), null);
                    }

                    // Any major version below 14 is rejected. For example, "13.00.5026" parses to
                    // 13 and gives DBSQL_InvalidVersion.
                    if (majorVersion < 14)
                    {
                        return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_InvalidVersion"), null);
                    }

                    // The full @@VERSION text is only logged and plays no part in the decision.
                    using (var command = new Microsoft.Data.SqlClient.SqlCommand("SELECT @@VERSION", connection))
                    {
                        var result = await command.ExecuteScalarAsync();
                        Log.Debug("DB version: {Res}", result);
                    }
                }
            }
            catch (Microsoft.Data.SqlClient.SqlException exception)
            {
                // The SQL error number for invalid credentials gets its own message. Any other
                // SqlException shows the server's message text instead.
                if (exception.Number == SQLHelper.sqlInvalidCredCode)
                {
                    return new SqlTestResult(SqlTestStatus.ERROR, translate("DBSQL_ConnectFailed_Message"), null);
                }
                return new SqlTestResult(SqlTestStatus.ERROR, string.Format(
                    CultureInfo.CurrentCulture,
                    translate("DBSQL_SQLException"),
                    exception.Message
                ), null);
            }
            catch (Exception ex)
            {
                return new SqlTestResult(SqlTestStatus.ERROR, string.Format(
                    CultureInfo.CurrentCulture,
                    translate("Common_Exception"),
                    ex.Message
                ), null);
            }

            // This starts as an empty list so the catch below can still attach a non-null list to
            // its result.
            List<(string name, string state)> existingDbs = new List<(string name, string state)>();
            try
            {
                existingDbs = await SQLHelper.ListDatabasesAsync(
                    connectionStringOptionsMaster .connString,
                    ConnectDbs.All
                );
            }
            catch (Exception ex)
            {
                return new SqlTestResult(SqlTestStatus.ERROR, string.Format(
                    CultureInfo.CurrentCulture,
                    translate("Common_Exception"),
                    ex.Message
                ), existingDbs);
            }
            // A single OFFLINE database among those listed with ConnectDbs.All fails the whole
            // test, before any per-database probing.
            if (existingDbs.Any(db => db.state == "OFFLINE"))
            {
                return new SqlTestResult(SqlTestStatus.ERROR, string.Format(
                    CultureInfo.CurrentCulture,
                    translate("DBSQL_OfflineDB")
                ), existingDbs);
            }

            // Six product databases are probed in a fixed order, and the first failure is
            // returned. The bool argument chooses between the EF Core migration history and the
            // custom migration record. Databases that are absent or not ONLINE are skipped.
            SqlTestResult? dbTestResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectManagementServer", true, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (dbTestResult != null)
            {
                return dbTestResult;
            }

            dbTestResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectDeviceStateHistory", false, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (dbTestResult != null)
            {
                return dbTestResult;
            }

            dbTestResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectLoggingService", false, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (dbTestResult != null)
            {
                return dbTestResult;
            }
            dbTestResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectDeviceTypeDefinition", true, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (dbTestResult != null)
            {
                return dbTestResult;
            }

            dbTestResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectFileStoreService", true, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (dbTestResult != null)
            {
                return dbTestResult;
            }
            dbTestResult = await TestConnectionToDbAsync(existingDbs, "DratavoConnectAuditLoggingHistory", false, sqlServerName, isIntegratedSecurity, sqlUsername, sqlPassword, translate);
            if (dbTestResult != null)
            {
                return dbTestResult;
            }

            // The internal constructor is used here, so Status and Message are set explicitly, and
            // Message is empty on success.
            return new SqlTestResult(existingDbs)
            {
                Status = SqlTestStatus.SUCCESS,
                Message = string.Empty,
                IsIntegratedSecurity = isIntegratedSecurity,
                Username = sqlUsername,
                Password = sqlPassword,
                Server = sqlServerName,
                ConnectionString = connectionStringOptionsMaster .connString,
                SqlServerVersion = serverVersion
            };
        }

        /// <summary>
        /// Returns null when the database is not listed as ONLINE under exactly this name, or when
        /// its latest migration record can be read. Any exception becomes an ERROR result. The
        /// migration value itself is only logged.
        /// </summary>
        private async Task<SqlTestResult?> TestConnectionToDbAsync(
            List<(string name, string state)> existingDbs,
            string dbName,
            bool useEf,
            string sqlServerName,
            bool isIntegratedSecurity,
            string sqlUsername,
            string sqlPassword,
            Func<string, string> translate
        )
        {
            if (existingDbs.Any(db => db.name == dbName && db.state == "ONLINE"))
            {
                (string connString, string loggableConnectionString) connectionString = SQLHelper.BuildSQLConnectionStringLegacy(
                    isIntegratedSecurity,
                    sqlServerName,
                    dbName,
                    sqlUsername,
                    sqlPassword
                );
                try
                {
                    string recentMigration;
                    if (useEf)
                    {
                        recentMigration = await SQLHelper.GetLatestEfCoreMigrationRecordAsync(connectionString.connString);
                    }
                    else
                    {
                        recentMigration = await SQLHelper.GetLatestCustomMigrationRecordAsync(connectionString.connString);
                    }
                    Log.Debug("{DbName} DB migration status: {MigrationStatus}", dbName, recentMigration);

                }
                catch (Exception e)
                {
                    // The loggable form of the connection string is logged; the raw form, which
                    // may hold the password, is not.
                    Log.Error(e, "query to {ConnectionStringLoggableConnectionString} failed", connectionString.loggableConnectionString);
                    return new SqlTestResult(SqlTestStatus.ERROR, string.Format(
                        CultureInfo.CurrentCulture,
                        translate("Common_Exception"),
                        e.Message
                    ), existingDbs);
                }
            }

            return null;
        }


        /// <summary> Read the sql server name, username and auth type from the service's config file </summary>
        /// <param name="servicePath">The service ImagePath entry</param>
        /// <param name="server">The sql server read from the config</param>
        /// <param name="sqlUsername">The username read from the config</param>
        /// <param name="isIntegratedSec">The authtype read from the config</param>
        public bool TryExtractConnectionStringNoPassword(string servicePath, out string? server, out string? sqlUsername, out bool isIntegratedSec)
        {
            // The out values start empty so that a failure before they are read leaves null or
            // false. Values read before an exception keep what they were given.
            server = null;
            sqlUsername = null;
            isIntegratedSec = false;

            try
            {
                // The service name is taken from the service's executable path, and the
                // appsettings path is derived from that name.
                string serviceName = Paths.GetNameFromExecPath(servicePath);

                string configFilePath = Paths.GetPathForAppConfigJson(serviceName);
                var jsonConfig = new JsonConfig(Log.Wrap());
                server = jsonConfig.ExtractSettingFromJsonFile(configFilePath, "dbServerName", "AppSettings");
                // bool.Parse throws on a missing or non-boolean value. That exception is caught
                // below, so the method returns false even though server may already be set.
                isIntegratedSec = bool.Parse(jsonConfig.ExtractSettingFromJsonFile(configFilePath, "useWindowsIntegratedSecurity", "AppSettings"));
                // The username is read only for SQL authentication and stays null under integrated
                // security.
                if (!isIntegratedSec)
                {
                    sqlUsername = jsonConfig.ExtractSettingFromJsonFile(configFilePath, "dbUserId", "AppSettings");
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning("Cannot extract connection string information: {ExMessage}", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Processes the services in order. Any exception other than a failed start aborts the loop
        /// and is rethrown, which leaves later services unchanged and can leave the current service
        /// stopped. Failed starts are collected and reported together at the end.
        /// </summary>
        public async Task ChangeConnectionStringAsync(IEnumerable<ServiceDescription> serviceNames, string server, string sqlUsername, string sqlPassword, bool isIntegratedSec, Action<string> statusUpdate, bool startService = true, FileContainer? container = null, bool skipLsCertReEncryption = false)
        {
            // Without a container, paths are resolved through PassthroughFileContainer.Instance.
            container ??= PassthroughFileContainer.Instance;

            List<string> failedToStart = new List<string>();

            // Null credentials become empty strings, so the override values and the encryption
            // input are never null.
            sqlUsername = sqlUsername ?? string.Empty;
            sqlPassword = sqlPassword ?? string.Empty;

            // One overrides dictionary is shared by all services. Only dbPasswordSecured changes
            // per service, because each service's protector encrypts the password differently.
            var configOverrides = new Dictionary<string, string>()
            {
                { "dbServerName", server },
                { "dbUserId", sqlUsername },
                { "useWindowsIntegratedSecurity", isIntegratedSec.ToString() }
            };

            foreach (var service in serviceNames)
            {
                try
                {
                    statusUpdate("Updating connection string for " + service.DisplayName + "...");

                    string serviceName = Paths.GetNameFromExecPath(service.PathName);

                    string appsettingsPath = container.ResolvePath(Paths.GetPathForAppConfigJson(serviceName));
                    // The protector is built for this particular service's appsettings file, so it
                    // must be obtained inside the loop.
                    var configProtector = InstallerExtras.GetConfigDataProtector(appsettingsPath, serviceName, container);
                    configOverrides["dbPasswordSecured"] = configProtector.Encrypt(sqlPassword);

                    // First stop the service
                    if (startService)
                    {
                        statusUpdate("Waiting for " + service.DisplayName + " to stop...");
                        // When startService is false, the config is rewritten without stopping or
                        // starting the service.
                        WatchdogService.StopService(service.ServiceName);
                    }

                    statusUpdate("Changing connection string for " + service.DisplayName + "...");
                    // The certificate step must run before UpdateAppSettingsConfig, because
                    // ReEncryptLsCertAsync reads the old server, user, password and auth type from
                    // this same file to rebuild the old protector.
                    if (!skipLsCertReEncryption && service.ServiceName == "SOTICONNECTLS")
                    {
                        await ReEncryptLsCertAsync(appsettingsPath, configProtector, server, sqlUsername, sqlPassword, isIntegratedSec, container);
                    }

                    AppConfigHelper.UpdateAppSettingsConfig(appsettingsPath, configOverrides);

                    // And now start it back up
                    if (startService)
                    {
                        statusUpdate("Waiting for " + service.DisplayName + " to start...");
                        // A failed start is recorded rather than thrown, so the remaining services
                        // are still updated.
                        if (!WatchdogService.StartService(service.ServiceName).Success)
                        {
                            failedToStart.Add(service.DisplayName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to update connection string for {Service}: {Message}", service.ServiceName, ex.Message);
                    throw;
                }
            }

            if (failedToStart.Count > 0)
            {
                // This runs only after every service has been processed, and lists the display
                // names of the services that failed to start, joined by commas.
                throw new Exception("Connection strings are updated but the following services failed to start:"
                    + Environment.NewLine
                    + string.Join<string>(',', failedToStart));
            }
        }

        /// <summary>
        /// Rebuilds the LS data protector twice, once from the settings currently in the file and
        /// once from the new ones. If the active management server certificate cannot be read with
        /// the new protector, it is decrypted with the old protector and saved again under the new
        /// one.
        /// </summary>
        private async Task ReEncryptLsCertAsync(string appSettingsPath, BaseDataProtector configProtector, string newServer, string newSqlUsername, string newSqlPassword, bool newIntergatedSec, FileContainer container)
        {
            ProductVersion versionFrom = VersionHelper.GetExistingVersion(container);
            // Installations whose existing version is below V2024_1_0 skip the whole step.
            if (versionFrom < VersionOrder.V2024_1_0)
            {
                return; // re-encryption is not required for upgrade from version in question
            }

            string dbName = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "dbName");
            string currentServer = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "dbServerName");
            string currentSqlUsername = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "dbUserId");
            string currentSqlPasswordEncrypted = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "dbPasswordSecured");
            // The stored password is decrypted with the same config protector that encrypted the
            // new password.
            string currentSqlPassword = configProtector.Decrypt(currentSqlPasswordEncrypted);
            // A missing or unparsable value counts as SQL authentication.
            if (!bool.TryParse(AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "useWindowsIntegratedSecurity"), out bool currentIntergratedSec))
            {
                currentIntergratedSec = false;
            }

            var oldLsProtector = LsConnectionStringDataProtector.GetDataProtector(currentServer, dbName, currentSqlUsername, currentSqlPassword, currentIntergratedSec);

            // Certificates are read through the new server and credentials, so the database must
            // already be reachable with the new settings. Item1 is the usable connection string,
            // and Item2 is the loggable one.
            var newConnStr = SQLHelper.BuildSQLConnectionStringLegacy(newIntergatedSec, newServer, dbName, newSqlUsername, newSqlPassword);
            List<CertificateInstallerDto> activeLsCerts = await SQLHelper.GetActiveConnectCertificatesFromDbAsync(newConnStr.Item1, ComponentType.ManagementServer);
            // Only the first active certificate returned is handled.
            CertificateInstallerDto? activeCert = activeLsCerts.FirstOrDefault();
            if (activeCert == null)
            {
                return; // no cert - nothing to re-encrypt
            }
            var newLsProtector = LsConnectionStringDataProtector.GetDataProtector(newServer, dbName, newSqlUsername, newSqlPassword, newIntergatedSec);
            // If the new protector can already decrypt the certificate, nothing is rewritten.
            bool reEncryptionRequired = await DoesLsCertNeedsReEncryptionAsync(newLsProtector, newConnStr.Item1, activeCert);
            if (!reEncryptionRequired)
            {
                Log.Information("LS cert re-encryption is not needed");
                return;
            }

            (byte[] certContent, string certPass) = await SQLHelper.FetchActiveCertificateContentAsync(
                newConnStr.Item1,
                true,
                null,
                activeCert.CertificateType,
                activeCert.Protocol,
                oldLsProtector);
            // If the old protector also fails to yield both the content and the password, the
            // method throws rather than saving an unreadable certificate.
            if (certContent == null || certPass == null)
            {
                Log.Error("Failed to decrypt existing LS cert");
                throw new InstallerBaseException(InstallerErrorCode.FailToDecryptCertificate, "Failed to decrypt existing LS certificate");
            }

            // Exportable lets the save action export the key material when it stores the
            // certificate again.
            var finalCert = new X509Certificate2(certContent, certPass, X509KeyStorageFlags.Exportable);

            // The resulting name reads like "ManagementServer  <Protocol> <CertificateType>", with
            // two spaces after the component name.
            var componentTypeName = $"{Enum.GetName(typeof(ComponentType), ComponentType.ManagementServer)}" +
                $"  {activeCert.Protocol}" +
                $" {activeCert.CertificateType}";
            var saveAction = InstallerActionFactory.GetSaveCertificateFromInstallerAction();

            // The certificate is saved with its original file name, type, protocol and root
            // thumbprint, but under the new protector.
            await saveAction.SaveCertificateFromInstallerAsync(
                            newConnStr.Item1,
                            finalCert,
                            Enum.GetName(typeof(CertificateType), activeCert.CertificateType),
                            activeCert.FileName,
                            certPass,
                            componentTypeName,
                            Enum.GetName(typeof(Protocol), activeCert.Protocol),
                            activeCert.RootThumbprint,
                            newLsProtector);
        }

        /// <summary>
        /// Returns false only when the new protector yields both the content and the password. A
        /// null for either value, or any exception during the fetch, means re-encryption is needed.
        /// </summary>
        private async Task<bool> DoesLsCertNeedsReEncryptionAsync(BaseDataProtector newLsProtector, string connectionStr, CertificateInstallerDto cert)
        {
            try
            {
                (byte[] contents, string certPass) = await SQLHelper.FetchActiveCertificateContentAsync(
                    connectionStr,
                    true,
                    null,
                    cert.CertificateType,
                    cert.Protocol,
                    newLsProtector);

                return contents == null || certPass == null;
            }
            catch (Exception e)
            {
                Log.Debug("Active LS cert {CertType} {CertProtocol} {CertThumbprint} is not compatible with new data protector. Re-encryption is needed. Error is {Error}", cert.CertificateType, cert.Protocol, cert.Thumbprint, e.Message);
                return true;
            }
        }
    }
}
