/*
 * Static installer helpers built around the management server and file store databases. They write
 * admin users and API clients into the management server database, and load keys from the
 * installed services' app config, certificate files and database rows into an InstallerEncryptor.
 * They also build connection strings and data protectors from the SQL settings in
 * InstallerConfigs, rename and restart protocol adapter services, settle the tenant id, and look
 * up component ids. The upsert and rename helpers report failure through an out InstallerErrorCode
 * and the log. The key-loading helpers let exceptions propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Microsoft.AspNetCore.Identity;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Utility;

namespace Dratavo.IoT.Installer.Common
{
    public class InstallerExtras
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(InstallerExtras));

        /// <summary>
        /// Hashes the password with ASP.NET Core Identity's PasswordHasher, passing userName as the
        /// user object, and stores it with Administrator permissions. Only a failure inside AddUser
        /// is turned into FailToUpsertAdminUser. A failure while building the connection string,
        /// which happens before the try, propagates to the caller.
        /// </summary>
        public static void UpsertAdminUser(InstallerConfigs configs, string userName, string plainPassword, bool mustChangePassword, out InstallerErrorCode resultCode)
        {
            resultCode = InstallerErrorCode.None;
            string hashedPassword = new PasswordHasher<string>().HashPassword(userName, plainPassword);

            var (connectionString, _) = GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer");

            try
            {
                SQLHelperSync.AddUser(connectionString, userName, hashedPassword, userPermissions: "Administrator", mustChangePassword);
                Log.Information("Successfully set password and permission for {UserName}.", userName);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create admin user");
                resultCode = InstallerErrorCode.FailToUpsertAdminUser;
            }
        }

        /// <summary>
        /// The secret is encrypted with the encryptor's database data protector before any database
        /// work, so the encryptor must already be set up for the management server.
        /// </summary>
        public static void UpsertApiClient(InstallerConfigs configs, InstallerEncryptor encryptor, string clientId, string plainClientSecret, out InstallerErrorCode resultCode)
        {
            resultCode = InstallerErrorCode.None;
            string cipherSecretBase64 = encryptor.EncryptDatabaseData(plainClientSecret);

            if (string.IsNullOrEmpty(cipherSecretBase64))
            {
                Log.Error("Failed to encrypt client secret");
                resultCode = InstallerErrorCode.FailToEncryptDatabaseData;
                return;
            }

            var (connectionString, _) = GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer");
            try
            {
                // The "Front End" client is refused with ApiClientAlreadyExist. This check runs
                // after the secret has been encrypted, and the comparison is case-sensitive.
                if (clientId == "Front End")
                {
                    Log.Error("Api client with id '{ClientId}' is reserved and not editable.", clientId);
                    resultCode = InstallerErrorCode.ApiClientAlreadyExist;
                    return;
                }

                // The client id also becomes the display name, and the stored value is the base64
                // ciphertext, not the plain secret.
                SQLHelperSync.UpsertApiClient(connectionString, clientId, displayName: clientId, cipherSecretBase64, isUnlimitedToken: false);
                Log.Information("Successfully set client id and client secret for '{ClientId}'.", clientId);
            }
            catch (Exception e)
            {
                Log.Error(e, "Fail to upsert client id and client secret pair");
                resultCode = InstallerErrorCode.FailToAddClientId;
            }
        }

        /// <summary>
        /// Derives the app config path and the certificate path from the management server's app
        /// settings destination, then loads keys as UseEncryptionKeysFromCustomPathMs does.
        /// </summary>
        public static void UseEncryptionKeysFromInstalledMs(InstallerConfigs configs, InstallerEncryptor installerEncryptor)
        {
            string msDestPath = configs.ServiceConfigs[ServiceNamesEnum.ManagementServer]?.AppSettingsDestinationPath!;
            string appConfigPath = LocalSettings.Paths.GetPathForAppConfig(msDestPath);
            string encryptionCertFilePath = LocalSettings.Paths.GetCertificateFilePath(msDestPath, "encryption-certificate.pfx");
            UseEncryptionKeysFromCustomPathMs(configs, installerEncryptor, appConfigPath, encryptionCertFilePath);
        }
        public static void UseEncryptionKeysFromCustomPathMs(InstallerConfigs configs, InstallerEncryptor installerEncryptor, string appConfigPath, string encryptionCertFilePath)
        {
            // The kek comes from the app config file and the dek from the "MS_DEK" database row.
            // Both are still secured, and the encryptor unwraps the dek with the certificate.
            string msKekSecured = AppConfigHelper.ExtractSettingFromConfigFile(appConfigPath, "encryptionKeySecured");
            string msDekSecured = SQLHelperSync.FetchSecuredDataEncryptionKey(GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer").connectionString, "MS_DEK");
            installerEncryptor.InitializeMsEncryptionByExistedKeysAndCert(encryptionCertFilePath, msKekSecured, msDekSecured);
        }

        /// <summary>
        /// Like UseEncryptionKeysFromInstalledMs, but the caller supplies the secured dek instead
        /// of it being read from the database.
        /// </summary>
        public static void UseEncryptionKeysFromInstalledMsNoDbAccess(InstallerConfigs configs, InstallerEncryptor installerEncryptor, string dekSecured)
        {
            string msDestPath = configs.ServiceConfigs[ServiceNamesEnum.ManagementServer]?.AppSettingsDestinationPath!;
            string appConfigPath = LocalSettings.Paths.GetPathForAppConfig(msDestPath);
            string msKekSecured = AppConfigHelper.ExtractSettingFromConfigFile(appConfigPath, "encryptionKeySecured");
            string encryptionCertFilePath = LocalSettings.Paths.GetCertificateFilePath(msDestPath, "encryption-certificate.pfx");
            installerEncryptor.InitializeMsEncryptionByExistedKeysAndCert(encryptionCertFilePath, msKekSecured, dekSecured);
        }

        public static void UseEncryptionKeysFromInstalledFs(InstallerConfigs configs, InstallerEncryptor installerEncryptor)
        {
            string encryptionCertFilePath = LocalSettings.Paths.GetCertificateFilePath(configs.ServiceConfigs[ServiceNamesEnum.FileStore]?.AppSettingsDestinationPath!, "encryption-certificate.pfx");
            UseEncryptionKeysFromCustomPathFs(configs, installerEncryptor, encryptionCertFilePath);
        }

        /// <summary>
        /// Both the file store kek and dek come from database rows. The kek and the file store
        /// certificate build a key protector, which decrypts the dek. The encryptor then receives
        /// both the secured and the raw dek.
        /// </summary>
        public static void UseEncryptionKeysFromCustomPathFs(InstallerConfigs configs, InstallerEncryptor installerEncryptor, string encryptionCertFilePath)
        {
            var (connectionString, _) = GetConnectionStringFromConfig(configs, "DratavoConnectFileStoreService");
            string fsKekSecured = SQLHelperSync.FetchSecuredDataEncryptionKey(connectionString, "FS_KEK");
            string fsDekSecured = SQLHelperSync.FetchSecuredDataEncryptionKey(connectionString, "FS_DEK");

            var keyProtector = new NgAESDataProtector("encrypt config values and decrypt FS files", fsKekSecured, encryptionCertFilePath, Log.Wrap());

            var dekProtected = Convert.FromBase64String(fsDekSecured);
            byte[] fsDek = keyProtector.Decrypt(dekProtected);

            installerEncryptor.InitializeDatabaseFsDataProtector(fsDekSecured, fsDek);
        }

        /// <summary>
        /// Like UseEncryptionKeysFromCustomPathFs with the file store's default certificate path,
        /// but the kek and dek are passed in instead of being read from the database.
        /// </summary>
        public static void UseEncryptionKeysFromInstalledFsNoDbAccess(InstallerConfigs configs, InstallerEncryptor installerEncryptor, string kekSecured, string dekSecured)
        {
            string encryptionCertFilePath = LocalSettings.Paths.GetCertificateFilePath(configs.ServiceConfigs[ServiceNamesEnum.FileStore]?.AppSettingsDestinationPath!, "encryption-certificate.pfx");

            var keyProtector = new NgAESDataProtector("encrypt config values and decrypt FS files", kekSecured, encryptionCertFilePath, Log.Wrap());
            var dekProtected = Convert.FromBase64String(dekSecured);
            var fsDek = keyProtector.Decrypt(dekProtected);

            installerEncryptor.InitializeDatabaseFsDataProtector(dekSecured, fsDek);
        }

        /// <summary>
        /// Builds the connection string from the SQL settings in configs plus the named database.
        /// Callers in this class use only the first tuple element.
        /// </summary>
        public static (string connectionString, string secureConnectionString) GetConnectionStringFromConfig(InstallerConfigs configs, string databaseName)
        {
            bool isSQLIntegratedSecurity = configs.SQLIntegratedSecurity;
            string sqlServerHost = configs.SQLServerHost;
            string sqlUsername = configs.SQLUsername;
            string sqlPassword = configs.SQLPassword;
            return SQLHelper.BuildSQLConnectionStringLegacy(isSQLIntegratedSecurity, sqlServerHost, databaseName, sqlUsername, sqlPassword, null);
        }

        public static BaseDataProtector GetConnectionStringDataProtector(InstallerConfigs configs, string databaseName)
        {
            bool isSQLIntegratedSecurity = configs.SQLIntegratedSecurity;
            string sqlServerHost = configs.SQLServerHost;
            string sqlUsername = configs.SQLUsername;
            string sqlPassword = configs.SQLPassword;
            BaseDataProtector dataProtector = LsConnectionStringDataProtector.GetDataProtector(
                sqlServerHost,
                databaseName,
                sqlUsername,
                sqlPassword,
                isSQLIntegratedSecurity);
            return dataProtector;
        }

        /// <summary>
        /// Reads the kek and the certificate file name from the given app settings file. The
        /// certificate path is built from componentName and that name, then resolved through the
        /// container before the config protector is built.
        /// </summary>
        public static BaseDataProtector GetConfigDataProtector(string appSettingsPath, string componentName, FileContainer container)
        {
            string kekSecured = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "encryptionKeySecured");
            string encryptionCertAbsolutePath = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "encryptionCertificateFileName");
            string encryptionCertFilePath = container.ResolvePath(LocalSettings.Paths.GetCertificateFilePath(componentName, encryptionCertAbsolutePath));
            return new NgAESDataProtector("encrypt config values", kekSecured, encryptionCertFilePath, Log.Wrap());
        }

        /// <summary>
        /// Builds an enum name from a prefix and the upper-cased type, then parses it ignoring
        /// case; for example, "mqtt" becomes "SOTICONNECTPAMQTT" and parses to Soticonnectpamqtt. A
        /// null paTypeStr throws.
        /// </summary>
        public static bool TryGetProtocolAdapterServiceName(string paTypeStr, out ServiceNamesEnum serviceName)
        {
            return Enum.TryParse("SOTICONNECTPA" + paTypeStr.ToUpperInvariant(), true, out serviceName);
        }

        public static void RenameProtocolAdapter(InstallerConfigs config, ServiceNamesEnum serviceName, string newName, bool restart, out InstallerErrorCode errorCode)
        {
            errorCode = InstallerErrorCode.None;
            // Only these five adapter services can be renamed; any other value returns
            // UnknownProtocolAdapterType before any file is touched.
            if (serviceName != ServiceNamesEnum.Soticonnectpamqtt && serviceName != ServiceNamesEnum.Soticonnectpatcp
                && serviceName != ServiceNamesEnum.Soticonnectpaup && serviceName != ServiceNamesEnum.Soticonnectpahttp
                && serviceName != ServiceNamesEnum.Soticonnectpakepware)
            {
                errorCode = InstallerErrorCode.UnknownProtocolAdapterType;
                return;
            }

            var paPath = config.ServiceConfigs[serviceName].AppSettingsDestinationPath;

            // The new name is written as the oneTimeInitSettings.overridePaName setting in the
            // adapter's app config.
            var changes = new Dictionary<string, string>
            {
                ["oneTimeInitSettings.overridePaName"] = newName,
            };

            if (!AppSettingsUtilities.TryUpdateCustomAppConfigData(changes, paPath))
            {
                errorCode = InstallerErrorCode.FailToRenameProtocolAdapter;
                return;
            }

            // The setting is already saved at this point, so without a restart the call still
            // succeeds with None.
            if (!restart)
            {
                Log.Information("Successfully renamed PA type {ServiceNamesEnum} to {NewName}. New name will be applied after PA restart. Please restart manually.", serviceName, newName);
                return;
            }

            Log.Information("Successfully renamed PA type {ServiceNamesEnum} to {NewName}. Restarting PA...", serviceName, newName);
            // Finds the Windows service whose name matches the enum name, ignoring case. If it is
            // missing, the rename stays in place but FailToRestartService is returned.
            var paService = ServiceController.GetServices().FirstOrDefault(x => string.Equals(x.ServiceName, serviceName.ToString(), StringComparison.OrdinalIgnoreCase));
            if (paService is null)
            {
                Log.Warning("Cannot find PA {ServiceNamesEnum} to restart. Please restart manually.", serviceName);
                errorCode = InstallerErrorCode.FailToRestartService;
                return;
            }

            // A failed start keeps the rename but reports FailToRestartService and logs the
            // failure message.
            var result = RobustServiceStarter.StartAndConfirm(paService);
            if (!result.Success)
            {
                Log.Warning("Cannot restart PA {ServiceNamesEnum}: {ResultFailMessage}. Please restart manually.", serviceName, result.FailMessage);
                errorCode = InstallerErrorCode.FailToRestartService;
            }
        }

        /// <summary>
        /// Initial tenant id generation. Can be upgradable tenant Id during the upgradation if it's a fresh install.
        /// </summary>
        /// <param name="configs"></param>
        public static void GenerateTenantIdIfNull(InstallerConfigs configs)
        {
            // An existing tenant id is never replaced.
            if (!string.IsNullOrEmpty(configs.TenantId))
                return;

            // Tenant ids are only generated when the management server is in ServiceConfigs and
            // marked for install.
            if (!configs.ServiceConfigs.TryGetValue(ServiceNamesEnum.ManagementServer, out var msConfig) || !msConfig.Install)
            {
                Log.Debug("Skipping Tenant Id generation as MS is not part of the installation");
                return;
            }

            // Setup methods other than these two leave TenantId unset.
            switch (configs.SetupMethod)
            {
                case InstallMode.NewInstallation:
                    // StoreTenantIdInDb marks a generated id so that it gets saved; it is set only
                    // when an id is created here, not when one is read back.
                    configs.TenantId = ConnectInstanceIdHelper.CreateConnectInstanceIdFromGuid();
                    configs.StoreTenantIdInDb = true;
                    break;
                case InstallMode.UpdateVersion:
                    var (connectionString, _) = GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer");
                    // An empty connection string leaves TenantId unset and the database is not
                    // queried.
                    if (string.IsNullOrWhiteSpace(connectionString))
                        break;

                    string tenantId = SQLHelperSync.GetApplicationConfigFromDb(connectionString, "tenantId");
                    if (string.IsNullOrWhiteSpace(tenantId))
                    {
                        // If no tenantId is stored in the database, one is derived from
                        // ClusterHostName and port 4649 and flagged for storage; otherwise the
                        // stored value is reused.
                        configs.TenantId = ConnectInstanceIdHelper.CreateConnectInstanceIdFromAccessUrlAndPort(configs.ClusterHostName, 4649);
                        configs.StoreTenantIdInDb = true;
                    }
                    else
                    {
                        configs.TenantId = tenantId;
                    }
                    break;
            }
        }

        /// <summary>
        /// This is the parsing logic that is followed by PA in case of multi-tenancy support to implicitly determine if tenantId is required or not.
        /// </summary>
        /// <param name="configs"></param>
        /// <returns></returns>
        public static EnumTenantIdRequired GetTenantIdRequired(InstallerConfigs configs)
        {
            // The ProtocolAdapter entry must exist in ServiceConfigs. UNKNOWN is returned whenever
            // that adapter is not being installed.
            if (configs.ServiceConfigs[ServiceNamesEnum.ProtocolAdapter].Install)
            {
                if (configs.ServiceConfigs[ServiceNamesEnum.ProtocolAdapter].ConfigOverrides.TryGetValue(
                        "useConnectTenantId", out string useConnectTenantId)
                    && useConnectTenantId == "true")
                {
                    // REQUIRED only when the useConnectTenantId override is exactly "true"; any
                    // other value, such as "True", or a missing override gives NOTREQUIRED.
                    return EnumTenantIdRequired.REQUIRED;
                }
                return EnumTenantIdRequired.NOTREQUIRED;
            }
            return EnumTenantIdRequired.UNKNOWN;
        }

        public enum EnumTenantIdRequired
        {
            UNKNOWN,
            REQUIRED,
            NOTREQUIRED
        }

        /// <summary>
        /// Returns true only when a non-empty id was found. On false, componentId may be null or
        /// empty.
        /// </summary>
        public static bool TryGetComponentId(string componentName, out string componentId)
        {
            var logWrapper = Log.Wrap();

            // Prefer the ComponentId saved in the indestructible directory.
            componentId = LocalSettings.ComponentIdStore.GetComponentIdIfStoreExists(componentName, logWrapper);

            // If it does not exist, look for it in appsettings.json. (This is an unexpected condition.)
            if (string.IsNullOrEmpty(componentId))
            {
                // The fallback reads the "ComponentId" setting from the "AppSettings" section of
                // the component's appsettings JSON file.
                var jsonPath = LocalSettings.Paths.GetPathForAppConfigJson(componentName);
                var jsonConfig = new JsonConfig(logWrapper);
                componentId = jsonConfig.ExtractSettingFromJsonFile(jsonPath, "ComponentId", "AppSettings");
            }

            return !string.IsNullOrEmpty(componentId);
        }
    }
}
