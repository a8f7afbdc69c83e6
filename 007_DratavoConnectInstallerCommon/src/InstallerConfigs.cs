/*
 * Gathers every setting one installer run needs and loads them from InstallerConfig.xml in the
 * application's base directory. InitializeFromConfigFile collects the "add" elements that apply to
 * the current platform into a key/value dictionary. It converts each key into a typed property
 * with its own default or failure rule, then turns each top-level "Service" element into a
 * ServiceConfig keyed by ServiceNamesEnum, and last resolves the install mode and the cluster host
 * name. That order matters: the "Update" mode reads ServiceConfigs and EmbeddedResources, and a
 * host taken from an msWebAccessURL override survives only if no ClusterHostname key follows. The
 * SQL-need queries read ServiceConfigs and SetupMethod, so they make sense only after loading.
 */
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Configuration;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.Installer.Common;

using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using Services.Clusterization;
using Actions;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;

/// <summary>
/// Mutable settings bag shared by the installer steps; apart from the file loader, several
/// properties (certificates, export paths, update scenario) are only ever assigned by other code,
/// never by InitializeFromConfigFile.
/// </summary>
public class InstallerConfigs
{
    /// <summary>
    /// Serilog logger tagged with this class as source context; errors are logged here before most
    /// configuration exceptions are thrown.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<InstallerConfigs>();

    /// <summary>
    /// The PA and SIM prefixes both begin with the plain prefix, so a StartsWith test against
    /// ServiceNamePrefix also matches names built from the other two.
    /// </summary>
    public const string ServiceNamePrefix = "SOTICONNECT";
    public const string ServiceNamePaPrefix = "SOTICONNECTPA";
    public const string ServiceNameSIMPrefix = "SOTICONNECTSIM";
    
    /// <summary>
    /// Set by SetInstallMode from the OverallMode key; for "Update" the concrete value comes from
    /// InstallerHelper.DetermineUpdateTypeFromVersion rather than from the file.
    /// </summary>
    public InstallMode SetupMethod { get; set; }
    /// <summary>
    /// A missing key yields null, which Convert.ToBoolean turns into false; text other than
    /// true/false throws FormatException straight out of the loader.
    /// </summary>
    public bool ManualMsFailoverInstall { get; set; }
    /// <summary>
    /// Copied verbatim from the InstallDir key and left null when the key is absent.
    /// </summary>
    public string InstallDir { get; set; }

    //sql connection
    public bool SQLIntegratedSecurity { get; set; }

    /// <summary>
    /// Besides its own meaning, this flag decides whether IsSqlServerConnectionNeeded asks for SQL
    /// details in Uninstall mode.
    /// </summary>
    public bool SQLDeleteOnUninstall { get; set; }
    public bool SQLDeleteExistingOnInstall { get; set; }
    /// <summary>
    /// This and the six backup flags below default to true when their key is missing or not
    /// parsable as a boolean.
    /// </summary>
    public bool SQLBackupOnUpdate { get; set; }
    public bool SQLBackupLogsOnUpdate { get; set; }
    public bool SQLBackupHistoryOnUpdate { get; set; }
    public bool SQLBackupDtdOnUpdate { get; set; }
    public bool SQLBackupFsOnUpdate { get; set; }
    public bool SQLBackupAuditOnUpdate { get; set; }
    public bool SQLBackupInstallerOnUpdate { get; set; }
    
    /// <summary>
    /// Read from the IsPortableInstallation key, not a key with this property's name; missing means
    /// false.
    /// </summary>
    public bool IsPortableInstall { get; set; } = false;

    /// <summary>
    /// Not assigned by InitializeFromConfigFile; it keeps the enum default until other code sets
    /// it.
    /// </summary>
    public ServiceNamesEnum SingleUpdateComponentName { get; set; }
    public string SQLServerHost { get; set; }
    public string SQLUsername { get; set; }
    public string SQLPassword { get; set; }
    public bool SQLChangeConnInfoIsLocalInstanceOnly { get; set; }
    public bool SQLChangeConnInfoAcceptWithoutValidation { get; set; }
    /// <summary>
    /// Convert.ToInt32 maps a missing key to 0, so an absent SQLChangeConnInfoTimeoutSec gives a
    /// zero timeout; non-numeric text throws FormatException without a friendly message.
    /// </summary>
    public int SQLChangeConnInfoTimeoutSec { get; set; }
    /// <summary>
    /// Defaults to true unless the key holds a parsable boolean.
    /// </summary>
    public bool RemoveFsStoredFilesIfPossible { get; set; }
    /// <summary>
    /// Built by ServiceUserConfig.Create from the whole settings dictionary, so its keys live
    /// alongside the others in the "add" list.
    /// </summary>
    public ServiceUserConfig ServiceUserConfig { get; set; }

    //trust cert
    /// <summary>
    /// Used for FE login url and every MS-bound url.
    /// Does not depend on machine-specific hostname.
    /// </summary>
    public string ClusterHostName { get; set; }

    /// <summary>
    /// Used for web server certificate binding.
    /// May just be "localhost" or a machine-specific hostname.
    /// </summary>
    public string InstanceHostName { get; set; }

    /// <summary>
    /// Mandatory: SetRootCertMode throws when the RootCertificateMode key is missing or does not
    /// name an enum value.
    /// </summary>
    public RootCertificateMode RootCertMode { get; set; }
    public string RootCertificateFilePath { get; set; }
    /// <summary>
    /// Starts true and is replaced only when the key exists; a present but empty value makes
    /// Convert.ToBoolean throw FormatException.
    /// </summary>
    public bool RootCertificateTrustStoreCleanUp { get; set; } = true;
    /// <summary>
    /// Not filled from the config file; holds a certificate loaded elsewhere.
    /// </summary>
    public X509Certificate2 ImportedRootCertificatePfx { get; set; }
    public string RootCertificatePassword { get; set; }

    /// <summary>
    /// Not read from the config file; other steps decide whether the cloud-link certificate step is
    /// shown.
    /// </summary>
    public bool ShouldShowCloudLinkCertificateStep { get; set; }

    /// <summary>
    /// Runtime state populated by the export step (<see cref="WebServerCertificateSetupHelper.ExportApiTokenSigningCert"/>)
    /// and consumed by <see cref="ClusterStateUpdater.PerformMandatoryCloudLinkStep"/> for the
    /// cloud-link cert validation/assignment call.
    /// </summary>
    public string MsApiTokenSigningCertExportPath { get; set; }

    /// <summary>
    /// Companion to MsApiTokenSigningCertExportPath; also runtime state not read from the file.
    /// </summary>
    public string MsApiTokenSigningCertExportName { get; set; }
    
