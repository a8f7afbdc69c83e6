/*
 * Static helpers for the installer that act on an installed management server (MS) and file store
 * (FS). They create or update the admin user and API clients in the MS database and check
 * passwords against the policy stored there. They load existing encryption keys from config files
 * and databases into an InstallerEncryptor, build connection strings and data protectors, and
 * rename and restart protocol adapters. They also settle the tenant id and look up component ids.
 * Most database access goes through GetConnectionStringFromConfig, and several methods report
 * failure through an out InstallerErrorCode instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.Installer.Common
{
    public partial class Installer
    {
        /// <summary>
        /// Callback for passing status text to the caller; a message with no explicit type is
        /// reported as Information.
        /// </summary>
        public delegate void InstallStatusUpdate(string status, NotificationTypeId notificationTypeId = NotificationTypeId.Information);
    }

    public class InstallerExtras
    {
        /// <summary>
        /// Logger tagged with this class; Log.Wrap() hands it to shared helpers that take an
        /// ILogWrapper.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(InstallerExtras));

        /// <summary>
        /// resultCode is None on success and FailToUpsertAdminUser only if the database call
        /// throws. Hashing and building the connection string happen outside the try, so exceptions
        /// from them reach the caller.
        /// </summary>
        public static void UpsertAdminUser(InstallerConfigs configs, string userName, string plainPassword, bool mustChangePassword, out InstallerErrorCode resultCode)
        {
            resultCode = InstallerErrorCode.None;
            // Only the hash reaches the database. It is computed with a default
            // PasswordHashingConfig.
            string hashedPassword = new PasswordHashingService(new PasswordHashingConfig()).HashPassword(plainPassword);
            (string connectionString, string _) managementServerConnString = GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer");
            try
            {
                // The role is always "Administrator", whatever the caller wants.
                SQLHelperSync.AddUser(managementServerConnString.connectionString, userName, hashedPassword, "Administrator", mustChangePassword);
                Log.Information("Successfully set password and permission for {UserName}.", userName);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to create admin user");
                resultCode = InstallerErrorCode.FailToUpsertAdminUser;
            }
        }

        /// <summary>
        /// The secret is encrypted before anything touches the database, so the encryptor must be
        /// ready to encrypt database data. A null or empty result is treated as an encryption
        /// failure and nothing is written.
        /// </summary>
        public static void UpsertApiClient(InstallerConfigs configs, InstallerEncryptor encryptor, string clientId, string plainClientSecret, out InstallerErrorCode resultCode)
        {
            resultCode = InstallerErrorCode.None;
            string encryptedSecret = encryptor.EncryptDatabaseData(plainClientSecret);
            if (string.IsNullOrEmpty(encryptedSecret))
            {
                Log.Error("Failed to encrypt client secret");
                resultCode = InstallerErrorCode.FailToEncryptDatabaseData;
                return;
            }

            (string connectionString, string _) managementServerConnString = GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer");
            try
            {
                // "Front End" is refused and reported as ApiClientAlreadyExist. This check runs
                // after encryption, so for that id an encryption failure is reported first.
                if (clientId == "Front End")
                {
                    Log.Error("Api client with id '{ClientId}' is reserved and not editable.", clientId);
                    resultCode = InstallerErrorCode.ApiClientAlreadyExist;
                    return;
                }

                SQLHelperSync.UpsertApiClient(managementServerConnString.connectionString, clientId, clientId, encryptedSecret, false);
                Log.Information("Successfully set client id and client secret for '{ClientId}'.", clientId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to upsert client id and client secret pair");
                // Any exception from the upsert, including a connection failure, ends up as
                // FailToAddClientId.
                resultCode = InstallerErrorCode.FailToAddClientId;
            }
        }

        /// <summary>
        /// The policy JSON is read from the Settings row named PasswordSecurityConfig and returned
        /// so the caller can show the rules. The method awaits nothing and runs synchronously. If
        /// the scalar query yields null, the ToString call throws.
        /// </summary>
        public static async Task<(PasswordRequirementCode?, PasswordSecurityConfig)> CheckPassword(InstallerConfigs configs, string password)
        {
            string connectionString = GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer").Item1;
            string json = SQLHelperSync.ExecQueryScalar(connectionString, "SELECT Json FROM Settings where Name = 'PasswordSecurityConfig'").ToString();
            PasswordSecurityConfig securityConfig = JsonSerializer.Deserialize<PasswordSecurityConfig>(json);

            // A null result means the password passes. Each later check overwrites an earlier one,
            // so only the last failure is reported. Example: MinimumLength 8, upper and lower case
            // required, password "abc": the length check fails, the lowercase check passes, the
            // uppercase check fails, and the result is HaveUppercaseLetter.
            PasswordRequirementCode? failedRequirement = null;
            if (password.Length < securityConfig.MinimumLength)
            {
                failedRequirement = PasswordRequirementCode.HaveMinimumLength;
            }

            if (securityConfig.LowercaseRequired && !password.Any(char.IsLower))
            {
                failedRequirement = PasswordRequirementCode.HaveLowercaseLetter;
            }

            if (securityConfig.UppercaseRequired && !password.Any(char.IsUpper))
            {
                failedRequirement = PasswordRequirementCode.HaveUppercaseLetter;
            }

            return (failedRequirement, securityConfig);
        }

        /// <summary>
        /// MS keys are loaded into the encryptor first, because the certificate fetch gets the
        /// encryptor and needs it initialized. Any exception is logged and turned into (null,
        /// null).
        /// </summary>
        public static (X509Certificate2, string) GetConnectRootFromInstalledMsAndDb(InstallerConfigs configs, InstallerEncryptor installerEncryptor)
        {
            try
            {
                string connectionString = GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer").Item1;
                UseEncryptionKeysFromInstalledMs(configs, installerEncryptor);
                // Starting the async fetch on the thread pool before blocking keeps its
                // continuations off any caller synchronization context. GetAwaiter().GetResult()
                // rethrows the original exception rather than an AggregateException.
                return Task.Run(() => CertificateHelper.GetExistingCertificateFileFromDbAsync(ServiceNamesEnum.SOTICONNECTMS, connectionString, true, installerEncryptor))
                    .GetAwaiter()
                    .GetResult();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get connect root from installed MS + DB");
                return (null, null);
            }
        }

        /// <summary>
        /// Both file paths come from the MS service's app settings destination. If that service
        /// entry is null, the ?. passes a null path on to the Paths helpers.
        /// </summary>
        public static void UseEncryptionKeysFromInstalledMs(InstallerConfigs configs, InstallerEncryptor installerEncryptor)
        {
            string appSettingsPath = configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS]?.AppSettingsDestinationPath;
            string appConfigPath = Paths.GetPathForAppConfig(appSettingsPath);
            string encryptionCertFilePath = Paths.GetCertificateFilePath(appSettingsPath, "encryption-certificate.pfx");
            UseEncryptionKeysFromCustomPathMs(configs, installerEncryptor, appConfigPath, encryptionCertFilePath);
        }

        /// <summary>
        /// The MS key-encryption key comes from the app config entry "encryptionKeySecured", and
        /// the secured data key from the MS database under "MS_DEK". The certificate path and both
        /// keys go to the encryptor together.
        /// </summary>
        public static void UseEncryptionKeysFromCustomPathMs(InstallerConfigs configs, InstallerEncryptor installerEncryptor, string appConfigPath, string encryptionCertFilePath)
        {
            string stringData = AppConfigHelper.ExtractSettingFromConfigFile(appConfigPath, "encryptionKeySecured");
            string secured = SQLHelperSync.FetchSecuredDataEncryptionKey(GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer").Item1, "MS_DEK");
            installerEncryptor.InitializeMsEncryptionByExistedKeysAndCert(encryptionCertFilePath, stringData, secured);
        }

        /// <summary>
        /// Same as UseEncryptionKeysFromInstalledMs, except the caller supplies the secured data
        /// key, so no database connection is made.
        /// </summary>
        public static void UseEncryptionKeysFromInstalledMsNoDbAccess(InstallerConfigs configs, InstallerEncryptor installerEncryptor, string dekSecured)
        {
            string appSettingsPath = configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS]?.AppSettingsDestinationPath;
            string kek = AppConfigHelper.ExtractSettingFromConfigFile(Paths.GetPathForAppConfig(appSettingsPath), "encryptionKeySecured");
            string encryptionCertFilePath = Paths.GetCertificateFilePath(appSettingsPath, "encryption-certificate.pfx");
            installerEncryptor.InitializeMsEncryptionByExistedKeysAndCert(encryptionCertFilePath, kek, dekSecured);
        }

        /// <summary>
        /// FS counterpart: the certificate path is taken from the FSS service's app settings
        /// destination.
        /// </summary>
        public static void UseEncryptionKeysFromInstalledFs(InstallerConfigs configs, InstallerEncryptor installerEncryptor)
        {
            string encryptionCertFilePath = Paths.GetCertificateFilePath(configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS]?.AppSettingsDestinationPath, "encryption-certificate.pfx");
            UseEncryptionKeysFromCustomPathFs(configs, installerEncryptor, encryptionCertFilePath);
        }

        /// <summary>
        /// Unlike the MS case, both FS keys ("FS_KEK" and "FS_DEK") are read from the FS database.
        /// The key-encryption key and the certificate build an NG AES protector that decrypts the
        /// data key. The encryptor then gets the data key in both encrypted and decrypted form.
        /// </summary>
        public static void UseEncryptionKeysFromCustomPathFs(InstallerConfigs configs, InstallerEncryptor installerEncryptor, string encryptionCertFilePath)
        {
            (string connectionString, string _) fsConnectionString = GetConnectionStringFromConfig(configs, "DratavoConnectFileStoreService");
            string kek = SQLHelperSync.FetchSecuredDataEncryptionKey(fsConnectionString.connectionString, "FS_KEK");
            string encDek = SQLHelperSync.FetchSecuredDataEncryptionKey(fsConnectionString.connectionString, "FS_DEK");
            // The same purpose string is used in UseEncryptionKeysFromInstalledFsNoDbAccess, so
            // both paths build the same kind of protector.
            BaseDataProtector dataProtector = new NgAESDataProtector("encrypt config values and decrypt FS files", kek, encryptionCertFilePath, Log.Wrap());
            // FS_DEK is stored as Base64. A value that is not valid Base64 throws FormatException
            // here.
            byte[] encKey = dataProtector.Decrypt(Convert.FromBase64String(encDek));
            installerEncryptor.InitializeDatabaseFsDataProtector(encDek, encKey);
        }

        /// <summary>
        /// No-database variant of UseEncryptionKeysFromCustomPathFs: the caller supplies both keys,
        /// and the certificate path comes from the FSS app settings destination.
        /// </summary>
        public static void UseEncryptionKeysFromInstalledFsNoDbAccess(InstallerConfigs configs, InstallerEncryptor installerEncryptor, string kekSecured, string dekSecured)
        {
            string encryptionCertKeyFilePath = Paths.GetCertificateFilePath(configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS]?.AppSettingsDestinationPath, "encryption-certificate.pfx");
            BaseDataProtector dataProtector = new NgAESDataProtector("encrypt config values and decrypt FS files", kekSecured, encryptionCertKeyFilePath, Log.Wrap());
            byte[] encPasswordBytes = dataProtector.Decrypt(Convert.FromBase64String(dekSecured));
            installerEncryptor.InitializeDatabaseFsDataProtector(dekSecured, encPasswordBytes);
        }

        /// <summary>
        /// The database name picks the catalog on the configured SQL host. Callers here use only
        /// the first tuple item.
        /// </summary>
        public static (string, string) GetConnectionStringFromConfig(InstallerConfigs configs, string databaseName)
        {
            return SQLHelper.BuildSQLConnectionStringLegacy(configs.SQLIntegratedSecurity, configs.SQLServerHost, databaseName, configs.SQLUsername, configs.SQLPassword);
        }

        /// <summary>
        /// Built from the same SQL settings as GetConnectionStringFromConfig, but integrated
        /// security is passed last here.
        /// </summary>
        public static BaseDataProtector GetConnectionStringDataProtector(InstallerConfigs configs, string databaseName)
        {
            return LsConnectionStringDataProtector.GetDataProtector(configs.SQLServerHost, databaseName, configs.SQLUsername, configs.SQLPassword, configs.SQLIntegratedSecurity);
        }

        /// <summary>
        /// Gets the NG_AES data protector for RSA private key encryption using config values with sensitive data (tenantId, connection strings, PA names).
        /// </summary>
        public static BaseDataProtector GetConfigDataProtector(string appSettingsPath, string componentName, FileContainer container)
        {
            // Here appSettingsPath is read directly as the config file, while
            // UseEncryptionKeysFromInstalledMs first maps its path through GetPathForAppConfig.
            string managementServerKek = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "encryptionKeySecured");
            string encCertFileName = AppConfigHelper.ExtractSettingFromConfigFile(appSettingsPath, "encryptionCertificateFileName");
            // The certificate file name comes from the config file, and the resulting component
            // path is resolved through the container.
            string encCertFilePath = container.ResolvePath(Paths.GetCertificateFilePath(componentName, encCertFileName));
            return new NgAESDataProtector("encrypt config values", managementServerKek, encCertFilePath, Log.Wrap());
        }

        /// <summary>
        /// Any enum member whose name starts with the prefix passes, not only protocol adapters, so
        /// RenameProtocolAdapter still checks the result against its own list.
        /// </summary>
        public static bool TryGetProtocolAdapterServiceName(string paTypeStr, out ServiceNamesEnum serviceName)
        {
            // Maps a type such as "mqtt" to SOTICONNECTPAMQTT. The match ignores case, and a null
            // paTypeStr throws.
            return Enum.TryParse("SOTICONNECTPA" + paTypeStr.ToUpperInvariant(), true, out serviceName);
        }

        public static void RenameProtocolAdapter(
            InstallerConfigs config,
            ServiceNamesEnum serviceName,
            string newName,
            bool restart,
            out InstallerErrorCode errorCode)
        {
            errorCode = InstallerErrorCode.None;

            // Only these five adapter types are accepted; any other value returns
            // UnknownProtocolAdapterType before anything is changed.
            switch (serviceName)
            {
                case ServiceNamesEnum.SOTICONNECTPAREST:
                case ServiceNamesEnum.SOTICONNECTPASNMP:
                case ServiceNamesEnum.SOTICONNECTPAONVIF:
                case ServiceNamesEnum.SOTICONNECTPAMQTT:
                case ServiceNamesEnum.SOTICONNECTPAMQTTRPC:
                    break;
                default:
                    errorCode = InstallerErrorCode.UnknownProtocolAdapterType;
                    return;
            }

            // The indexer is used without a null check, so the adapter must have an entry in
            // ServiceConfigs.
            var appSettingsPath = config.ServiceConfigs[serviceName].AppSettingsDestinationPath;
            // Only the override key "oneTimeInitSettings.overridePaName" is written. The new name
            // takes effect the next time the adapter starts.
            var success = AppSettingsUtilities.TryUpdateCustomAppConfigData(new Dictionary<string, string>
            {
                ["oneTimeInitSettings.overridePaName"] = newName,
            }, appSettingsPath);

            if (!success)
            {
                errorCode = InstallerErrorCode.FailToRenameProtocolAdapter;
                return;
            }

            // Without restart, success returns with errorCode None and a log asking for a manual
            // restart.
            if (!restart)
            {
                Log.Information("Successfully renamed PA type {ServiceNamesEnum} to {NewName}. New name will be applied after PA restart. Please restart manually.", serviceName, newName);
                return;
            }

            Log.Information("Successfully renamed PA type {ServiceNamesEnum} to {NewName}. Restarting PA...", serviceName, newName);

            // The Windows service is found by comparing its name to the enum name, ignoring case.
            var controller = ServiceController.GetServices()
                .FirstOrDefault(x => string.Equals(x.ServiceName, serviceName.ToString(), StringComparison.OrdinalIgnoreCase));

            if (controller == null)
            {
                Log.Warning("Cannot find PA {ServiceNamesEnum} to restart. Please restart manually.", serviceName);
                errorCode = InstallerErrorCode.FailToRestartService;
                return;
            }

            // If this fails, the rename stays written and FailToRestartService is reported.
            var result = RobustServiceStarter.StartAndConfirm(controller);

            if (!result.Success)
            {
                Log.Warning(
                    "Cannot restart PA {ServiceNamesEnum}: {ResultFailMessage}. Please restart manually.",
                    serviceName,
                    result.FailMessage);
                errorCode = InstallerErrorCode.FailToRestartService;
            }
        }

        /// <summary>
        /// Set the TenantId if it is null based either on access URL (upgrade case) or GUID
        /// </summary>
        /// <param name="configs"></param>
        public static void GenerateTenantIdIfNull(InstallerConfigs configs)
        {
            // An existing tenant id is never replaced. Only Install and UpdateVersion set one;
            // other modes leave it empty.
            if (!string.IsNullOrEmpty(configs.TenantId))
            {
                return;
            }

            // If MS is missing or not marked for install, no tenant id is generated.
            if (!configs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out ServiceConfig managementServerConfigs) || !managementServerConfigs.Install)
            {
                Log.Debug("Skipping Tenant Id generation as MS is not part of the installation");
                return;
            }

            if (configs.SetupMethod == InstallMode.Install)
            {
                // A fresh install gets a GUID-based id, and StoreTenantIdInDb marks it for saving.
                configs.TenantId = ConnectInstanceIdHelper.CreateConnectInstanceIdFromGuid();
                configs.StoreTenantIdInDb = true;
                return;
            }

            if (configs.SetupMethod == InstallMode.UpdateVersion)
            {
                (string connectionString, string _) managementServerConnString = GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer");
                // With an empty connection string, the id stays unset and no database read
                // happens.
                if (string.IsNullOrWhiteSpace(managementServerConnString.connectionString))
                {
                    return;
                }

                var tenantIdInDb = SQLHelperSync.GetApplicationConfigFromDb(managementServerConnString.connectionString, "tenantId");
                if (string.IsNullOrWhiteSpace(tenantIdInDb))
                {
                    // An upgraded database with no stored id gets one built from ClusterHostName
                    // and port 4649 instead of a GUID, and it is flagged for saving.
                    configs.TenantId = ConnectInstanceIdHelper.CreateConnectInstanceIdFromAccessUrlAndPort(configs.ClusterHostName, 4649);
                    configs.StoreTenantIdInDb = true;
                    return;
                }

                // An id already in the database is reused, and StoreTenantIdInDb is left
                // unchanged.
                configs.TenantId = tenantIdInDb;
            }
        }

        /// <summary>
        /// UNKNOWN when the MQTT adapter is not being installed. REQUIRED only when its
        /// "useConnectTenantId" override is exactly "true", which is case-sensitive, so "True"
        /// gives NOTREQUIRED. The MQTT entry must exist in ServiceConfigs.
        /// </summary>
        public static EnumTenantIdRequired GetTenantIdRequired(InstallerConfigs configs)
        {
            if (!configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTPAMQTT].Install)
                return EnumTenantIdRequired.UNKNOWN;
            if (configs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTPAMQTT].ConfigOverrides.TryGetValue("useConnectTenantId", out string useTenantIdChk)
                && useTenantIdChk == "true")
            {
                return EnumTenantIdRequired.REQUIRED;
            }

            return EnumTenantIdRequired.NOTREQUIRED;
        }

        public enum EnumTenantIdRequired
        {
            UNKNOWN,
            REQUIRED,
            NOTREQUIRED
        }

        /// <summary>
        /// The component id store is tried first. If it gives nothing, the "ComponentId" value in
        /// the "AppSettings" section of the component's appsettings JSON is used. Returns true only
        /// when a non-empty id was found.
        /// </summary>
        public static bool TryGetComponentId(string componentName, out string componentId)
        {
            ILogWrapper logWrapper = Log.Wrap();
            componentId = ComponentIdStore.GetComponentIdIfStoreExists(componentName, logWrapper);
            if (string.IsNullOrEmpty(componentId))
            {
                string appSettingsPath = Paths.GetPathForAppConfigJson(componentName);
                JsonConfig appSettingsConfig = new JsonConfig(logWrapper);
                componentId = appSettingsConfig.ExtractSettingFromJsonFile(appSettingsPath, "ComponentId", "AppSettings");
            }
            return !string.IsNullOrEmpty(componentId);
        }
    }
}
