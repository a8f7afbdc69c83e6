/*
 * Manages the SQL Server databases of the Management Service and File Store Service during setup.
 * On a fresh install it finds and drops conflicting databases. It runs the external migration
 * executable and writes encryption keys, the initial administrator user and API client, and
 * certificate rows. Most steps check the per-service Install flag in
 * configurations.ServiceConfigs, so each database is touched only when its service is selected.
 * Connection strings come from InstallerExtras.GetConnectionStringFromConfig, using the "master"
 * catalog for existence checks and drops and the named service catalogs for data. Drop and
 * re-encryption failures are logged rather than thrown, while conflicting databases, failed
 * migrations and a wrong initial username abort with exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LoggingService.Models;
using Dratavo.IoT.Common.Windows.Ssl;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Configuration.LegacyEncryptionSchema;
using Dratavo.IoT.Installer.Common.CustomException;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.ManagementServer.WebEntities.Encryption.StorageDataEncryption;
using Dratavo.IoT.ManagementServer.WebEntities.Entities.Settings;
using WindowsFirewallHelper;
using ServiceNamesEnum = Dratavo.IoT.Common.Installer.ServiceNamesEnum;

namespace Dratavo.IoT.Installer.Common;

public partial class Installer
{
    /// <summary>
    /// Gathers the database names owned by the services selected for install, asks the master
    /// catalog which of them exist, then either aborts or drops them. Example: installing
    /// Management Service and File Store Service with ForceDeleteDbOnInstall false leaves
    /// DratavoConnectFileStoreService out of the existing list, so an existing File Store database
    /// neither blocks the install nor gets dropped here.
    /// </summary>
    private void CheckForAndCleanExistingDbs()
    {
        // Any other SetupMethod returns at once and leaves existing databases untouched.
        if (configurations.SetupMethod != InstallMode.Install)
        {
            return;
        }
        Log.Information("Looking for existing Connect DBs");
        StatusUpdate("Looking for existing Connect DBs", NotificationTypeId.Information);
        // Keys of the services whose config has Install set.
        List<ServiceNamesEnum> list = (from x in configurations.ServiceConfigs where x.Value.Install select x.Key).ToList();
        // Without the Management Service no check happens, even when the File Store Service is
        // selected.
        if (!list.Contains(ServiceNamesEnum.ManagementService))
        {
            return;
        }
        // With ForceDeleteDbOnInstall set, databases owned by the File Store Service also qualify
        // even when that service is not selected.
        string[] array = (from x in dbInstallStates
            where list.Contains(x.OwnerService) || configurations.ForceDeleteDbOnInstall && x.OwnerService == ServiceNamesEnum.FileStoreService
            select x.Name).ToArray();
        if (!array.Any())
        {
            Log.Information("None of the services selected for installation requires a DB. Skipping checks");
            StatusUpdate("None of the services selected for installation requires a DB. Skipping checks", NotificationTypeId.Information);
            return;
        }
        // The filter that drops DratavoConnectFileStoreService is tied to !ForceDeleteDbOnInstall,
        // so that database counts as a conflict only on a forced delete.
        string[] array2 = SQLHelperSync
            .GetDatabasesNames(InstallerExtras.GetConnectionStringFromConfig(configurations, "master").connectionString, array)
            .ConditionalWhere(!configurations.ForceDeleteDbOnInstall, (string x) => x != "DratavoConnectFileStoreService")
            .ToArray();
        if (!array2.Any())
        {
            Log.Information("No existing Connect DBs conflict with installation. Proceeding");
            StatusUpdate("No existing Connect DBs conflict with installation. Proceeding", NotificationTypeId.Information);
            return;
        }
        // Either flag allows deletion. With neither set, any existing database aborts the whole
        // install with an exception.
        if (!configurations.ForceDeleteDbOnInstall && !configurations.SQLDeleteExistingOnInstall)
        {
            string text = "Existing Connect DBs were identified and user chose to not erase the data. Aborting the installation";
            Log.Error(text);
            StatusUpdate(text, NotificationTypeId.Information);
            throw new Exception(text);
        }
        Log.Information("Connect DBs were found. Removing old data");
        StatusUpdate("Connect DBs were found. Removing old data", NotificationTypeId.Information);
        Log.Information("Databases to cleanup: {Join}", string.Join(" ,", array2));
        // forsedMsDbCleanUp true bypasses the SQLDeleteOnUninstall check inside
        // DeleteSQLDatabases. The two out values about File Store stored files are discarded here.
        DeleteSQLDatabases(configurations, array2, forsedMsDbCleanUp: true, StatusUpdate, out var _, out var _, installerStatus);
    }

    /// <summary>
    /// Builds a switch list from the services being installed and runs the database executable with
    /// it. Returns true when neither service is installed or the run succeeds, returns false on
    /// exit code 300, and throws on -1 or FILEEXISTS. Example: Management Service only, no debug
    /// mode and no local config gives the arguments "-ms -dtdt".
    /// </summary>
    private bool ExecuteSQLDBMigrations(string installDir = null, bool useLocalDbConfigFile = false)
    {
        bool install = configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install;
        bool install2 = configurations.ServiceConfigs[ServiceNamesEnum.FileStoreService].Install;
        bool isLoggingServiceStartInDebugMode = configurations.IsLoggingServiceStartInDebugMode;
        if (!install && !install2)
        {
            return true;
        }
        StatusUpdate("Database update...", NotificationTypeId.Information);
        List<string> list = new List<string>();
        // When requested, -localconfig is always the first switch, ahead of the service switches.
        if (useLocalDbConfigFile)
        {
            list.Add("-localconfig");
        }
        if (install)
        {
            list.Add("-ms");
            list.Add("-dtdt");
        }
        if (isLoggingServiceStartInDebugMode)
        {
            list.Add("-lsDebug");
        }
        if (install2)
        {
            list.Add("-fs");
            Log.Information("File Store Service Database will be updated...");
        }
        // A null installDir falls back to the configured install directory, and
        // DatabaseExeRelativePath is resolved against it.
        installDir = installDir ?? configurations.InstallDir;
        int num = InstallerHelper.RunProcess(Path.Combine(installDir, configurations.DatabaseExeRelativePath), string.Join(" ", list), Log);
        if (num == -1)
        {
            Log.Error("Database migration failed and the installation/update cannot be continued. Please contact support for further assistance.");
            throw new Exception("Database migration failed and the installation/update cannot be continued. Please contact support for further assistance.");
        }
        // Exit code 300 is handed back to the caller as false. Any code not checked here counts as
        // success.
        if (num == 300)
        {
            return false;
        }
        // The exception carries FILEEXISTS as its HResult, which sets this failure apart from the
        // generic migration exception above.
        if (num == FILEEXISTS)
        {
            Log.Error("Installation failed as .mdf and .ldf files already exist for the databases. Please remove/rename them to continue.");
            throw new Exception("Installation failed as .mdf and .ldf files already exist for the databases. Please remove/rename them to continue.")
            {
                HResult = FILEEXISTS
            };
        }
        return true;
    }

    /// <summary>
    /// Drops each named database through the master connection, except
    /// DratavoConnectFileStoreService, which goes to DeleteFileStoreDatabase and its own rules. A
    /// null list means ConnectDbs.All. A failed drop is logged and recorded as PartialSuccess when
    /// installerStatus is given, and the loop moves on to the next name. The out values stay false
    /// and null unless the File Store path sets them.
    /// </summary>
    public static void DeleteSQLDatabases(InstallerConfigs configs, string[] dbsToRemove, bool forsedMsDbCleanUp, InstallStatusUpdate statusUpdate, out bool removeFsStoredFiles, out string fsStoredFilesLocation, InstallerStatus installerStatus = null)
    {
        fsStoredFilesLocation = null;
        removeFsStoredFiles = false;
        dbsToRemove = dbsToRemove ?? ConnectDbs.All;
        // The non-File-Store drops need SQLDeleteOnUninstall or the forced flag. The File Store
        // check at the end runs either way.
        if (!configs.SQLDeleteOnUninstall && !forsedMsDbCleanUp)
        {
            Log.Debug("Management Service SQL DB not configured to be dropped on Uninstall");
        }
        else
        {
            statusUpdate("Removing SQL Databases from Management Service SQL server...", NotificationTypeId.Information);
            var (text, text2) = InstallerExtras.GetConnectionStringFromConfig(configs, "master");
            // Only text2 is logged. The drops use text.
            Log.Debug("connection string: {LoggableConnectionString}", text2);
            string[] array = dbsToRemove;
            foreach (string text3 in array)
            {
                // Skipped here so that this database is handled only by DeleteFileStoreDatabase.
                if (text3 == "DratavoConnectFileStoreService")
                {
                    continue;
                }
                Log.Debug("Dropping: {DbName}", text3);
                bool flag = SQLHelperSync.DropDatabase(text, text3);
                Log.Debug("SQL DB Dropped: {Result}", flag);
                if (!flag)
                {
                    string text4 = "There was a problem making the connection to " + text3 + " SQL DB. Please check your username, password and server name. It could not be uninstalled. You might want to remove it manually.";
                    installerStatus?.UpdateProperties(EnumInstallationStatus.PartialSuccess, text4);
                    Log.Error(text4);
                }
            }
        }
        if (dbsToRemove.Contains("DratavoConnectFileStoreService"))
        {
            DeleteFileStoreDatabase(configs, statusUpdate, out removeFsStoredFiles, out fsStoredFilesLocation, installerStatus);
        }
    }

    /// <summary>
    /// On uninstall the File Store database is dropped only when the File Store config has Install
    /// set, SQLDeleteOnUninstall and RemoveFsStoredFilesIfPossible are set, and
    /// CleanUpFsInstanceFromDbGetPresentInstances returns no component ids. Outside uninstall,
    /// without a forced delete, it is dropped once a component id is found. ForceDeleteDbOnInstall
    /// skips all these checks. removeFsStoredFiles becomes true only after a successful drop.
    /// fsStoredFilesLocation holds the RootFolderName setting read before the drop.
    /// </summary>
    private static void DeleteFileStoreDatabase(InstallerConfigs configs, InstallStatusUpdate statusUpdate, out bool removeFsStoredFiles, out string fsStoredFilesLocation, InstallerStatus installerStatus = null)
    {
        fsStoredFilesLocation = null;
        removeFsStoredFiles = false;
        ServiceConfig fileStoreServiceConfig = configs.ServiceConfigs[ServiceNamesEnum.FileStoreService];
        bool isUninstall = configs.SetupMethod == InstallMode.Uninstall;
        if (isUninstall && !fileStoreServiceConfig.Install)
        {
            return;
        }
        if (isUninstall && !configs.SQLDeleteOnUninstall)
        {
            return;
        }
        // A forced delete goes straight to the drop, with no component id lookup and no check for
        // remaining instances.
        if (!configs.ForceDeleteDbOnInstall)
        {
            string text;
            try
            {
                // The component id comes from the File Store app config file. Any read failure is
                // treated like a missing id.
                text = AppConfigHelper.ExtractSettingFromConfigFile(Dratavo.IoT.Common.LocalSettings.Paths.GetPathForAppConfig(fileStoreServiceConfig.AppSettingsDestinationPath), "componentId");
                Log.Debug("File Store component id is found = {CurrentComponentId}", text);
            }
            catch
            {
                Log.Warning("Failed to load File Store component id");
                text = null;
            }
            // Without an id, neither the cleanup query nor the drop runs, and the out values stay
            // false and null.
            if (string.IsNullOrEmpty(text))
            {
                Log.Information("Component id for current File Store service is not defined. Skipping database cleanup");
                return;
            }
            IReadOnlyList<string> readOnlyList;
            try
            {
                // The component id cleanup and the RootFolderName lookup both use the File Store
                // catalog. If either throws, readOnlyList becomes null, and fsStoredFilesLocation
                // keeps whatever was set before the failure.
                readOnlyList = SQLHelperSync.CleanUpFsInstanceFromDbGetPresentInstances(InstallerExtras.GetConnectionStringFromConfig(configs, "DratavoConnectFileStoreService").connectionString, text, "DratavoConnectFileStoreService");
                string connectionString = InstallerExtras.GetConnectionStringFromConfig(configs, "DratavoConnectFileStoreService").connectionString;
                fsStoredFilesLocation = SQLHelperSync.GetApplicationConfigFromDb(connectionString, "RootFolderName");
            }
            catch (Exception exception)
            {
                Log.Information(exception, "Failed to fetch all File Stores component ids");
                readOnlyList = null;
            }
            // Returning here leaves removeFsStoredFiles false, so the stored files are kept as
            // well.
            if (isUninstall && !configs.RemoveFsStoredFilesIfPossible)
            {
                Log.Debug("Files Store Service DB not configured to be dropped");
                return;
            }
            // A null list, from a failed lookup, does not block the drop. Only a non-empty list of
            // ids does.
            if (isUninstall && readOnlyList != null && readOnlyList.Any())
            {
                Log.Information("Not all File Store services have been uninstalled. File Store database will not be deleted. Detected component ids: {Join}", string.Join(", ", readOnlyList));
                return;
            }
        }
        statusUpdate("Removing FileStore Database...", NotificationTypeId.Information);
        Log.Debug("Dropping: DratavoConnectFileStoreService");
        // The drop goes through the master catalog, not the File Store catalog it removes.
        bool flag = SQLHelperSync.DropDatabase(InstallerExtras.GetConnectionStringFromConfig(configs, "master").connectionString, "DratavoConnectFileStoreService");
        if (flag)
        {
            removeFsStoredFiles = true;
            Log.Debug("SQL DB Dropped: {Result}", flag);
            return;
        }
        // A failed drop does not stop the run. It is recorded as PartialSuccess and logged, and
        // the out flag stays false.
        installerStatus?.UpdateProperties(EnumInstallationStatus.PartialSuccess, "There was a problem making a connection to Files Store Service SQL DB, so it could not be uninstalled. You might want to remove it manually.");
        Log.Error("There was a problem making the connection to Files Store Service SQL DB. Please check your username, password and server name. It could not be uninstalled. You might want to remove it manually.");
    }

    /// <summary>
    /// Applies SetDBProperties to both Management Service databases, and only when the Management
    /// Service is being installed.
    /// </summary>
    private void SetDBProperties()
    {
        if (configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install)
        {
            SQLHelperSync.SetDBProperties(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").connectionString, "DratavoConnectManagementServer");
            SQLHelperSync.SetDBProperties(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectDeviceTypeDefinition").connectionString, "DratavoConnectDeviceTypeDefinition");
        }
    }

    /// <summary>
    /// Reads the secured MS_DEK from the Management Server database. Together with
    /// encryption-certificate.pfx under the Management Service app settings path and
    /// msConfig.RSAKeySecured, it initializes installerEncryptor from existing keys. Throws when
    /// the certificate file is missing.
    /// </summary>
    private void InitializeMsEncryptionByExistedKeys(ServiceConfig msConfig)
    {
        if (configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install)
        {
            string text = SQLHelperSync.FetchSecuredDataEncryptionKey(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").connectionString, "MS_DEK");
            string certificateFilePath = Dratavo.IoT.Common.LocalSettings.Paths.GetCertificateFilePath(msConfig.AppSettingsDestinationPath, "encryption-certificate.pfx");
            if (!File.Exists(certificateFilePath))
            {
                throw new Exception("Encryption Cert file does not exist");
            }
            installerEncryptor.InitializeMsEncryptionByExistedKeysAndCert(certificateFilePath, msConfig.RSAKeySecured, text);
        }
    }

    /// <summary>
    /// Writes secured keys from installerEncryptor. MS_DEK goes to the Management Server database
    /// unless this is a failover installation. FS_DEK goes to the File Store database when that
    /// service is installed. The two checks are independent, so either key, both or neither may be
    /// written.
    /// </summary>
    private void AddOrUpdateDataEncryptionKeyInDb()
    {
        if (configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install && !IsFailoverInstallation())
        {
            Log.Debug("Adding data encryption key to db");
            string msDekSecured = installerEncryptor.MsDekSecured;
            SQLHelperSync.AddOrUpdateEncryptionKey(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").connectionString, "MS_DEK", msDekSecured);
        }
        if (configurations.ServiceConfigs[ServiceNamesEnum.FileStoreService].Install)
        {
            Log.Debug("Adding FS data encryption key to db");
            string fileStoreDekSecured = installerEncryptor.FileStoreDekSecured;
            SQLHelperSync.AddOrUpdateEncryptionKey(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService").connectionString, "FS_DEK", fileStoreDekSecured);
        }
    }

    /// <summary>
    /// Runs only when the Management Service is installed. It is skipped when the installed version
    /// is known and at least 2.1, so a null currentlyInstalledProductVersion still runs it.
    /// Example: 2.0 runs, 2.1 or 2.3 skips. It then processes the certificates table, three
    /// settings rows and the SMS limit table in that order. Each helper catches its own errors, so
    /// one failure does not stop the next.
    /// </summary>
    private void UpdateDatabaseFromLegacyEncryption()
    {
        if (!configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install)
        {
            return;
        }
        if (currentlyInstalledProductVersion != null)
        {
            ProductVersion product = new ProductVersion("2.1");
            if (currentlyInstalledProductVersion >= product)
            {
                Log.Debug("Currently installed version of Connect is 2.1 or later, skipping legacy encryption update");
                return;
            }
        }
        Log.Debug("Re-encrypting database data added before Connect version 2.1...");
        var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
        UpdateCertificatesDatabaseTableFromLegacyEncryption(connectionString);
        UpdateSettingsDatabaseRowFromLegacyEncryption(connectionString, "AssistConfig", "password");
        UpdateSettingsDatabaseRowFromLegacyEncryption(connectionString, "EmailServerConfig", "password");
        UpdateSettingsDatabaseRowFromLegacyEncryption(connectionString, "RegistryServiceConfigName", "password", "clientSecret");
        UpdateSmsLimitInfoDatabaseTableFromLegacyEncryption(connectionString);
    }

    /// <summary>
    /// Re-encrypts each ConnectCertificates row only when both CertificateBase64 and Password
    /// decrypt with the legacy scheme. Other rows stay as they are. An exception stops the
    /// remaining rows and is only logged, while rows updated before it keep their new values.
    /// </summary>
    private void UpdateCertificatesDatabaseTableFromLegacyEncryption(string connectionString)
    {
        try
        {
            string queryStr = "SELECT * FROM ConnectCertificates";
            DataRowCollection rows = SQLHelperSync.ExecQueryDataTable(connectionString, queryStr).Rows;
            foreach (DataRow item in rows)
            {
                string text3;
                string text4;
                string text = item["Id"].ToString();
                string text2 = item["CertificateBase64"].ToString();
                string legacyEncryptedText = item["Password"].ToString();
                bool num = Dratavo.IoT.Common.Encryption.TestEncryption.TryDecrypt(text2, out text3);
                bool flag = Dratavo.IoT.Common.Encryption.TestEncryption.TryDecrypt(legacyEncryptedText, out text4);
                // Both TryDecrypt calls have already run, so the non-short-circuit & only combines
                // their results.
                if (!(num & flag))
                {
                    Log.Debug("Failed to decrypt certificate data and password with id = {Id}, ignoring...", text);
                    continue;
                }
                Log.Debug("Re-encrypting certificate with id = {Id}", text);
                string newEncryptedText = installerEncryptor.EncryptDatabaseData(text3);
                string newEncryptedPassword = installerEncryptor.EncryptDatabaseData(text4);
                // Each row gets its own UPDATE, keyed by the Id read from that row.
                string text5 = $"\r\n                            UPDATE ConnectCertificates SET CertificateBase64 = '{newEncryptedText}', Password = '{newEncryptedPassword}' WHERE Id = {text};\r\n                        ";
                SQLHelperSync.ExecQuery(connectionString, text5);
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to update certificate data in database from using legacy encryption scheme: {EMessage}", ex.Message);
        }
    }

    /// <summary>
    /// Reads the Settings row by Name and parses its Json column. Each listed field whose value
    /// decrypts with the legacy scheme is replaced by a value encrypted through installerEncryptor.
    /// The row is written back only when at least one field changed. Example: for
    /// RegistryServiceConfigName, if only clientSecret decrypts, only that field is re-encrypted
    /// and the whole JSON is saved.
    /// </summary>
    private void UpdateSettingsDatabaseRowFromLegacyEncryption(string connectionString, string settingName, params string[] passwordFieldsInsideSettingJson)
    {
        try
        {
            // Doubling single quotes lets the name sit inside a SQL string literal. The same
            // escaped value is reused in the UPDATE.
            string escapedSettingName = settingName?.Replace("'", "''");
            string queryStr = "SELECT * FROM Settings WHERE Name = '" + escapedSettingName + "'";
            // A result without a Json value is logged as a warning and skipped.
            if (!SQLHelperSync.ExecQuerySingleRow(connectionString, queryStr).TryGetValue("Json", out var value))
            {
                Log.Warning("Failed to find settings item {SettingName} in database when updating settings data from using legacy encryption scheme; skipping", settingName);
                return;
            }
            var val = Newtonsoft.Json.Linq.JToken.Parse(value.ToString());
            bool flag = false;
            foreach (string text in passwordFieldsInsideSettingJson)
            {
                // A field missing from the JSON makes val[text] null, so ToString throws, the
                // catch logs it, and no fields of this setting are saved.
                if (Dratavo.IoT.Common.Encryption.TestEncryption.TryDecrypt(val[text].ToString(), out string legacyEncryptedText))
                {
                    flag = true;
                    val[text] = installerEncryptor.EncryptDatabaseData(legacyEncryptedText);
                }
            }
            if (!flag)
            {
                return;
            }
            Log.Debug("Re-encrypting service setting {SettingName}", settingName);
            // The JSON is serialized without indentation, with single quotes doubled for the SQL
            // literal.
            string text2 = $"\r\n                            UPDATE Settings SET Json = '{val.ToString(Newtonsoft.Json.Formatting.None).Replace("'", "''")}' WHERE Name = '{escapedSettingName}';\r\n                        ";
            SQLHelperSync.ExecQuery(connectionString, text2);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to update settings data in database from using legacy encryption scheme: {EMessage}", ex.Message);
        }
    }

    /// <summary>
    /// Each SmsLimitInfoes row whose SmsLimitJsonInfo decrypts with the legacy scheme has that
    /// column set to the decrypted text, with single quotes doubled. Rows that do not decrypt stay
    /// unchanged. An exception stops the remaining rows and is only logged.
    /// </summary>
    private void UpdateSmsLimitInfoDatabaseTableFromLegacyEncryption(string connectionString)
    {
        try
        {
            string queryStr = "SELECT * FROM SmsLimitInfoes";
            DataRowCollection rows = SQLHelperSync.ExecQueryDataTable(connectionString, queryStr).Rows;
            foreach (DataRow item in rows)
            {
                string text = item["Id"].ToString();
                if (Dratavo.IoT.Common.Encryption.TestEncryption.TryDecrypt(item["SmsLimitJsonInfo"].ToString(), out string legacyEncryptedText))
                {
                    Log.Debug("Re-encrypting SMS limit info with id = {Id}", text);
                    string text2 = $"\r\n                            UPDATE SmsLimitInfoes SET SmsLimitJsonInfo = '{legacyEncryptedText?.Replace("'", "''")}' WHERE Id = {text};\r\n                        ";
                    SQLHelperSync.ExecQuery(connectionString, text2);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to SMS limit info in database from using legacy encryption scheme: {EMessage}", ex.Message);
        }
    }

    /// <summary>
    /// For Management Service installs, hashes the configured password with ASP.NET Core Identity's
    /// PasswordHasher, passing the username as the user object. It then adds the user with the
    /// Administrator role. The username must equal "Administrator" exactly (ordinal,
    /// case-sensitive) or the install throws. The hash is computed before that check. When
    /// InitialClientId is set, it also registers an API client labelled "from installer".
    /// </summary>
    private void AddInitialUser()
    {
        if (configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install)
        {
            string initialUserUsername = configurations.InitialUserUsername;
            Log.Debug("Adding initial user: {Username}", initialUserUsername);
            string initialUserPassword = configurations.InitialUserPassword;
            string passwordHash = new Microsoft.AspNetCore.Identity.PasswordHasher<string>().HashPassword(initialUserUsername, initialUserPassword);
            var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
            if (!initialUserUsername.Equals("Administrator"))
            {
                Log.Error("Invalid initial user name provided. Initial username needs to be Administrator");
                throw new Exception("Invalid initial user name provided. Initial username needs to be Administrator");
            }
            SQLHelperSync.AddUser(connectionString, initialUserUsername, passwordHash, "Administrator", addIgnoreException: true);
            if (!string.IsNullOrEmpty(configurations.InitialClientId))
            {
                Log.Debug("Adding initial clientid and secret");
                if (!string.IsNullOrEmpty(configurations.InitialClientSecret))
                {
                    // The secret is encrypted in place on configurations, so from here on
                    // InitialClientSecret holds the encrypted form. An empty secret is passed on
                    // as is.
                    configurations.InitialClientSecret = installerEncryptor.EncryptDatabaseData(configurations.InitialClientSecret);
                }
                SQLHelperSync.AddApiClient(connectionString, "from installer", configurations.InitialClientId, configurations.InitialClientSecret);
            }
        }
    }

    /// <summary>
    /// Passes the enum names PFX, ManagementServer and Https, plus the database data protector, to
    /// UpdateEmptyCertificateDataFromInstaller, only for Management Service installs.
    /// </summary>
    private void UpdateExistingCertificateData()
    {
        if (configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install)
        {
            SQLHelperSync.UpdateEmptyCertificateDataFromInstaller(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").connectionString, Enum.GetName(typeof(CertificateType), CertificateType.PFX), Enum.GetName(typeof(ComponentType), ComponentType.ManagementServer), Enum.GetName(typeof(Protocol), Protocol.Https), installerEncryptor.DatabaseDataProtector);
        }
    }

    /// <summary>
    /// Stores certificates in order. For the Management Service: the root certificate (unless
    /// failover, backup restore or RootCertMode UseExistingInDb), deactivation of earlier
    /// Management Server HTTP certificates (unless failover), then its component certificates. For
    /// the File Store Service: the root's public part, the File Store KEK when one exists, and
    /// deactivation in both databases. After that come File Store component certificates, and
    /// Logging Service ones unless a failover install or update is not flagged as migration.
    /// </summary>
    private async Task AddCertificatesToDbAsync()
    {
        Dratavo.IoT.Installer.Common.Actions.SaveCertificateFromInstallerActionBase saveCertActionDelegate = actionFactory.GetSaveCertificateFromInstallerAction();
        // Uses only the file name of RootCertificateFilePath, so certs\ca.pfx gives "ca.pfx". An
        // empty or whitespace name becomes "root.pfx".
        string text = Path.GetFileName(configurations.RootCertificateFilePath);
        if (string.IsNullOrWhiteSpace(text))
        {
            text = "root.pfx";
        }
        string certificateFileName = text;
        X509Certificate2 rootCertificate = certificateHelper.GetRootCertificate().cert;
        // In the File Store branch connectionString is reassigned to the File Store catalog, so
        // the two branches do not share a value.
        string connectionString;
        string dbLogging;
        if (configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install)
        {
            Log.Debug("Adding root certificate to db");
            var (text2, text3) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
            connectionString = text2;
            dbLogging = text3;
            Log.Debug("{CertificateFileName} to be saved in db {ConnectionStringLoggable}", certificateFileName, dbLogging);
            if (IsFailoverInstallation())
            {
                Log.Debug("Skip adding root cert and fs api token cert to db because this is failover installation");
            }
            else if (configurations.SetupMethod == InstallMode.RestoreBackup)
            {
                Log.Debug("Skip adding root cert because this is restoring an installation from backup");
            }
            else if (configurations.RootCertMode == RootCertificateMode.UseExistingInDb)
            {
                Log.Debug("Skip adding root cert, use the one present in DB");
            }
            else
            {
                CertificateType certificateType = ConnectRootCertificateDefaults.CertificateType;
                Dratavo.IoT.Installer.Common.Actions.SaveCertificateFromInstallerActionBase.ExtraArgs extraArgs = new Dratavo.IoT.Installer.Common.Actions.SaveCertificateFromInstallerActionBase.ExtraArgs
                {
                    Component = Enum.GetName(typeof(ComponentType), ConnectRootCertificateDefaults.ComponentType),
                    ComponentId = null,
                    ConnectedTo = Enum.GetName(typeof(ComponentType), ConnectRootCertificateDefaults.ComponentTypeConnectedTo),
                    LinkedRootThumbprint = null
                };
                await saveCertActionDelegate.SaveCertificateFromInstallerAsync(connectionString, rootCertificate, Enum.GetName(typeof(CertificateType), certificateType), certificateFileName, configurations.RootCertificatePassword, Enum.GetName(typeof(CertificateType), certificateType), Enum.GetName(typeof(Protocol), ConnectRootCertificateDefaults.Protocol), rootCertificate.Thumbprint, installerEncryptor.DatabaseDataProtector, extraArgs);
            }
            if (!IsFailoverInstallation())
            {
                await SQLHelper.DeactivatePreviousHttpCertificateAsync(connectionString, ComponentType.ManagementServer);
            }
            await AddMsComponentCertsToDbAsync(configurations, installerEncryptor, certificateHelper, saveCertActionDelegate);
        }
        if (configurations.ServiceConfigs[ServiceNamesEnum.FileStoreService].Install)
        {
            var (text4, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService");
            connectionString = text4;
            // Only the public part goes to the File Store database. It is saved with an empty
            // password under the root's thumbprint and protected by DatabaseFsDataProtector.
            X509Certificate2 certificate = certificateHelper.ExportPublicPart(rootCertificate);
            await saveCertActionDelegate.SaveCertificateFromInstallerAsync(connectionString, certificate, Enum.GetName(typeof(CertificateType), CertificateType.PFX), certificateFileName, string.Empty, Enum.GetName(typeof(CertificateType), CertificateType.PFX), Enum.GetName(typeof(Protocol), Protocol.Https), rootCertificate.Thumbprint, installerEncryptor.DatabaseFsDataProtector);
            bool flag;
            // flag tells whether a current File Store KEK exists. The third tuple element is the
            // value saved as FS_KEK.
            var (certificate2, cert2SerializedInfo, connectionString2) = certificateHelper.GetCurrentFileStoreKekInfo(out flag);
            if (flag)
            {
                Log.Debug("Adding Fs encryption certificates to db");
                StoreCertInAppConfigs(certificate2, connectionString, "CacheConfigSerialized", isCertSerialized: true, cert2SerializedInfo);
                SQLHelperSync.AddOrUpdateEncryptionKey(connectionString, "FS_KEK", connectionString2);
            }
            // Deactivation runs on the File Store database and, for the FileStore component, on
            // the Management Server database. The Management Server connection string is fetched
            // even when that service is not being installed.
            await SQLHelper.DeactivatePreviousHttpCertificateAsync(connectionString);
            await SQLHelper.DeactivatePreviousHttpCertificateAsync(InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").connectionString, ComponentType.FileStore);
        }
        // Called whatever services are selected.
        await AddFsComponentCertsToDbAsync(configurations, installerEncryptor, certificateHelper, saveCertActionDelegate);
        // Failover installs and updates stop here, without Logging Service certificates, unless
        // FailoverConfigInstallAsMigration is set.
        if (IsFailoverInstallOrUpdate(configurations.SetupMethod) && !configurations.FailoverConfigInstallAsMigration)
        {
            return;
        }
        // Logging Service certificates use the connection-string data protector for that catalog,
        // not installerEncryptor.
        BaseDataProtector connectionStringDataProtector = InstallerExtras.GetConnectionStringDataProtector(configurations, "DratavoConnectLoggingService");
        await AddLsComponentCertsToDbAsync(configurations, connectionStringDataProtector, certificateHelper, saveCertActionDelegate);
    }

    /// <summary>
    /// For every component certificate listed under ManagementService in certificateHelper,
    /// resolves its linked root thumbprint against the current root. It then saves the certificate
    /// into the Management Server database with DatabaseDataProtector. The description joins
    /// component, protocol, type and connected-to component, such as "ManagementServer  Https PFX
    /// certificate FileStore", double spaces included.
    /// </summary>
    public static async Task AddMsComponentCertsToDbAsync(InstallerConfigs installerConfigs, InstallerEncryptor installerEncryptor, CertificateHelper certificateHelper, Dratavo.IoT.Installer.Common.Actions.SaveCertificateFromInstallerActionBase saveCertActionDelegate)
    {
        string connStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").connectionString;
        X509Certificate2 rootCert = certificateHelper.GetRootCertificate().cert;
        foreach (CertificateHelper.ComponentCertificate item in certificateHelper.ComponentCertificates[ServiceNamesEnum.ManagementService])
        {
            // The first value returned is passed as the thumbprint argument. The second becomes
            // ExtraArgs.LinkedRootThumbprint.
            var (linkedRootThumbprint, linkedRootThumbprintLogging) = DetermineRootThumbprint(item, rootCert.Thumbprint);
            Log.Debug("Adding MS component certificate to db: {ComponentCertName}", item.Name);
            Dratavo.IoT.Installer.Common.Actions.SaveCertificateFromInstallerActionBase.ExtraArgs extraArgs = new Dratavo.IoT.Installer.Common.Actions.SaveCertificateFromInstallerActionBase.ExtraArgs
            {
                Component = Enum.GetName(typeof(ComponentType), ComponentType.ManagementServer),
                ComponentId = item.ComponentId,
                ConnectedTo = Enum.GetName(typeof(ComponentType), item.ComponentConnectedTo),
                LinkedRootThumbprint = linkedRootThumbprintLogging
            };
            await saveCertActionDelegate.SaveCertificateFromInstallerAsync(connStr, item.Cert, Enum.GetName(typeof(CertificateType), item.CertificateType), item.Name, item.ClearPassword, $"{Enum.GetName(typeof(ComponentType), ComponentType.ManagementServer)}  {item.Protocol} {item.CertificateType}  certificate {item.ComponentConnectedTo}", Enum.GetName(typeof(Protocol), item.Protocol), linkedRootThumbprint, installerEncryptor.DatabaseDataProtector, extraArgs);
        }
    }
}