    public string InitialUserUsername { get; set; }
    public string InitialUserPassword { get; set; }
    /// <summary>
    /// The true initialiser is only a default for instances that never load the file;
    /// InitializeFromConfigFile overwrites it with Convert.ToBoolean, so a missing
    /// InitialUserMustChangePass key ends up as false.
    /// </summary>
    public bool InitialUserMustChangePassword { get; set; } = true;
    public string InitialClientId { get; set; }
    public string InitialClientSecret { get; set; }
    public readonly int InitialFeLoginTimeoutInMin = 480; //8 hours in minutes, current fe setting. Use minutes for configurability.
    
    /// <summary>
    /// Replaced wholesale at the end of the Service loop; keyed by the parsed service name, and a
    /// second Service element with the same name replaces the first.
    /// </summary>
    public Dictionary<ServiceNamesEnum, ServiceConfig> ServiceConfigs { get; set; }
    /// <summary>
    /// The five PA temporary certificates are runtime state set by other steps; the loader never
    /// touches them.
    /// </summary>
    public X509Certificate2 PARestTempCertPFX { get; set; }
    public X509Certificate2 PAMqttTempCertPFX { get; set; }
    public X509Certificate2 PAMqttRpcTempCertPFX { get; set; }
    public X509Certificate2 PASnmpTempCertPFX { get; set; }
    public X509Certificate2 PAOnvifTempCertPFX { get; set; }
    
    /// <summary>
    /// URL of the MS being migrated from. Must be a full URI, e.g. "https://oldserver:8181/".
    /// Used to call GET api/Cluster/ManagementServerDefaultConfiguration on the old MS
    /// and seed the install configuration.
    /// </summary>
    public string FailoverConfigSourceBaseUrl { get; set; }

    /// <summary>
    /// OAuth2 client_id (--clientId in silent mode) for the v1 web token.
    /// </summary>
    public string FailoverConfigSourceClientId { get; set; }

    /// <summary>
    /// OAuth2 client_secret (--clientSecret in silent mode) for the v1 web token.
    /// </summary>
    public string FailoverConfigSourceClientSecret { get; set; }

    /// <summary>
    /// Username used to authenticate against the old MS (-u in silent mode).
    /// Leave empty to use client-credentials-only authentication (no IP allowlist check on old MS).
    /// </summary>
    public string FailoverConfigSourceUserName { get; set; }

    /// <summary>
    /// Password for <see cref="FailoverConfigSourceUserName"/> (-p in silent mode).
    /// </summary>
    public string FailoverConfigSourceUserPassword { get; set; }
    
    /// <summary>
    /// Parsed with Convert.ToBoolean, so missing means false and invalid text throws an unwrapped
    /// FormatException.
    /// </summary>
    public bool FailoverConfigMsPreferredStandby { get; set; }
    /// <summary>
    /// Parsed leniently: missing or unparsable text falls back to false without a warning.
    /// </summary>
    public bool FailoverConfigInstallAsMigration { get; set; }
    
    /// <summary>
    /// The four cluster MS API credentials are copied verbatim and may each be null.
    /// </summary>
    public string ClusterConfigMsApiClientId { get; set; }
    public string ClusterConfigMsApiClientSecret { get; set; }
    public string ClusterConfigMsApiUserName { get; set; }
    public string ClusterConfigMsApiUserPassword { get; set; }
    
    /// <summary>
    /// Not read from the config file.
    /// </summary>
    public MsUpdateScenario MsUpdateScenario { get; set; }

    public string CloneArchivePath { get; set; }
    public string CloneArchiveDescription { get; set; }
    public string CloneArchiveName { get; set; }
    public string SelectedInstanceToRestore { get; set; }
    public bool RestoreSkipResetAdminUser { get; set; }
    /// <summary>
    /// UTF-8 bytes of the CloneArchivePassword key, set only when that key is non-empty; a
    /// 12-character ASCII password gives a 12-byte key, multi-byte characters add more bytes.
    /// </summary>
    public byte[] CloneArchiveEncryptionKey { get; set; }
    public bool CloneSkipLogs { get; set; }
    
    //override log-controlling settings, specific to clusterization scenarios
    public bool IsLoggingServiceStartInDebugMode { get; set; }
    /// <summary>
    /// Read with Convert.ToBoolean inside a try that rewraps FormatException with a message naming
    /// the key.
    /// </summary>
    public bool DeleteLogsOnUninstall { get; set; }
    /// <summary>
    /// Both log overrides are kept as raw strings; the loader does no size or number validation on
    /// them.
    /// </summary>
    public string OverrideLogMaximumFileSize { get; set; }
    public string OverrideLogMaxSizeRollBackups { get; set; }
    /// <summary>
    /// The 2048 MB default survives unless the SpaceRequiredForExternalIntegrationLogFilesInMb key
    /// (note: no "Disk" prefix) parses as an Int32; negative numbers parse and are kept.
    /// </summary>
    public int DiskSpaceRequiredForExternalIntegrationLogFilesInMb { get; set; } = 2048;
    /// <summary>
    /// Must be assigned before InitializeFromConfigFile when OverallMode is "Update", because
    /// SetInstallMode hands it to DetermineUpdateTypeFromVersion.
    /// </summary>
    public EmbeddedResourceManager EmbeddedResources { get; set; }
    /// <summary>
    /// Not set by the file loader.
    /// </summary>
    public bool ForceDeleteDbOnInstall { get; set; }

    /// <summary>
    /// Optional tenant id for this installation.
    /// When present, the ManagementServer service runs with --TenantId=&lt;value&gt;
    /// and Database.exe emits a Tenant_Id column + tenant-aware Unique_App_Properties index.
    /// Empty means single-tenant (no TenantId arg, no TenantId column).
    /// </summary>
    public string TenantId { get; set; }

    /// <summary>
    /// True when the tenant value was supplied explicitly (silent --tenantId override or
    /// interactive prompt). False when it is a silent default (the install's ClusterHostName)
    /// that the database is not told about — matches the MSI's TenantMode=None behaviour and
    /// avoids creating a tenant filter that would hide pre-existing MS records.
    /// </summary>
    public bool StoreTenantIdInDb { get; set; }

    /// <summary>
    /// Optional startup delay (seconds) for the ManagementServer service. Written into
    /// ManagementServer/appsettings.json as General.StartupDelaySeconds so the service
    /// delays executing JobInitialization by the configured amount. 0 / unset = no delay.
    /// </summary>
    public int StartupDelaySeconds { get; set; }

