/*
 * Loads installer settings from an XML file next to the executable into one mutable object that
 * later installer steps read. InitializeFromConfigFile first flattens every add element into a
 * key/value map. It then turns each entry into a typed property, applying a default, decryption or
 * validation that differs from key to key. After that it builds one ServiceConfig per Service
 * element, including its config overrides and certificate bindings. MapConfigOverride runs for
 * each override and may set ClusterHostName as a side effect, and SetInstallMode runs only once
 * ServiceConfigs is filled because its Update path reads it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Services.Clusterization;

namespace Dratavo.IoT.Installer.Common;

/// <summary>
/// Properties are assigned in place while InitializeFromConfigFile reads them. If it throws part
/// way, every value read before the failure stays set on the object.
/// </summary>
public class InstallerConfigs
{
    public const string ServiceNamePrefix = "SOTICONNECT";
    public const string ServiceNamePaPrefix = "SOTICONNECTPA";
    public const string ServiceNameSIMPrefix = "SOTICONNECTSIM";
    /// <summary>
    /// Serilog logger tagged with this class as its source context, shared by all instances.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<InstallerConfigs>();
    public InstallMode SetupMethod { get; set; }
    public bool ManualMsFailoverInstall { get; set; }
    public string InstallDir { get; set; }
    public bool SQLIntegratedSecurity { get; set; }
    public bool SQLDeleteOnUninstall { get; set; }
    public bool SQLDeleteExistingOnInstall { get; set; }
    public bool SQLBackupOnUpdate { get; set; }
    public bool SQLBackupLogsOnUpdate { get; set; }
    public bool SQLBackupHistoryOnUpdate { get; set; }
    public bool SQLBackupDtdOnUpdate { get; set; }
    public bool SQLBackupFsOnUpdate { get; set; }
    public bool SQLBackupAuditOnUpdate { get; set; }
    public bool SQLBackupInstallerOnUpdate { get; set; }
    public bool IsPortableInstall { get; set; }
    public ServiceNamesEnum SingleUpdateComponentName { get; set; }

    public string SQLServerHost { get; set; }
    public string SQLUsername { get; set; }
    public string SQLPassword { get; set; }
    public bool SQLChangeConnInfoIsLocalInstanceOnly { get; set; }
    public bool SQLChangeConnInfoAcceptWithoutValidation { get; set; }
    public int SQLChangeConnInfoTimeoutSec { get; set; }
    public bool RemoveFsStoredFilesIfPossible { get; set; }
    public string ClusterHostName { get; set; }
    public string InstanceHostName { get; set; }
    public RootCertificateMode RootCertMode { get; set; }
    public string RootCertificateFilePath { get; set; }
    public System.Security.Cryptography.X509Certificates.X509Certificate2 ImportedRootCertificatePfx { get; set; }
    public string RootCertificatePassword { get; set; }
    public string InitialUserUsername { get; set; }
    public string InitialUserPassword { get; set; }
    public string InitialClientId { get; set; }
    public string InitialClientSecret { get; set; }
    /// <summary>
    /// The initializer supplies the default of true, because the loader only overwrites this when
    /// the RootCertificateTrustStoreCleanUp key is present.
    /// </summary>
    public bool RootCertificateTrustStoreCleanUp { get; set; } = true;
    /// <summary>
    /// 480 minutes is 8 hours. As a readonly field it can only change in the initializer or a
    /// constructor.
    /// </summary>
    public readonly int InitialFeLoginTimeoutInMin = 480;

    public Dictionary<ServiceNamesEnum, ServiceConfig> ServiceConfigs { get; set; }

    public System.Security.Cryptography.X509Certificates.X509Certificate2 PARestTempCertPFX { get; set; }
    public System.Security.Cryptography.X509Certificates.X509Certificate2 PAMqttTempCertPFX { get; set; }
    public System.Security.Cryptography.X509Certificates.X509Certificate2 PAMqttRpcTempCertPFX { get; set; }
    public System.Security.Cryptography.X509Certificates.X509Certificate2 PASnmpTempCertPFX { get; set; }
    public System.Security.Cryptography.X509Certificates.X509Certificate2 PAOnvifTempCertPFX { get; set; }

    public string FailoverConfigSourceBaseUrl { get; set; }
    public string FailoverConfigSourceClientId { get; set; }
    public string FailoverConfigSourceClientSecret { get; set; }
    public string FailoverConfigSourceUserName { get; set; }
    public string FailoverConfigSourceUserPassword { get; set; }
    public bool FailoverConfigMsPreferredStandby { get; set; }
    public bool FailoverConfigInstallAsMigration { get; set; }

    public string ClusterConfigMsApiClientId { get; set; }
    public string ClusterConfigMsApiClientSecret { get; set; }
    public string ClusterConfigMsApiUserName { get; set; }
    public string ClusterConfigMsApiUserPassword { get; set; }

    public MsUpdateScenario MsUpdateScenario { get; set; }
    public string CloneArchivePath { get; set; }
    public string CloneArchiveDescription { get; set; }
    public string CloneArchiveName { get; set; }
    /// <summary>
    /// Holds the UTF-8 bytes of the CloneArchivePassword setting. Stays null on a fresh object when
    /// that setting is missing or empty.
    /// </summary>
    public byte[] CloneArchiveEncryptionKey { get; set; }
    public bool CloneSkipLogs { get; set; }
    public string SelectedInstanceToRestore { get; set; }
    public bool RestoreSkipResetAdminUser { get; set; }
    public bool IsLoggingServiceStartInDebugMode { get; set; }
    public bool DeleteLogsOnUninstall { get; set; }
    public string OverrideLogMaximumFileSize { get; set; }
    public string OverrideLogMaxSizeRollBackups { get; set; }
    public EmbeddedResourceManager EmbeddedResources { get; set; }
    public bool ForceDeleteDbOnInstall { get; set; }
    public string TenantId { get; set; }
    public bool StoreTenantIdInDb { get; set; }
    public int StartupDelaySeconds { get; set; }
    /// <summary>
    /// Escaped backslashes give single backslash separators, so both relative paths are in Windows
    /// form.
    /// </summary>
    public string DatabaseExeRelativePath => "Dratavo.IoT.ManagementServer.Database\\lib\\Release\\net8.0\\Dratavo.IoT.ManagementServer.Database.exe";
    public string FrontEndClientIdRelativePath => "Dratavo.IoT.ManagementServer.Frontend\\dist\\clientId.json";


    /// <summary>
    /// Recomputed on every read, so it reflects ClusterHostName as finally resolved at the end of
    /// InitializeFromConfigFile or by MapConfigOverride.
    /// </summary>
    public string MsWebAccessUrl => BuildMsWebAccessUrl(ClusterHostName);

    public void InitializeFromConfigFile()
    {
        try
        {
            // The file is resolved against AppContext.BaseDirectory rather than the working
            // directory. A missing file raises FileNotFoundException, which the catch at the end
            // rethrows with the file name.
            var configXDocument = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "InstallerConfig.xml"));
            // DescendantNodes finds add elements at any depth under the root, not only direct
            // children, and matches the local name without a namespace.
            var nodes = configXDocument.Root?.DescendantNodes().OfType<XElement>().Where(node => node.Name == "add");
            // The key is the value of the element's first attribute and the value is the value of
            // its last attribute, so attribute order matters and attribute names are ignored. With
            // a single attribute the key and value are the same text, and two add elements with
            // the same key make ToDictionary throw ArgumentException.
            var settings = nodes?.ToDictionary(n => n.FirstAttribute?.Value!, n => n.LastAttribute?.Value!);
            // Null here only when the document has no root element, because nodes and settings
            // then both stay null through the null-conditional operators.
            if (settings == null)
            {
                Log.Error("InstallerSettings section in config file cannot be null");
                throw new Exception("InstallerSettings section in config file cannot be null");
            }

            // TryGetValue leaves the out value null for a missing key, and Convert.ToBoolean(null)
            // returns false. Empty or non-boolean text throws a FormatException, which is not
            // caught at this point and escapes the method unchanged.
            settings.TryGetValue("ManualMsFailoverInstall", out var manualMsFailover);
            ManualMsFailoverInstall = Convert.ToBoolean(manualMsFailover);

            settings.TryGetValue("IsPortableInstallation", out var isPortableInstallString);
            IsPortableInstall = Convert.ToBoolean(isPortableInstallString);

            settings.TryGetValue("RootCertificateMode", out var rootCertModeText);
            // Runs early and throws for a missing or unknown value, so no later setting is read in
            // that case.
            SetRootCertMode(rootCertModeText);

            settings.TryGetValue("InstallDir", out var installDir);
            InstallDir = installDir;

            settings.TryGetValue("OverrideLogLevelToDebug", out var isLoggingServiceStartInDebugModeString);
            // The FormatException is rethrown with the key name so the message points at the bad
            // setting. A missing key still gives false.
            try
            {
                IsLoggingServiceStartInDebugMode = Convert.ToBoolean(isLoggingServiceStartInDebugModeString);
            }
            catch (FormatException)
            {
                Log.Error("Please provide a valid boolean value for OverrideLogLevelToDebug");
                throw new Exception("Please provide a valid boolean value for OverrideLogLevelToDebug");
            }

            settings.TryGetValue("DeleteLogsOnUninstall", out var deleteLogsOnUninstallString);
            try
            {
                DeleteLogsOnUninstall = Convert.ToBoolean(deleteLogsOnUninstallString);
            }
            catch (FormatException)
            {
                Log.Error("Please provide a valid boolean value for DeleteLogsOnUninstall");
                throw new Exception("Please provide a valid boolean value for DeleteLogsOnUninstall");
            }

            // Local helper that defaults to true. For example "false" gives false, "no" gives true
            // because it does not parse, and a missing key gives true. bool.TryParse ignores case
            // and surrounding whitespace.
            bool TryParseBool(string? value) => bool.TryParse(value, out var result) ? result : true;

            // Backup on update
            settings.TryGetValue("SQLBackupOnUpdate", out var isBackupOnUpdateString);
            SQLBackupOnUpdate = TryParseBool(isBackupOnUpdateString);
            settings.TryGetValue("SQLBackupHistoryOnUpdate", out var isBackupHistoryOnUpdateString);
            SQLBackupHistoryOnUpdate = TryParseBool(isBackupHistoryOnUpdateString);

            settings.TryGetValue("SQLBackupLogsOnUpdate", out var isBackupLogsOnUpdateString);
            SQLBackupLogsOnUpdate = TryParseBool(isBackupLogsOnUpdateString);
            settings.TryGetValue("SQLBackupDtdOnUpdate", out var isBackupDtdOnUpdateString);
            SQLBackupDtdOnUpdate = TryParseBool(isBackupDtdOnUpdateString);
            settings.TryGetValue("SQLBackupFsOnUpdate", out var isBackupFsOnUpdateString);
            SQLBackupFsOnUpdate = TryParseBool(isBackupFsOnUpdateString);
            settings.TryGetValue("SQLBackupAuditOnUpdate", out var isBackupAuditOnUpdateString);
            SQLBackupAuditOnUpdate = TryParseBool(isBackupAuditOnUpdateString);
            settings.TryGetValue("SQLBackupInstallerOnUpdate", out var isBackupInstallerOnUpdateString);
            SQLBackupInstallerOnUpdate = TryParseBool(isBackupInstallerOnUpdateString);

            // Integrated Security
            settings.TryGetValue("useWindowsIntegratedSecurity", out var isSQLIntegratedSecurityString);
            try
            {
                // A missing key gives false, meaning SQL authentication with the username and
                // password below.
                SQLIntegratedSecurity = Convert.ToBoolean(isSQLIntegratedSecurityString);
            }
            catch (FormatException)
            {
                Log.Error("Please provide a valid boolean value for useWindowsIntegratedSecurity");
                throw new Exception("Please provide a boolean valid value for useWindowsIntegratedSecurity");
            }

            // Server name
            settings.TryGetValue("SQLServerHost", out var sqlServerHost);
            // The only SQL setting that is required. It throws directly, without the Log.Error
            // call the other checks make.
            if (string.IsNullOrEmpty(sqlServerHost))
            {
                throw new Exception("Please provide FQDN value for sqlServerHost");
            }
            this.SQLServerHost = sqlServerHost;
            // Username
            settings.TryGetValue("SQLUsername", out var sqlUsername);
            SQLUsername = sqlUsername;
            // Password
            settings.TryGetValue("SQLPassword", out var sqlPassword);
            // When TryDecrypt succeeds, the decrypted text replaces the configured value.
            // Otherwise the value is stored exactly as written. The same pattern is used for the
            // initial user password, the root certificate password and each certificate import
            // password.
            if (TestEncryption.TryDecrypt(sqlPassword, out var decryptedSqlPassword))
            {
                sqlPassword = decryptedSqlPassword;
            }

            SQLPassword = sqlPassword;

            try
            {
                settings.TryGetValue("SQLDeleteOnUninstall", out var deleteOnUninstallString);
                SQLDeleteOnUninstall = Convert.ToBoolean(deleteOnUninstallString);
            }
            catch (FormatException formatException)
            {
                Log.Error(formatException, @"Please provide a valid boolean value for SQLDeleteOnUninstall");
                throw new Exception("Please provide a valid boolean value for SQLDeleteOnUninstall");
            }

            settings.TryGetValue("SQLDeleteExistingOnInstall", out var deleteExistingOnInstall);
            // A missing or unparsable value falls back to false and is only logged as a warning,
            // so a typo here does not stop the install.
            var isDeleted = bool.TryParse(deleteExistingOnInstall, out var deletedStatus);
            if (isDeleted)
            {
                this.SQLDeleteExistingOnInstall = deletedStatus;
            }
            else
            {
                SQLDeleteExistingOnInstall = false;
                Log.Warning(@"SQLDeleteExistingOnInstall not specified in config. Assuming = false");
            }

            settings.TryGetValue("SQLChangeConnInfoIsLocalInstanceOnly", out var isLocalInstanceOnly);
            // Missing gives false, and empty or non-boolean text throws an uncaught
            // FormatException, the same as the next setting.
            this.SQLChangeConnInfoIsLocalInstanceOnly = Convert.ToBoolean(isLocalInstanceOnly);

            settings.TryGetValue("SQLChangeConnInfoAcceptWithoutValidation", out var acceptWithoutValidation);
            this.SQLChangeConnInfoAcceptWithoutValidation = Convert.ToBoolean(acceptWithoutValidation);

            settings.TryGetValue("SQLChangeConnInfoTimeoutSec", out var timeoutSec);
            // Convert.ToInt32 turns a missing key into 0 and "30" into 30. Non-numeric text throws
            // a FormatException that is not caught here.
            this.SQLChangeConnInfoTimeoutSec = Convert.ToInt32(timeoutSec);

            settings.TryGetValue("RemoveFsStoredFilesIfPossible", out var remoteFilesIfPossibleString);
            var success = bool.TryParse(remoteFilesIfPossibleString, out var remoteFilesIfPossible);
            // Unlike SQLDeleteExistingOnInstall, an absent or unparsable value defaults to true
            // here.
            RemoveFsStoredFilesIfPossible = success ? remoteFilesIfPossible : true;

            settings.TryGetValue("InitialUserName", out var initialUserName);
            InitialUserUsername = initialUserName;

            settings.TryGetValue("InitialUserPass", out var initialUserPass);

            if (TestEncryption.TryDecrypt(initialUserPass, out var decryptedPass))
            {
                initialUserPass = decryptedPass;
            }

            InitialUserPassword = initialUserPass;

            settings.TryGetValue("InitialClientId", out var initialClientId);
            InitialClientId = initialClientId;
            // Blank or whitespace-only text becomes null rather than an empty string, so a
            // present-but-empty setting and a missing one look the same.
            if (string.IsNullOrWhiteSpace(InitialClientId))
            {
                InitialClientId = null;
            }

            settings.TryGetValue("InitialClientSecret", out var initialClientSecret);
            InitialClientSecret = initialClientSecret;
            if (string.IsNullOrWhiteSpace(InitialClientSecret))
            {
                InitialClientSecret = null;
            }

            settings.TryGetValue("RootCertificateFilePath", out var rootCertificateFilePath);
            RootCertificateFilePath = rootCertificateFilePath;

            settings.TryGetValue("RootCertificatePassword", out var password);
            if (TestEncryption.TryDecrypt(password, out var decryptedRootCertPass))
            {
                password = decryptedRootCertPass;
            }
            RootCertificatePassword = password;

            settings.TryGetValue("OverrideLogMaximumFileSize", out var overrideLogMaximumFileSize);
            OverrideLogMaximumFileSize = overrideLogMaximumFileSize;
            settings.TryGetValue("OverrideLogMaxSizeRollBackups", out var overrideLogMaxSizeRollBackups);
            OverrideLogMaxSizeRollBackups = overrideLogMaxSizeRollBackups;

            settings.TryGetValue("InstanceHostname", out var instanceHostname);
            // Defaults to "localhost" and trims surrounding spaces. This value is also the
            // fallback for ClusterHostName at the end of the method.
            InstanceHostName = string.IsNullOrWhiteSpace(instanceHostname) ? "localhost" : instanceHostname.Trim();

            settings.TryGetValue("FailoverConfigSourceBaseUrl", out var failoverConfigSourceBaseUrl);
            FailoverConfigSourceBaseUrl = failoverConfigSourceBaseUrl;
            settings.TryGetValue("FailoverConfigSourceClientId", out var failoverConfigSourceClientid);
            FailoverConfigSourceClientId = failoverConfigSourceClientid;
            settings.TryGetValue("FailoverConfigSourceClientSecret", out var failoverConfigSourceClientSecret);
            FailoverConfigSourceClientSecret = failoverConfigSourceClientSecret;

            settings.TryGetValue("FailoverConfigSourceUserName", out var failoverConfigSourceUserName);
            FailoverConfigSourceUserName = failoverConfigSourceUserName;
            settings.TryGetValue("FailoverConfigSourceUserPassword", out var failoverConfigSourceUserPassword);
            FailoverConfigSourceUserPassword = failoverConfigSourceUserPassword;

            settings.TryGetValue("FailoverConfigMsPreferredStandby", out var isPreferredStandbyString);
            FailoverConfigMsPreferredStandby = Convert.ToBoolean(isPreferredStandbyString);

            settings.TryGetValue("FailoverConfigInstallAsMigration", out var installAsMigrationString);
            // Only a value that parses as a boolean is used. Missing or unparsable text means
            // false.
            if (bool.TryParse(installAsMigrationString, out var installAsMigration))
            {
                FailoverConfigInstallAsMigration = installAsMigration;
            }
            else
            {
                FailoverConfigInstallAsMigration = false; // if not specified explicitly, assume false
            }

            settings.TryGetValue("ClusterConfigMsApiClientId", out var msApiClientId);
            ClusterConfigMsApiClientId = msApiClientId;

            settings.TryGetValue("ClusterConfigMsApiClientSecret", out var msApiClientSecret);
            ClusterConfigMsApiClientSecret = msApiClientSecret;

            settings.TryGetValue("ClusterConfigMsApiUserName", out var msApiUserName);
            ClusterConfigMsApiUserName = msApiUserName;

            settings.TryGetValue("ClusterConfigMsApiUserPassword", out var msApiUserPassword);
            ClusterConfigMsApiUserPassword = msApiUserPassword;

            // Assigned only when the key exists. Otherwise the property keeps its current value,
            // which is true on a fresh object. A present but empty value throws FormatException.
            if (settings.TryGetValue("RootCertificateTrustStoreCleanUp", out var removeUpStoreCleanUp))
            {
                RootCertificateTrustStoreCleanUp = Convert.ToBoolean(removeUpStoreCleanUp);
            }

            settings.TryGetValue("CloneArchivePath", out var cloneArchivePath);
            CloneArchivePath = cloneArchivePath;

            settings.TryGetValue("CloneArchiveDescription", out var cloneArchiveDescription);
            CloneArchiveDescription = cloneArchiveDescription;

            settings.TryGetValue("CloneArchiveName", out var cloneArchiveFileName);
            CloneArchiveName = cloneArchiveFileName;

            settings.TryGetValue("CloneArchivePassword", out var cloneArchiveEncryptionKey);
            // The key is set only for non-empty text, so an empty setting leaves the previous
            // value, which is null on a fresh object. For example "abc" becomes three bytes.
            if (!string.IsNullOrEmpty(cloneArchiveEncryptionKey))
            {
                CloneArchiveEncryptionKey = Encoding.UTF8.GetBytes(cloneArchiveEncryptionKey);
            }

            settings.TryGetValue("SelectedInstanceToRestore", out var selectedInstanceToRestore);
            SelectedInstanceToRestore = selectedInstanceToRestore;

            settings.TryGetValue("RestoreSkipResetAdminUser", out var restoreSkipResetAdminUser);
            // True only for text that parses as true, ignoring case. Missing or unparsable text
            // gives false, and the same rule applies to CloneSkipLogs.
            RestoreSkipResetAdminUser = bool.TryParse(restoreSkipResetAdminUser, out var restoreSkipResetAdminUserBoolValue) && restoreSkipResetAdminUserBoolValue;

            settings.TryGetValue("CloneSkipLogs", out var cloneSkipLogs);
            CloneSkipLogs = bool.TryParse(cloneSkipLogs, out var cloneSkipLogsBoolValue) && cloneSkipLogsBoolValue;

            #region Services

            // Services are collected into a local dictionary and assigned only after the loop, so
            // a failure on any Service element leaves ServiceConfigs as it was before the call.
            var involvedServices = new Dictionary<ServiceNamesEnum, ServiceConfig>();
            // Only direct children of the root are read here, unlike the add elements, which are
            // collected at any depth. The root is known to be non-null because settings was built
            // from it.
            foreach (var service in configXDocument.Root?.Elements("Service")!)
            {
                // ServiceName is upper-cased with the invariant culture so the comparison with
                // MANAGEMENTSERVER in MapConfigOverride matches. A missing
                // UsesCertificateEncryption attribute becomes false.
                var serviceConfig = new ServiceConfig
                {
                    ServiceName = service.Attribute("ServiceName")?.Value?.ToUpperInvariant(),
                    RelativePath = service.Attribute("Path")?.Value,
                    LogServiceIp = service.Attribute("LogServiceIp")?.Value,
                    LogServicePort = service.Attribute("LogServicePort")?.Value,
                    AppSettingsDestinationPath = service.Attribute("AppSettingsDestinationPath")?.Value,
                    AppSettingsCopyPath = service.Attribute("AppSettingsCopyPath")?.Value,
                    LoggerConfigFileName = service.Attribute("LoggerConfigFileName")?.Value,
                    UsesCertificateEncryption = Convert.ToBoolean(service.Attribute("UsesCertificateEncryption")?.Value),
                    SnmpTrapPort = service.Attribute("SnmpTrapPort")?.Value,
                    DisplayName = service.Attribute("DisplayName")?.Value
                };

                // Both attributes are required for every Service element. Empty strings are
                // rejected the same way as missing attributes.
                if (string.IsNullOrEmpty(serviceConfig.ServiceName) || string.IsNullOrEmpty(serviceConfig.RelativePath))
                {
                    Log.Error("ServiceName, RelativePath in the Service section cannot be blank");
                    throw new Exception("ServiceName, RelativePath in the Service section cannot be blank");
                }

                try
                {
                    // A missing Install attribute dereferences null, and the general catch below
                    // reports that as blank. Text that is not a boolean hits the FormatException
                    // catch first. CopyToProgramData is assigned only when the attribute is
                    // present, so otherwise ServiceConfig keeps its own default.
                    serviceConfig.Install = Convert.ToBoolean(service.Attribute("Install")!.Value);
                    var copyToProgramDataAttribute = service.Attribute("CopyToProgramData")?.Value;
                    if (copyToProgramDataAttribute != null)
                    {
                        serviceConfig.CopyToProgramData = Convert.ToBoolean(copyToProgramDataAttribute);
                    }
                }
                catch (FormatException)
                {
                    Log.Error("Please provide a valid boolean value for Install and CopyToProgramData");
                    throw new Exception("Please provide a valid boolean value for Install and CopyToProgramData");
                }
                catch (Exception)
                {
                    Log.Error("Install in Service section cannot be blank");
                    throw new Exception("Install in Service section cannot be blank");
                }

                var  installAsServiceAttribute = service.Attribute("InstallAsService")?.Value;
                // Unparsable text is ignored without an error, leaving InstallAsService at its
                // default.
                if (installAsServiceAttribute != null && bool.TryParse(installAsServiceAttribute, out var installAsService))
                {
                    serviceConfig.InstallAsService = installAsService;
                }

                var includeIntoClusterString = service.Attribute("InstallAsPartOfCluster")?.Value;
                // A non-empty value also resets SkipClusterPaValidation to false and
                // ProtocolAdapterClusterId to 0. ProtocolAdapterClusterName may stay null if that
                // attribute is missing.
                if (!string.IsNullOrEmpty(includeIntoClusterString))
                {
                    try
                    {
                        serviceConfig.InstallAsPartOfCluster = Convert.ToBoolean(includeIntoClusterString);
                        serviceConfig.SkipClusterPaValidation = false;
                        serviceConfig.ProtocolAdapterClusterId = 0;
                        serviceConfig.ProtocolAdapterClusterName = service.Attribute("ProtocolAdapterClusterName")?.Value;
                    }
                    catch (FormatException)
                    {
                        Log.Error("Please provide a valid values for IncludeIntoCluster, ProtocolAdapterClusterName");
                        throw new Exception("Please provide a valid values for IncludeIntoCluster, ProtocolAdapterClusterId and SkipPartOfClusterValidation");
                    }
                }

                // Overrides are applied in document order, so a later ConfigOverride with the same
                // key replaces an earlier one.
                foreach (var configOverrideElement in service.Elements("ConfigOverride"))
                {
                    MapConfigOverride(configOverrideElement, serviceConfig);
                }

                // Parse any Cert Imports and Port Bindings for this Service
                foreach (var serviceCertificateImportInfo in service.Elements("CertificateImportAndBindInfo"))
                {
                    var serviceCertImportAndBindInfo = new CertificateImportAndBindInfo();
                    serviceCertImportAndBindInfo.Port = serviceCertificateImportInfo.Attribute("Port")?.Value;
                    serviceCertImportAndBindInfo.AppId = serviceCertificateImportInfo.Attribute("AppId")?.Value;
                    serviceCertImportAndBindInfo.SkipBinding = Convert.ToBoolean(serviceCertificateImportInfo.Attribute("SkipBinding")?.Value);
                    serviceCertImportAndBindInfo.IsCustomRoot = Convert.ToBoolean(serviceCertificateImportInfo.Attribute("IsCustomRoot")?.Value);
                    var serverCertificateModeString = serviceCertificateImportInfo.Attribute("ServerCertificateMode")?.Value;
                    // Unless SkipBinding is true, Port, AppId and ServerCertificateMode must all
                    // be non-empty. If binding is skipped, the mode is still checked by the next
                    // test.
                    if ((string.IsNullOrEmpty(serviceCertImportAndBindInfo.Port) || string.IsNullOrEmpty(serverCertificateModeString) || string.IsNullOrEmpty(serviceCertImportAndBindInfo.AppId)) && !serviceCertImportAndBindInfo.SkipBinding)
                    {
                        Log.Error("Port and AppId under CertificateImportAndBindInfo section cannot be blank if binding is required");
                        throw new NoNullAllowedException("Port and AppId under CertificateImportAndBindInfo section cannot be blank if binding is required");
                    }

                    if (string.IsNullOrEmpty(serverCertificateModeString))
                    {
                        Log.Error("ServerCertificateMode under CertificateImportAndBindInfo section cannot be blank");
                        throw new NoNullAllowedException("ServerCertificateMode under CertificateImportAndBindInfo section cannot be blank");
                    }

                    try
                    {
                        // Enum.Parse ignores case here and also accepts numeric text. Any other
                        // unknown name throws ArgumentException, which is reported with the list
                        // of modes.
                        serviceCertImportAndBindInfo.Mode = (ServerCertificateMode)Enum.Parse(typeof(ServerCertificateMode), serverCertificateModeString, true);
                    }
                    catch (ArgumentException)
                    {
                        Log.Error("Invalid ServerCertificateMode :{Mode} specified for CertificateImportAndBindInfo. List of valid modes are Skip, UseRootCert, LoadFromFile, UsePreInstalled", serverCertificateModeString);
                        throw new Exception("Invalid ServerCertificateMode :" + serverCertificateModeString + " specified for CertificateImportAndBindInfo. List of valid modes are Skip, UseRootCert, LoadFromFile, UsePreInstalled");
                    }

                    serviceCertImportAndBindInfo.FilePath = serviceCertificateImportInfo.Attribute("FilePath")?.Value;
                    var importCertPassword = serviceCertificateImportInfo.Attribute("Password")?.Value;
                    serviceCertImportAndBindInfo.CertHash = serviceCertificateImportInfo.Attribute("CertHash")?.Value;

                    // These checks are for null only, which means the attribute is absent. An
                    // empty value such as Password="" passes, as the message asks.
                    if (serviceCertImportAndBindInfo.FilePath == null || importCertPassword == null || serviceCertImportAndBindInfo.CertHash == null)
                    {
                        Log.Error("FilePath , Password and CertHash under CertificateImportAndBindInfo section cannot be null. Please specify these parameters as empty in config file");
                        throw new NoNullAllowedException("FilePath , Password and CertHash under CertificateImportAndBindInfo section cannot be null. Please specify these parameters as empty in config file");
                    }

                    if (TestEncryption.TryDecrypt(importCertPassword, out var decryptedPassword))
                    {
                        importCertPassword = decryptedPassword;
                    }

                    serviceCertImportAndBindInfo.Password = importCertPassword;

                    serviceConfig.CertificatesToImport.Add(serviceCertImportAndBindInfo);
                }

                if (serviceConfig is { RelativePath: not null, ServiceName: not null })
                {
                    try
                    {
                        // The name is parsed ignoring case. If two Service elements have the same
                        // name, the later one replaces the earlier entry.
                        var serviceName = (ServiceNamesEnum) Enum.Parse(typeof(ServiceNamesEnum), serviceConfig.ServiceName, true);
                        involvedServices[serviceName] = serviceConfig;
                    }
                    catch (Exception)
                    {
                        // The message lists every ServiceNamesEnum name, so the user can see which
                        // names are accepted.
                        Log.Error("Invalid service name {ServiceConfigServiceName}. Valid service names {Join}", serviceConfig.ServiceName, string.Join(", ", Enum.GetNames(typeof(ServiceNamesEnum))));
                        throw new Exception("Invalid service name " + serviceConfig.ServiceName + ". Valid service names are " + string.Join(", ", Enum.GetNames(typeof(ServiceNamesEnum))));
                    }
                }
            }

            this.ServiceConfigs = involvedServices;

            #endregion Services

            settings.TryGetValue("OverallMode", out var mode);
            // Must run after ServiceConfigs is assigned, because the Update case passes
            // ServiceConfigs and EmbeddedResources to the version check.
            SetInstallMode(mode);
            // Example: ClusterHostname " ms01 " becomes "ms01". If the key is absent but an
            // msWebAccessURL override already set a host, that host is kept. If the key is present
            // but empty, or no host was set at all, InstanceHostName is used.
            if (settings.TryGetValue("ClusterHostname", out var hostname) || string.IsNullOrWhiteSpace(ClusterHostName))
            {
                ClusterHostName = string.IsNullOrWhiteSpace(hostname) ? InstanceHostName : hostname.Trim();
            }
        }
        catch (FileNotFoundException fileNotFoundException)
        {
            // Only a missing file is turned into a friendlier message. Parse errors and every
            // other exception propagate unchanged.
            Log.Error("Installer configuration file does not exist {EFileName}", fileNotFoundException.FileName);
            throw new Exception("Installer configuration file does not exist " + fileNotFoundException.FileName);
        }
    }

        /// <summary>
        /// Validates one ConfigOverride element and stores its key/value pair in
        /// ConfigInDbOverrides when storeInDb is true, or in ConfigOverrides otherwise. A missing
        /// storeInDb attribute means false, and a repeated key overwrites the earlier value. For
        /// the management server's msWebAccessURL key, it also sets ClusterHostName.
        /// </summary>
        private void MapConfigOverride(XElement configOverrideElement, ServiceConfig serviceConfig)
        {
            string key = configOverrideElement.Attribute("key")?.Value;
            string value = configOverrideElement.Attribute("value")?.Value;
            bool storeInDb = Convert.ToBoolean(configOverrideElement.Attribute("storeInDb")?.Value);

            // Only these keys may have an empty or missing value, and such a value is stored as
            // is, possibly null.
            var paramsWithEmptyValueAllowed = new List<string> {

                                                "tenant_id",
                                                "oneTimeInitSettings.overridePaName"
                                               };

            if (!paramsWithEmptyValueAllowed.Contains(key))
            {
                // A missing key is never in the allow list, so it always fails this check and can
                // never reach the dictionary write. For example, key "tenant_id" with value "" is
                // accepted, while any other key with value "" throws.
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                {
                    string errorMsg = $"Key and Value under ConfigOverride section cannot be blank: {serviceConfig.ServiceName}.{key}";
                    Log.Error(errorMsg);
                    throw new NoNullAllowedException(errorMsg);
                }
            }

            // The key match is case-sensitive, and only the management server's override is
            // inspected. The full URL is still stored as a normal override after this block.
            if (key == "msWebAccessURL")
            {
                if (serviceConfig.ServiceName == ServiceNamesEnum.MANAGEMENTSERVER.ToString())
                {
                    // mWAU is set in a different final place, extract the hostname here, and keep on going
                    if(Uri.TryCreate(value, UriKind.Absolute, out var mWAU))
                    {
                        // Only the host part of the absolute URL is kept. InitializeFromConfigFile
                        // keeps this host unless a ClusterHostname setting is present.
                        ClusterHostName = mWAU.Host;
                    }
                    else
                    {
                        Log.Error("Please provide value url for msWebAccessUrl of service {ServiceConfigServiceName}", serviceConfig.ServiceName);
                        throw new Exception($"Please provide value url for msWebAccessUrl of service {serviceConfig.ServiceName}");
                    }
                }
            }

            (storeInDb ? serviceConfig.ConfigInDbOverrides : serviceConfig.ConfigOverrides)[key] = value;
        }

        /// <summary>
        /// Both the MANAGEMENTSERVER and PROTOCOLADAPTERSERVER entries must exist, or the indexer
        /// throws KeyNotFoundException. Because the || short-circuits, the second entry is only
        /// looked up when the management server is not being installed.
        /// </summary>
        public bool IsSqlServerConnectionNeeded()
        {
            var msOrPaShouldBeInstalled = ServiceConfigs[ServiceNamesEnum.MANAGEMENTSERVER].Install || ServiceConfigs[ServiceNamesEnum.PROTOCOLADAPTERSERVER].Install;
            // Uninstall needs the database only when it is going to be deleted. Modes that are not
            // listed, such as FailoverInstall, yield false.
            var currentEffortNeedsSqlDb = this.SetupMethod switch
            {
                InstallMode.Install => true,
                InstallMode.UpdateConfig => true,
                InstallMode.UpdateVersion => true,
                InstallMode.Uninstall => SQLDeleteOnUninstall,
                InstallMode.CreateBackup => true,
                InstallMode.RestoreBackup => true,
                _ => false
            };

            return msOrPaShouldBeInstalled && currentEffortNeedsSqlDb;
        }

        /// <summary>
        /// Returns true for ChangeDbConnStr when the management server is installed, and for
        /// RepairDtd or CreateBackup regardless of the services. The MANAGEMENTSERVER lookup runs
        /// first, so that entry must exist even for those two modes.
        /// </summary>
        public bool IsSqlServerConnectionNeededAny()
        {
            if (ServiceConfigs[ServiceNamesEnum.MANAGEMENTSERVER].Install && this.SetupMethod == InstallMode.ChangeDbConnStr) // MS
            {
                return true;
            }

            if (this.SetupMethod == InstallMode.RepairDtd || this.SetupMethod == InstallMode.CreateBackup)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds an https address from the given host, followed by the /Connect path. The host is
        /// inserted without any check or escaping.
        /// </summary>
        public string BuildMsWebAccessUrl(string hostName)
        {
            return $"https://{hostName}/Connect";
        }

        /// <summary>
        /// Matches exact, case-sensitive text. The config value "Restore" maps to RestoreBackup,
        /// and "Update" lets the version comparison choose the concrete update mode.
        /// </summary>
        private void SetInstallMode(string? modeFromConfigFile)
        {
            switch (modeFromConfigFile)
            {
                case "Install":
                    this.SetupMethod = InstallMode.Install;
                    return;
                case "Uninstall":
                    this.SetupMethod = InstallMode.Uninstall;
                    return;
                case "Update":
                    // The helper reads EmbeddedResources, so that property must be set before
                    // InitializeFromConfigFile is called for an update. On failure, both versions
                    // appear in the error.
                    if (!InstallerHelper.DetermineUpdateTypeFromVersion(this.EmbeddedResources, this.ServiceConfigs, out var updateType, out var installerVersion, out var existingVersion, out var serviceNamedWithVersion))
                    {
                        throw new Exception($"Can not run an update: existing version ({existingVersion}) and installer version ({installerVersion}) not compatible");
                    }
                    this.SetupMethod = updateType!.Value;
                    return;

                case "FailoverInstall":
                    this.SetupMethod = InstallMode.FailoverInstall;
                    return;

                case "CreateBackup":
                    this.SetupMethod = InstallMode.CreateBackup;
                    return;

                case "UpdateBackup":
                    this.SetupMethod = InstallMode.UpdateBackup;
                    return;

                case "Restore":
                    this.SetupMethod = InstallMode.RestoreBackup;
                    return;

                default:
                    // The error message lists every InstallMode name, not only the config words
                    // accepted by the cases above.
                    var modeStr = string.Join(", ", Enum.GetNames(typeof(InstallMode)));
                    if (string.IsNullOrEmpty(modeFromConfigFile))
                    {
                        Log.Error("Install mode cannot be blank");
                        throw new Exception("Install mode cannot be blank. Valid install modes are " + modeStr);
                    }

                    Log.Error("Unknown install mode : {ModeFromConfigFile}. Valid install modes are {ModeStr}", modeFromConfigFile, modeStr);
                    throw new Exception("Unknown install mode : " + modeFromConfigFile + ". Valid install modes are " + modeStr);
            }
        }

        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts numeric text. A missing key, which
        /// arrives as null, or an unknown name throws.
        /// </summary>
        private void SetRootCertMode(string rootCertMode)
        {
            if(Enum.TryParse<RootCertificateMode>(rootCertMode, out var mode))
            {
                RootCertMode = mode;
                return;
            }

            throw new Exception("unknown RootCertificateMode: " + rootCertMode);
        }
    }