    /// <summary>
    /// Performance-tuning profile (Low/Medium/High). Selects which set of SQL Server
    /// connection pool and Kestrel/Cache thread counts merges into ManagementServer/
    /// appsettings.json. Set to Low on resource-constrained hardware
    /// (shared VMs, 2-core boxes) to avoid SQL worker-thread starvation cascades.
    /// </summary>
    public PerformanceProfileType SelectedPerformanceProfile { get; set; }

    /// <summary>
    /// Fixed path with backslash separators, relative to the install root, unlike
    /// FrontEndClientIdRelativePath which is assembled with Path.Combine.
    /// </summary>
    public string DatabaseExeRelativePath =>
        "Dratavo.Connect.ManagementServer.Database\\lib\\Release\\Dratavo.Connect.ManagementServer.Database.exe";

    /// <summary>
    /// Joins the shared frontend relative path with clientId.json using the current platform's
    /// separator.
    /// </summary>
    public string FrontEndClientIdRelativePath =>
        Path.Combine(LocalSettings.Paths.FrontendRelativePath, "clientId.json");


    /// <summary>
    /// Recomputed on every read, so it follows the final ClusterHostName, including a host taken
    /// from an msWebAccessURL override.
    /// </summary>
    public string MsWebAccessUrl => ConnectUrlHelper.FqdnToConnectUrlString(ClusterHostName);

    
    /// <summary>
    /// Fills this instance in three passes: scalar settings from "add" elements, then Service
    /// elements into ServiceConfigs, then install mode and cluster host. Throws a plain Exception
    /// with a readable message for most bad input, but several Convert calls without a try let
    /// FormatException escape unwrapped.
    /// </summary>
    public void InitializeFromConfigFile()
    {
        // Only FileNotFoundException is translated here; XML parse errors and every other
        // exception propagate unchanged.
        try
        {
            // Resolved against AppContext.BaseDirectory, so the file is found next to the
            // executable regardless of the working directory.
            var configFileData = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "InstallerConfig.xml"));
            // DescendantNodes finds "add" elements at any depth, and roles come from attribute
            // position: the first attribute is the key and the last is the value, so in key="A"
            // platform="x" value="B" the entry is A to B. ToDictionary throws on a repeated key
            // among entries for this platform and on an element with no attributes (null key).
            var dict = configFileData.Root?.DescendantNodes().OfType<XElement>()
                .Where(node => node.Name == "add")
                .Where(SettingIsForCurrentPlatform)
                .ToDictionary(n => n.FirstAttribute?.Value, n => n.LastAttribute?.Value);

            // Null only when the document has no root element; an empty root gives an empty
            // dictionary instead.
            if (dict == null)
            {
                Log.Error("InstallerSettings section in config file cannot be null");
                throw new Exception("InstallerSettings section in config file cannot be null");
            }
            
            // TryGetValue leaves the out variable null for a missing key, which the
            // Convert.ToBoolean calls below read as false.
            dict.TryGetValue("ManualMsFailoverInstall", out var manualFoV);
            ManualMsFailoverInstall = Convert.ToBoolean(manualFoV);

            dict.TryGetValue("IsPortableInstallation", out var isPortableInstallation);
            IsPortableInstall = Convert.ToBoolean(isPortableInstallation);

            dict.TryGetValue("RootCertificateMode", out var rootCertMode);
            // Parsed before anything else can fail on services, so a bad RootCertificateMode stops
            // loading early.
            SetRootCertMode(rootCertMode);

            dict.TryGetValue("InstallDir", out var installDir);
            InstallDir = installDir;

            dict.TryGetValue("PerformanceProfile", out var perfProfile);
            // Optional: a blank value picks a hardware-based recommendation instead of failing.
            SetPerformanceProfile(perfProfile);

            // Wrapping only FormatException turns a text such as "yes" into a message that names
            // the offending key.
            try
            {
                dict.TryGetValue("OverrideLogLevelToDebug", out var overrideLogLevelToDebug);
                IsLoggingServiceStartInDebugMode = Convert.ToBoolean(overrideLogLevelToDebug);
            }
            catch (FormatException)
            {
                Log.Error("Please provide a valid boolean value for OverrideLogLevelToDebug");
                throw new Exception("Please provide a valid boolean value for OverrideLogLevelToDebug");
            }
            
            try
            {
                dict.TryGetValue("DeleteLogsOnUninstall", out var deleteLogsOnUninstall);
                DeleteLogsOnUninstall = Convert.ToBoolean(deleteLogsOnUninstall);
            }
            catch (FormatException)
            {
                Log.Error("Please provide a valid boolean value for DeleteLogsOnUninstall");
                throw new Exception("Please provide a valid boolean value for DeleteLogsOnUninstall");
            }
            
            // SQL Server backup/restore configuration

            // At upgrade time, the user decides whether to back up the SQL database.
            // This applies to automated (silent) installs where SQLBackupOnUpdate is configured in the config file.
            // If the key is absent from the file, we default to true (backup runs).
            var sqlBackupOnUpdateStr = dict.TryGetValue("SQLBackupOnUpdate", out var val1)
                ? val1 : null;
            // Boolean.TryParse accepts only true/false in any case; so "False" disables backup,
            // while a missing key or "no" both leave backup on.
            var sqlBackupOnUpdateIsParsable = Boolean.TryParse(sqlBackupOnUpdateStr, out var sqlBackupOnUpdateParsedBool);
            SQLBackupOnUpdate = sqlBackupOnUpdateIsParsable ? sqlBackupOnUpdateParsedBool : true;

            // fine-grained backup options

            var sqlBackupHistoryOnUpdateStr = dict.TryGetValue("SQLBackupHistoryOnUpdate", out var val2)
                ? val2 : null;
            // Same missing-or-unparsable means true rule as SQLBackupOnUpdate, applied per content
            // type.
            var sqlBackupHistoryOnUpdateIsParsable =
                Boolean.TryParse(sqlBackupHistoryOnUpdateStr, out var sqlBackupHistoryOnUpdateParsedBool);
           
            SQLBackupHistoryOnUpdate = sqlBackupHistoryOnUpdateIsParsable ? sqlBackupHistoryOnUpdateParsedBool : true;


            var sqlBackupLogsOnUpdateStr = dict.TryGetValue("SQLBackupLogsOnUpdate", out var val3)
                ? val3 : null;
            var sqlBackupLogsOnUpdateIsParsable =
                Boolean.TryParse(sqlBackupLogsOnUpdateStr, out var sqlBackupLogsOnUpdateParsedBool);
           
            SQLBackupLogsOnUpdate = sqlBackupLogsOnUpdateIsParsable ? sqlBackupLogsOnUpdateParsedBool : true;

            var sqlBackupDtdOnUpdateStr = dict.TryGetValue("SQLBackupDtdOnUpdate", out var val4)
                ? val4 : null;
            var sqlBackupDtdOnUpdateIsParsable =
                Boolean.TryParse(sqlBackupDtdOnUpdateStr, out var sqlBackupDtdOnUpdateParsedBool);
           
            SQLBackupDtdOnUpdate = sqlBackupDtdOnUpdateIsParsable ? sqlBackupDtdOnUpdateParsedBool : true;

            // FS, audit and installer backups follow the identical default-true rule.
            var sqlBackupFsOnUpdate = dict.TryGetValue("SQLBackupFsOnUpdate", out var val5) ? val5 : null;
            var sqlBackupFsOnUpdateIsParsable = bool.TryParse(sqlBackupFsOnUpdate, out var sqlBackupFsOnUpdateParsedBool);

            SQLBackupFsOnUpdate = sqlBackupFsOnUpdateIsParsable ? sqlBackupFsOnUpdateParsedBool : true;

            var sqlBackupAuditOnUpdate = dict.TryGetValue("SQLBackupAuditOnUpdate", out var val6) ? val6 : null;
            var sqlBackupAuditOnUpdateIsParsable = bool.TryParse(sqlBackupAuditOnUpdate, out var sqlBackupAuditOnUpdateParsedBool);
            SQLBackupAuditOnUpdate = sqlBackupAuditOnUpdateIsParsable ? sqlBackupAuditOnUpdateParsedBool : true;
            var sqlBackupInstallerOnUpdaterate = dict.TryGetValue("SQLBackupInstallerOnUpdate", out var val7) ? val7 : null;
            var sqlBackupInstallerOnUpdaterateIsParsable = bool.TryParse(sqlBackupInstallerOnUpdaterate, out var sqlBackupInstallerOnUpdaterateParsedbool);
            SQLBackupInstallerOnUpdate = sqlBackupInstallerOnUpdaterateIsParsable ? sqlBackupInstallerOnUpdaterateParsedbool : true;

            //check when installing
            try
            {
                // Missing means false; only invalid text reaches the catch.
                dict.TryGetValue("useWindowsIntegratedSecurity", out var useWindowsIntegratedSecurity);
                SQLIntegratedSecurity = Convert.ToBoolean(useWindowsIntegratedSecurity);
            }
            catch (FormatException)
            {
                Log.Error("Please provide a valid boolean value for useWindowsIntegratedSecurity");
                throw new Exception("Please provide a boolean valid value for useWindowsIntegratedSecurity");
            }

            dict.TryGetValue("SQLServerHost", out var sqlServerHost);
            // Checked on every run, including uninstall and backup modes, so every config file
            // must supply SQLServerHost.
            if (string.IsNullOrEmpty(sqlServerHost))
            {
                throw new Exception("Please provide FQDN value for sqlServerHost");
            }
            SQLServerHost = sqlServerHost;
            // Username and password are stored as given and may be null, for example when
            // integrated security is used.
            dict.TryGetValue("SQLUsername", out var username);
            SQLUsername = username;

            dict.TryGetValue("SQLPassword", out var password);
            SQLPassword = password;

            try
            {
                // Here the FormatException is passed to the logger so its details appear alongside
                // the message.
                dict.TryGetValue("SQLDeleteOnUninstall", out var sqlDeleteOnUninstall);
                SQLDeleteOnUninstall = Convert.ToBoolean(sqlDeleteOnUninstall);
            }
            catch (FormatException ex)
            {
                Log.Error(ex, "Please provide a valid boolean value for SQLDeleteOnUninstall");
                throw new Exception("Please provide a valid boolean value for SQLDeleteOnUninstall");
            }

            dict.TryGetValue("SQLDeleteExistingOnInstall", out var sqlDeleteExistingOnInstall);
            // Unlike the Convert-based flags, an invalid value here does not throw; it logs a
            // warning and falls back to false, the same as a missing key.
            if (Boolean.TryParse(sqlDeleteExistingOnInstall, out var sqlDeleteExistingOnInstallParsedBool))
            {
                SQLDeleteExistingOnInstall = sqlDeleteExistingOnInstallParsedBool;
            }
            else
            {
                SQLDeleteExistingOnInstall = false;
                Log.Warning("SQLDeleteExistingOnInstall not specified in config. Assuming = false");
            }

            dict.TryGetValue("SQLChangeConnInfoIsLocalInstanceOnly", out var sqlChangeConnInfoIsLocalInstanceOnly);
            // No try around these two, so invalid text surfaces as a raw FormatException.
            SQLChangeConnInfoIsLocalInstanceOnly = Convert.ToBoolean(sqlChangeConnInfoIsLocalInstanceOnly);
            
            dict.TryGetValue("SQLChangeConnInfoAcceptWithoutValidation",
                out var sqlChangeConnInfoAcceptWithoutValidation);
            SQLChangeConnInfoAcceptWithoutValidation = Convert.ToBoolean(sqlChangeConnInfoAcceptWithoutValidation);

            dict.TryGetValue("SQLChangeConnInfoTimeoutSec", out var sqlChangeConnInfoTimeoutSec);
            // Convert.ToInt32 turns a missing key into 0 and "30" into 30; non-numeric text
            // throws.
            SQLChangeConnInfoTimeoutSec = Convert.ToInt32(sqlChangeConnInfoTimeoutSec);
            
            dict.TryGetValue("RemoveFsStoredFilesIfPossible", out var removeFsStoredFilesIfPossibleStr);
            var removeFsStoredFilesIfPossibleStrIsParsable =
                bool.TryParse(removeFsStoredFilesIfPossibleStr, out var removeFsStoredFilesIfPossible);
            // Defaults to true when missing or unparsable.
            RemoveFsStoredFilesIfPossible = removeFsStoredFilesIfPossibleStrIsParsable ? removeFsStoredFilesIfPossible : true;

            dict.TryGetValue("InitialUserName", out var initialUserName);
            InitialUserUsername = initialUserName;

            dict.TryGetValue("InitialUserPass", out var initialUserPass);
            InitialUserPassword = initialUserPass;

            dict.TryGetValue("InitialUserMustChangePass", out var initialUserMustChangePass);
            // Overwrites the property's true default; absent means false.
            InitialUserMustChangePassword = Convert.ToBoolean(initialUserMustChangePass);

            dict.TryGetValue("InitialClientId", out var initialClientId);
            InitialClientId = initialClientId;
            // Whitespace-only client id and secret are normalised to null so later code can test
            // for null alone.
            if (String.IsNullOrWhiteSpace(InitialClientId)) InitialClientId = null;
            
            dict.TryGetValue("InitialClientSecret", out var initialClientSecret);
            InitialClientSecret = initialClientSecret;
            if (String.IsNullOrWhiteSpace(InitialClientSecret)) InitialClientSecret = null;

            dict.TryGetValue("RootCertificateFilePath", out var rootCertificateFilePath);
            RootCertificateFilePath = rootCertificateFilePath;

            dict.TryGetValue("RootCertificatePassword", out var rootCertificatePassword);
            RootCertificatePassword = rootCertificatePassword;

            dict.TryGetValue("OverrideLogMaximumFileSize", out var overrideLogMaximumFileSize);
            OverrideLogMaximumFileSize = overrideLogMaximumFileSize;
            
            dict.TryGetValue("OverrideLogMaxSizeRollBackups", out var overrideLogMaxSizeRollBackups);
            OverrideLogMaxSizeRollBackups = overrideLogMaxSizeRollBackups;
            
            dict.TryGetValue("SpaceRequiredForExternalIntegrationLogFilesInMb", out var switchFileSize);
            // Keeps the 2048 default when the text is missing or not an integer.
            if (Int32.TryParse(switchFileSize, out var parsedSwitchFileSize))
                DiskSpaceRequiredForExternalIntegrationLogFilesInMb = parsedSwitchFileSize;

            dict.TryGetValue("InstanceHostname", out var instanceHostname);
            // Trimmed, with "localhost" for a blank value; for example "  node1 " becomes "node1".
            // It is also the fallback for ClusterHostName at the end of loading.
            InstanceHostName = string.IsNullOrWhiteSpace(instanceHostname) ? "localhost" : instanceHostname.Trim();

            //migration from another MS
            dict.TryGetValue("FailoverConfigSourceBaseUrl", out var failoverConfigSourceBaseUrl);
            // The failover source settings are copied verbatim and may be null.
            FailoverConfigSourceBaseUrl = failoverConfigSourceBaseUrl;

            dict.TryGetValue("FailoverConfigSourceClientId", out var failoverConfigSourceClientId);
            FailoverConfigSourceClientId = failoverConfigSourceClientId;

            dict.TryGetValue("FailoverConfigSourceClientSecret", out var failoverConfigSourceClientSecret);
            FailoverConfigSourceClientSecret = failoverConfigSourceClientSecret;

            dict.TryGetValue("FailoverConfigSourceUserName", out var failoverConfigSourceUserName);
            FailoverConfigSourceUserName = failoverConfigSourceUserName;

            dict.TryGetValue("FailoverConfigSourceUserPassword", out var failoverConfigSourceUserPassword);
            FailoverConfigSourceUserPassword = failoverConfigSourceUserPassword;

            dict.TryGetValue("FailoverConfigMsPreferredStandby", out var failoverConfigMsPreferredStandby);
            FailoverConfigMsPreferredStandby = Convert.ToBoolean(failoverConfigMsPreferredStandby);

            dict.TryGetValue("FailoverConfigInstallAsMigration", out var failoverConfigInstallAsMigration);
            // Missing or unparsable means a normal failover install, not a migration.
            if (Boolean.TryParse(failoverConfigInstallAsMigration, out var isMigrationParsedBool))
            {
                FailoverConfigInstallAsMigration = isMigrationParsedBool;
            }
            else
            {
                FailoverConfigInstallAsMigration = false;
            }

            //cluster MS API connection config
            dict.TryGetValue("ClusterConfigMsApiClientId", out var clusterConfigMsApiClientId);
            ClusterConfigMsApiClientId = clusterConfigMsApiClientId;

            dict.TryGetValue("ClusterConfigMsApiClientSecret", out var clusterConfigMsApiClientSecret);
            ClusterConfigMsApiClientSecret = clusterConfigMsApiClientSecret;

            dict.TryGetValue("ClusterConfigMsApiUserName", out var clusterConfigMsApiUserName);
            ClusterConfigMsApiUserName = clusterConfigMsApiUserName;

            dict.TryGetValue("ClusterConfigMsApiUserPassword", out var clusterConfigMsApiUserPassword);
            ClusterConfigMsApiUserPassword = clusterConfigMsApiUserPassword;
            
            // Only overrides the true default when the key exists, and an empty value then throws
            // FormatException.
            if (dict.TryGetValue("RootCertificateTrustStoreCleanUp", out var removeOldRootCertsRaw))
            {
                RootCertificateTrustStoreCleanUp = Convert.ToBoolean(removeOldRootCertsRaw);
            };
            
            dict.TryGetValue("CloneArchivePath", out var cloneArchivePath);
            CloneArchivePath = cloneArchivePath;
            dict.TryGetValue("CloneArchiveDescription", out var cloneArchiveDescription);
            CloneArchiveDescription = cloneArchiveDescription;
            dict.TryGetValue("CloneArchiveName", out var cloneArchiveName);
            CloneArchiveName = cloneArchiveName;
            dict.TryGetValue("CloneArchivePassword", out var cloneArchivePassword);
            // Missing or empty password leaves CloneArchiveEncryptionKey as it was, null on a
            // fresh instance.
            if (!string.IsNullOrEmpty(cloneArchivePassword))
            {
                CloneArchiveEncryptionKey = System.Text.Encoding.UTF8.GetBytes(cloneArchivePassword);
            }
            dict.TryGetValue("SelectedInstanceToRestore", out var selectedInstanceToRestore);
            SelectedInstanceToRestore = selectedInstanceToRestore;
            dict.TryGetValue("RestoreSkipResetAdminUser", out var restoreSkipResetAdminUserStr);
            // True only for a parsable "true"; anything else, including a missing key, gives
            // false.
            RestoreSkipResetAdminUser = bool.TryParse(restoreSkipResetAdminUserStr, out var restoreSkipResetAdminUserOut) && restoreSkipResetAdminUserOut;
            
            dict.TryGetValue("CloneSkipLogs", out var cloneSkipLogs);
            CloneSkipLogs = bool.TryParse(cloneSkipLogs, out var cloneSkipLogsParsedBool) && cloneSkipLogsParsedBool;
            
            // Created after all scalar keys so Create sees the same dictionary as the rest of the
            // loader.
            ServiceUserConfig = ServiceUserConfig.Create(dict);

            var serviceConfigs = new Dictionary<ServiceNamesEnum, ServiceConfig>();
            // Only direct children of the root named Service are read; Root cannot be null here
            // because a null root already threw at the dictionary check.
            foreach (var serviceConfigElem in configFileData.Root?.Elements("Service")!)
            {
                // ServiceName is upper-cased so it matches enum names in any case; Platforms is
                // split on commas without trimming, so "Windows,Linux" works while "Windows,
                // Linux" yields " Linux". A missing Platforms attribute becomes an empty array,
                // meaning every platform.
                var serviceConfig = new ServiceConfig
                {
                    ServiceName = serviceConfigElem.Attribute("ServiceName")?.Value?.ToUpperInvariant(),
                    RelativePath = serviceConfigElem.Attribute("Path")?.Value,
                    LogServiceIp = serviceConfigElem.Attribute("LogServiceIp")?.Value,
                    LogServicePort = serviceConfigElem.Attribute("LogServicePort")?.Value,
                    AppSettingsDestinationPath = serviceConfigElem.Attribute("AppSettingsDestinationPath")?.Value,
                    AppSettingsCopyPath = serviceConfigElem.Attribute("AppSettingsCopyPath")?.Value,
                    LoggerConfigFileName = serviceConfigElem.Attribute("LoggerConfigFileName")?.Value,
                    UsesCertificateEncryption =
                        Convert.ToBoolean(serviceConfigElem.Attribute("UsesCertificateEncryption")?.Value),
                    SnmpTrapPort = serviceConfigElem.Attribute("SnmpTrapPort")?.Value,
                    DisplayName = serviceConfigElem.Attribute("DisplayName")?.Value,
                    Platforms = serviceConfigElem.Attribute("Platforms")?.Value?.Split(',') ?? []
                };

                // ServiceName and Path are the two attributes a Service element cannot omit.
                if (String.IsNullOrEmpty(serviceConfig.ServiceName) || String.IsNullOrEmpty(serviceConfig.RelativePath))
                {
                    Log.Error("ServiceName, RelativePath in the Service section cannot be blank");
                    throw new Exception("ServiceName, RelativePath in the Service section cannot be blank");
                }

                try
                {
                    // A missing Install attribute makes .Value throw a NullReferenceException that
                    // the general catch reports as blank. Text like "yes" gives FormatException
                    // instead. A service marked for install on an unsupported platform is switched
                    // off with a warning rather than failing.
                    serviceConfig.Install = Convert.ToBoolean(serviceConfigElem.Attribute("Install")!.Value);
                    if (serviceConfig.Install && !ServiceSupportsCurrentPlatform(serviceConfig))
                    {
                        Log.Warning("{ServiceName} is not supported for current platform. It will not be installed", serviceConfig.ServiceName);
                        serviceConfig.Install = false;
                    }

                    // Left at the ServiceConfig default when the attribute is absent; only a
                    // present value is converted.
                    var copyToProgramData = serviceConfigElem.Attribute("CopyToProgramData")?.Value;
                    if (copyToProgramData != null)
                    {
                        serviceConfig.CopyToProgramData = Convert.ToBoolean(copyToProgramData);
                    }
                }
                catch (FormatException)
                {
                    // FormatException from either Install or CopyToProgramData lands here, so the
                    // message names both.
                    Log.Error("Please provide a valid boolean value for Install and CopyToProgramData");
                    throw new Exception("Please provide a valid boolean value for Install and CopyToProgramData");
                }
                catch (Exception)
                {
                    Log.Error("Install in Service section cannot be blank");
                    throw new Exception("Install in Service section cannot be blank");
                }

                // An unparsable InstallAsService value is silently ignored and the default stays.
                var installAsService = serviceConfigElem.Attribute("InstallAsService")?.Value;
                if (installAsService != null && Boolean.TryParse(installAsService, out var installAsServiceParseBool))
                {
                    serviceConfig.InstallAsService = installAsServiceParseBool;
                }

                //only for PAs
                var isPartOfCluster = serviceConfigElem.Attribute("InstallAsPartOfCluster")?.Value;
                // When the attribute is present, even as "false", the cluster id is reset to 0 and
                // validation skipping to false before the cluster name is taken.
                if (!String
                        .IsNullOrEmpty(
                            isPartOfCluster)) 
                {
                    try
                    {
                        serviceConfig.InstallAsPartOfCluster = Convert.ToBoolean(isPartOfCluster);
                        serviceConfig.SkipClusterPaValidation = false;
                        serviceConfig.ProtocolAdapterClusterId = 0;
                        serviceConfig.ProtocolAdapterClusterName = serviceConfigElem.Attribute("ProtocolAdapterClusterName")?.Value;
                    }
                    catch (FormatException)
                    {
                        Log.Error("Please provide a valid values for IncludeIntoCluster, ProtocolAdapterClusterName");
                        throw new Exception(
                            "Please provide a valid values for IncludeIntoCluster, ProtocolAdapterClusterId and SkipPartOfClusterValidation");
                    }
                }
//reading default values from config. 
                foreach (var configOverrideElement in serviceConfigElem.Elements("ConfigOverride"))
                {
                    // Each ConfigOverride is validated and routed to the in-DB or regular override
                    // map by MapConfigOverride.
                    MapConfigOverride(configOverrideElement, serviceConfig);
                }

                // Each CertificateImportAndBindInfo child becomes one entry in the service's
                // CertificatesToImport list, in document order.
                foreach (var certificateImportAndBindInfoElement in serviceConfigElem.Elements("CertificateImportAndBindInfo"))
                {
                    var certImportAndBindInfo = new CertificateImportAndBindInfo();
                    certImportAndBindInfo.Port = certificateImportAndBindInfoElement.Attribute("Port")?.Value;
                    certImportAndBindInfo.AppId = certificateImportAndBindInfoElement.Attribute("AppId")?.Value;
                    // Missing SkipBinding or IsCustomRoot attributes mean false, so binding is
                    // required by default.
                    certImportAndBindInfo.SkipBinding = Convert.ToBoolean(certificateImportAndBindInfoElement.Attribute("SkipBinding")?.Value);
                    certImportAndBindInfo.IsCustomRoot = Convert.ToBoolean(certificateImportAndBindInfoElement.Attribute("IsCustomRoot")?.Value);
                    var mode = certificateImportAndBindInfoElement.Attribute("ServerCertificateMode")?.Value;
                    
                    // Port, mode and AppId are all required unless SkipBinding is true; the mode
                    // itself is checked again below regardless of SkipBinding.
                    if ((String.IsNullOrEmpty(certImportAndBindInfo.Port) ||
                         String.IsNullOrEmpty(mode) || 
                         String.IsNullOrEmpty(certImportAndBindInfo.AppId)) && !certImportAndBindInfo.SkipBinding)
                    {
                        Log.Error(
                            "Port and AppId under CertificateImportAndBindInfo section cannot be blank if binding is required");
                        throw new NoNullAllowedException(
                            "Port and AppId under CertificateImportAndBindInfo section cannot be blank if binding is required");
                    }
                    if (String.IsNullOrEmpty(mode) )
                    {
                        Log.Error(
                            "ServerCertificateMode under CertificateImportAndBindInfo section cannot be blank");
                        throw new NoNullAllowedException(
                            "ServerCertificateMode under CertificateImportAndBindInfo section cannot be blank");
                    }
                    try
                    {
                        // Case-insensitive, so "loadfromfile" parses; Enum.Parse also accepts
                        // numeric text.
                        certImportAndBindInfo.Mode = (ServerCertificateMode) Enum.Parse(typeof(ServerCertificateMode), mode, true);
                    }
                    catch (ArgumentException)
                    {
                        Log.Error("Invalid ServerCertificateMode :{Mode} specified for CertificateImportAndBindInfo. List of valid modes are Skip, UseRootCert, LoadFromFile, UsePreInstalled",
                            mode);
                        throw new Exception(
                            "Invalid ServerCertificateMode :" + mode +
                            " specified for CertificateImportAndBindInfo. List of valid modes are " +
                            "Skip, UseRootCert, LoadFromFile, UsePreInstalled");
                    }
                    certImportAndBindInfo.FilePath = certificateImportAndBindInfoElement.Attribute("FilePath")?.Value;
                    var pass = certificateImportAndBindInfoElement.Attribute("Password")?.Value;
                    certImportAndBindInfo.CertHash = certificateImportAndBindInfoElement.Attribute("CertHash")?.Value;
   
                    // The three attributes must be present, though empty strings are allowed; null
                    // here only means the attribute was left out.
                    if (certImportAndBindInfo.FilePath == null || pass == null || certImportAndBindInfo.CertHash == null)
                    {
                        Log.Error(
                            "FilePath , Password and CertHash under CertificateImportAndBindInfo section cannot be null. Please specify these parameters as empty in config file");
                        throw new NoNullAllowedException(
                            $"FilePath , Password and CertHash under CertificateImportAndBindInfo section cannot be null. Please specify these parameters as empty in config file");
                    }

                    certImportAndBindInfo.Password = pass;

                    serviceConfig.CertificatesToImport.Add(certImportAndBindInfo);
                }

                if (serviceConfig.RelativePath != null && serviceConfig.ServiceName != null)
                {
                    try
                    {
                        // Case-insensitive match of the upper-cased name; the indexer means a
                        // later Service element with the same name replaces an earlier one.
                        var enumValue =
                            (ServiceNamesEnum) Enum.Parse(typeof(ServiceNamesEnum), serviceConfig.ServiceName, true);
                        serviceConfigs[enumValue] = serviceConfig;
                    }
                    catch (Exception)
                    {
                        // Any parse failure is reported with the full list of enum names so the
                        // file author can correct the spelling.
                        Log.Error("Invalid service name {ServiceConfigServiceName}. Valid service names {Join}",
                            serviceConfig.ServiceName, string.Join(", ", Enum.GetNames(typeof(ServiceNamesEnum))));
                        throw new Exception("Invalid service name " + serviceConfig.ServiceName +
                                            ". Valid service names are " +
                                            string.Join(", ", Enum.GetNames(typeof(ServiceNamesEnum))));
                    }
                }
            }

            // Assigned before SetInstallMode so the Update branch can inspect which services are
            // configured.
            ServiceConfigs = serviceConfigs;

            dict.TryGetValue("OverallMode", out var InstallMode);
            // Exact, case-sensitive string match on OverallMode; missing text throws the "cannot
            // be blank" error.
            SetInstallMode(InstallMode); 
            
            // Runs when a ClusterHostname key exists or no msWebAccessURL override has set the
            // host. A present key replaces the override's host, and a blank one falls back to
            // InstanceHostName. With neither key nor override, ClusterHostName equals
            // InstanceHostName, e.g. "localhost".
            if (dict.TryGetValue("ClusterHostname", out var clusterHost) || String.IsNullOrWhiteSpace(ClusterHostName))
            {
                ClusterHostName = String.IsNullOrWhiteSpace(clusterHost) ? InstanceHostName : clusterHost.Trim();
            }
        }
        catch (FileNotFoundException ex)
        {
            // ex.FileName holds the full path that was probed, which makes the message point at
            // the exact location.
            Log.Error("Installer configuration file does not exist {EFileName}", ex.FileName!);
            throw new Exception("Installer configuration file does not exist " + ex.FileName);
        }
    }

    /// <summary>
    /// Validates and maps config elements from the file into the corresponding variables
    /// </summary>
    private void MapConfigOverride(XElement configOverrideElement, ServiceConfig serviceConfig)
    {
        // Key and value may come back null when the attributes are missing.
        var key = configOverrideElement.Attribute("key")?.Value;
        var value = configOverrideElement.Attribute("value")?.Value;
        // Missing storeInDb means false, so the override goes to the regular ConfigOverrides map.
        var storeInDb = Convert.ToBoolean(configOverrideElement.Attribute("storeInDb")?.Value);

        // Keys in this list may carry an empty or missing value, for example an empty tenant_id; a
        // missing key is never allowed because null is not in the list.
        var exceptList = new List<string>
        {
            "tenant_id",
            "oneTimeInitSettings.overridePaName",
            "PasswordSecured",
            "mqttServer.mqttServerAddress",
            "mqttServer.mqttPort",
            "mqttServer.mqttLogin",
            "mqttServer.mqttPasswordSecured",
            "mqttServer.mqttCaCert",
            "mqttServer.mqttCaCertPasswordSecured",
            "mqttServer.mqttCert",
            "mqttServer.mqttCertPasswordSecured",
        };
        
        if (!exceptList.Contains(key) && 
            (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(value)))
        {
            var error = $"Key and Value under ConfigOverride section cannot be blank: {serviceConfig.ServiceName}.{key}";
            
            Log.Error(error);
            throw new NoNullAllowedException(error);
        }

        // Case-sensitive key match, honoured only for the MS service; ServiceName was upper-cased
        // earlier, so it compares equal to the enum name whatever case the file used.
        if (key == "msWebAccessURL")
        {
            if (serviceConfig.ServiceName == ServiceNamesEnum.SOTICONNECTMS.ToString())
            {
                if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
                {
                    // Only the host part is kept; scheme, port and path are dropped, and a later
                    // ClusterHostname key can still replace it.
                    ClusterHostName = uri.Host;
                }
                else
                {
                    Log.Error("Please provide value url for msWebAccessUrl of service {ServiceConfigServiceName}",
                        serviceConfig.ServiceName);
                    throw new Exception("Please provide value url for msWebAccessUrl of service " +
                                        serviceConfig.ServiceName);
                }
            }
        }
        
        // A repeated key within one service overwrites the earlier value in the chosen map;
        // msWebAccessURL is stored too, not only used for the host.
        var configDict = storeInDb ? serviceConfig.ConfigInDbOverrides : serviceConfig.ConfigOverrides;
        configDict[key] = value;
    }

    /// <summary>
    /// Determines whether we need to collect sql connection data from the user.
    /// </summary>
    /// <returns></returns>
    public bool IsSqlServerConnectionNeeded()
    {
        // Indexes both entries directly, so a config without an MS or DATABASE Service element
        // throws KeyNotFoundException here.
        var isMsOrDbServiceToInstall =  ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install ||
                            ServiceConfigs[ServiceNamesEnum.SOTICONNECTDATABASE].Install;
        // Modes not listed, such as FailoverInstall or UpdateBackup, give false; Uninstall with
        // SQLDeleteOnUninstall false also gives false, because nothing is deleted.
        var isSqlNeccesarySetupMethod = SetupMethod switch
        {
            InstallMode.Install => true,
            InstallMode.UpdateConfig => true,
            InstallMode.UpdateVersion => true,
            InstallMode.Uninstall => SQLDeleteOnUninstall,
            InstallMode.CreateBackup => true,
            InstallMode.RestoreBackup => true,
            _ => false
        };
        return isMsOrDbServiceToInstall && isSqlNeccesarySetupMethod; 
    }

    public bool IsSqlServerConnectionNeededAny()
    {
        // The MS entry is indexed before SetupMethod is checked, so it must exist even when the
        // mode is RepairDtd.
        if (ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install && SetupMethod == InstallMode.ChangeDbConnStr)
        {
            return true;
        }
        // RepairDtd and CreateBackup need SQL regardless of which services are selected.
        if (SetupMethod is InstallMode.RepairDtd or InstallMode.CreateBackup)
        {
            return true;
        }

        return false;
    }

    private void SetInstallMode(string? modeFromConfigFile)
    {
        // Only the seven case-sensitive strings below are accepted; "Restore" maps to
        // RestoreBackup, and any other InstallMode name reaches the default branch and throws.
        switch (modeFromConfigFile)
        {
            case "Install":
                SetupMethod = InstallMode.Install;
                break;
            case "Uninstall":
                SetupMethod = InstallMode.Uninstall;
                break;
            case "Update":
                // Compares installed and embedded versions using EmbeddedResources and
                // ServiceConfigs and returns the concrete update mode; on false the out versions
                // feed the error message.
                if (InstallerHelper.DetermineUpdateTypeFromVersion(
                        EmbeddedResources, ServiceConfigs, out var updateMode,
                        out var installerDbVersion, out var installedServicesProductVersion,
                        out var embeddedResListProductVersion))
                {
                    SetupMethod = updateMode.Value;
                }
                else
                {
                    throw new Exception(
                        $"Can not run an update: existing version ({installedServicesProductVersion}) and installer version ({installerDbVersion}) not compatible");
                }
                
                break;
            case "FailoverInstall":
                SetupMethod = InstallMode.FailoverInstall;
                break;
            case "CreateBackup":
                SetupMethod = InstallMode.CreateBackup;
                break;
            case "UpdateBackup":
                SetupMethod = InstallMode.UpdateBackup;
                break;
            case "Restore":
                SetupMethod = InstallMode.RestoreBackup;
                break;

            default:
                // Lists every InstallMode name so the error shows the choices.
                var modeStr = string.Join(", ", Enum.GetNames<InstallMode>());
                if (string.IsNullOrEmpty(modeFromConfigFile))
                {
                    Log.Error("Install mode cannot be blank");
                    throw new Exception("Install mode cannot be blank. Valid install modes are " + modeStr);
                }
                Log.Error("Unknown install mode : {ModeFromConfigFile}. Valid install modes are {ModeStr}",
                    modeFromConfigFile, modeStr);
                throw new Exception("Unknown install mode : " + modeFromConfigFile + 
                                    ". Valid install modes are " + modeStr);
        }
    }

    /// <summary>
    /// Throws for null, empty or unknown text; this Enum.TryParse overload is case-sensitive and
    /// also accepts numeric text.
    /// </summary>
    private void SetRootCertMode(string rootCertMode)
    {
        if (Enum.TryParse(rootCertMode, out RootCertificateMode certMode))
        {
            RootCertMode = certMode;
            return;
        }
        
        throw new Exception($"unknown RootCertificateMode: {rootCertMode}");
    }

    /// <summary>
    /// A blank value falls back to HardwareProfileEvaluator's recommendation and logs it; otherwise
    /// the text is trimmed and parsed ignoring case, so " low " selects Low.
    /// </summary>
    private void SetPerformanceProfile(string? performanceProfileFromConfigFile)
    {
        if (string.IsNullOrWhiteSpace(performanceProfileFromConfigFile))
        {
            SelectedPerformanceProfile = HardwareProfileEvaluator.GetRecommendedProfile();
            Log.Information("PerformanceProfile not specified in silent config; falling back to recommended profile {Profile}", SelectedPerformanceProfile);
            return;
        }

        if (Enum.TryParse(performanceProfileFromConfigFile.Trim(), ignoreCase: true, out PerformanceProfileType profile))
        {
            SelectedPerformanceProfile = profile;
            return;
        }

        Log.Error("Unknown PerformanceProfile : {PerformanceProfileFromConfigFile}", performanceProfileFromConfigFile);
        throw new Exception("Unknown PerformanceProfile : " + performanceProfileFromConfigFile +
                            ". Valid values are " + string.Join(", ", Enum.GetNames<PerformanceProfileType>()));
    }

    /// <summary>
    /// An "add" element without a platform attribute applies everywhere; otherwise
    /// OperatingSystem.IsOSPlatform decides, which compares the name case-insensitively.
    /// </summary>
    private static bool SettingIsForCurrentPlatform(XElement node)
    {
        var attr = node.Attribute("platform");
        if (attr == null || String.IsNullOrWhiteSpace(attr.Value))
            return true;

        return OperatingSystem.IsOSPlatform(attr.Value);
    }
    
    /// <summary>
    /// Unlike the single platform of an "add" element, a service may list several platforms and
    /// qualifies if any one matches.
    /// </summary>
    private static bool ServiceSupportsCurrentPlatform(ServiceConfig serviceConfig)
    {
        if (serviceConfig.Platforms == null || serviceConfig.Platforms.Length == 0)
            return true;

        return serviceConfig.Platforms.Any(OperatingSystem.IsOSPlatform);
    }
}
