/*
 * Drives the product installer: the constructor resolves platform services from the DI container,
 * reads build info and database install states, and works out which selected components are
 * already installed. GoAsync is the single entry point; it prepares the shared configuration and
 * then hands off to one workflow per InstallMode. The workflows call the same configuration steps
 * (app configs, certificates, ports, clustered components) in a fixed order, keeping their state
 * in the shared InstallerConfigs object and the InstallerStatus returned to the caller. A fresh
 * install or append records rollback steps as it goes, so a failure can be undone.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.CustomMigrationsManagement;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Common.Services.FileStore;
using Dratavo.Connect.Installer.Common.UserInteraction;

using BaseInstaller = Dratavo.Connect.Common.Installer;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.Connect.Installer.Common;

public partial class Installer
{
    #region public constructor

    /// <summary>
    /// Builds the installer's state. The firewall, service installer and watchdog must be
    /// registered in the provider, because GetRequiredService throws when a service is missing.
    /// </summary>
    public Installer(InstallerConfigs confs, InstallerEncryptor encryptor, ServiceProvider services, IUserInteractorClient userInteractor, ClonePackage? clonePackage = null)
    {
        this.configurations = confs;
        this.installerEncryptor = encryptor;
        this.firewallService = services.GetRequiredService<BaseFirewallService>();
        this.serviceInstaller = services.GetRequiredService<IServiceInstaller>();
        this.watchdogService = services.GetRequiredService<IWatchdogService>();
        // A null interactor is replaced by UserInteractor.NotInitialized, so later calls to
        // userInteractor never meet a null reference.
        this.userInteractor = userInteractor ?? UserInteractor.NotInitialized;
        this.installerStatus = new InstallerStatus();
        this.certificateHelper = new CertificateHelper("Dratavo Connect Infrastructure", "DratavoConnectRoot", CertValidYears, 10);

        // The licensing product version read here also seeds the action factory, so the actions it
        // creates carry the same version that update detection compares against.
        var buildInfo = this.configurations.EmbeddedResources.BuildInfo;
        this.productVersion = buildInfo.GetProductVersionForLicensing();
        this.productGitHash = buildInfo.GetGitHashInformation();
        this.actionFactory = new InstallerActionFactory(new ProductVersion(this.productVersion));

        this.dbInstallStates = ConnectDbs.GetDbInstallStates(confs);

        // When this list is non-empty the install is treated as an append onto an existing
        // installation: it decides whether versions are verified first and which rollback runs
        // after a failure.
        this.previouslyInstalledComponents =
            InstallerHelper.GetAlreadyExistingComponentsSelectedForInstall(this.serviceInstaller, this.configurations);

        // Lazy defers building CloneService and its helper services until .Value is first read.
        // The lambda reads the fields at that moment, so everything it uses is already set by the
        // time the constructor finishes.
        this.cloneService = new Lazy<CloneService>(() =>
        {
            return new CloneService(this.actionFactory, new UtilityService(this.watchdogService, this.certificateHelper, this.actionFactory),
                new ConnectionStringService(this.watchdogService, this.actionFactory), watchdogService: this.watchdogService, serviceInstaller: serviceInstaller, firewallService: this.firewallService);
        });
        this.clonePackage = clonePackage;
        // Only an attached clone package has its status updates routed through this installer's
        // StatusUpdate, so its progress reaches the same listeners.
        if (this.clonePackage != null)
        {
            this.clonePackage.Context.StatusUpdate = new InstallStatusUpdate(this.StatusUpdate);
        }
        this.customMigrationsManager = new CustomMigrationsManager(this.installerEncryptor);
    }
    #endregion

    #region public constants
    /// <summary>
    /// Passed to CertificateHelper as the validity period, in years, of the certificates it
    /// creates.
    /// </summary>
    public const int CertValidYears = 2;
    public const string ComponentCertEncryptionFileName = "encryption-certificate.pfx";
    public const string ComponentIdSettingKey = "componentId";
    public const string EncryptionCertificateSettingKey = "encryptionCertificateFileName";
    public const string EncryptionKeySettingKey = "encryptionKeySecured";
    public const string CertSettingKey = "cert";
    public const string CertUppercaseSettingKey = "Cert";
    public const string CertPasswordSecuredKey = "certPasswordSecured";
    public const string CaCertSettingKey = "cacert";
    public const string CaCertPasswordSecured = "caCertPasswordSecured";
    public const string ConnectLoggingServiceLogsTableName = "Logs";
    public const int GenericThermalSimulatorDefaultPort = 5682;
    public const int MQTTSimulatorDefaultPort = 5683;
    public const int DelayBeforeMSRebootSec = 5;
    /// <summary>
    /// 120000 ms, so a failed service is restarted after two minutes.
    /// </summary>
    public const int ServiceRestartIntervalPolicyMs = 120000;
    #endregion

    #region public types
    /// <summary>
    /// Raised with progress messages while a workflow runs.
    /// </summary>
    public event InstallStatusUpdate OnInstallProgressUpdate;
    #endregion

    #region private types
    #endregion

    #region private properties
    private const int MsHttpsDefaultPort = 443;
    private const int HueSimulatorDefaultPort = 4611;
    private const int SqlChangeConnInfoWaitPeriodMs = 3000;
    private const string LEGACY_LOG_LEVEL_FILENAME = "LogLevelStore.dat";

    private InstallerActionFactory actionFactory;
    private IUserInteractorClient userInteractor;
    private InstallerConfigs configurations;
    private CertificateHelper certificateHelper;
    private readonly InstallerStatus installerStatus;
    private InstallerEncryptor installerEncryptor;
    /// <summary>
    /// The empty initializer is replaced in the constructor by the states that
    /// ConnectDbs.GetDbInstallStates returns for the configuration.
    /// </summary>
    private readonly List<SqlDatabaseInstallState> dbInstallStates = [];

    /// <summary>
    /// Lookup set of services that are counted as using an encryption key.
    /// </summary>
    private readonly HashSet<ServiceNamesEnum> servicesThatUseAnEncryptionKey = new HashSet<ServiceNamesEnum>
        {
            ServiceNamesEnum.SOTICONNECTMS,
            ServiceNamesEnum.SOTICONNECTMS,
            ServiceNamesEnum.SOTICONNECTMS,
            ServiceNamesEnum.SOTICONNECTMS,
            ServiceNamesEnum.SOTICONNECTMS,
            ServiceNamesEnum.SOTICONNECTMS,
            ServiceNamesEnum.SOTICONNECTPAMQTT,
            ServiceNamesEnum.SOTICONNECTPAMQTT,
            ServiceNamesEnum.SOTICONNECTSIMMQTT,
            ServiceNamesEnum.SOTICONNECTFSS,
            ServiceNamesEnum.SOTICONNECTLS,
            ServiceNamesEnum.SOTICONNECTLS,
            ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL,
            ServiceNamesEnum.SOTICONNECTSIMMQTT,
            ServiceNamesEnum.SOTICONNECTDATABASE,
        };

    /// <summary>
    /// Lookup set of services grouped with the MQTT simulator services.
    /// </summary>
    private readonly HashSet<ServiceNamesEnum> mqttSimulatorServices = new HashSet<ServiceNamesEnum>
        {
            ServiceNamesEnum.SOTICONNECTSIMMQTT,
            ServiceNamesEnum.SOTICONNECTFSS,
            ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL,
            ServiceNamesEnum.SOTICONNECTSIMMQTT,
            ServiceNamesEnum.SOTICONNECTLS
        };

    private const string FileStoreRootSettingKey = "RootFolderName";

    /// <summary>
    /// Maps the service AppSettings.json files to a retained info to the ProgramData folder within the service directory
    /// </summary>
    private readonly Dictionary<ServiceNamesEnum, ComponentConfigurationRetainedInfo> AppSettingsRetainedData =
            new Dictionary<ServiceNamesEnum, ComponentConfigurationRetainedInfo>()
            {
                { ServiceNamesEnum.SOTICONNECTFSS, new ComponentConfigurationRetainedInfo(true) },
                // LoggingManagement and LoggingService were both the logging service; one entry (a repeated key throws).
                { ServiceNamesEnum.SOTICONNECTLS, new ComponentConfigurationRetainedInfo(true) },
            };

    private BaseFirewallService firewallService;
    private IServiceInstaller serviceInstaller;
    private IWatchdogService watchdogService;
    private readonly string productVersion;
    private readonly string productGitHash;
    /// <summary>
    /// Starts false for every new Installer instance.
    /// </summary>
    private bool isRollbackActivated = false;
    private readonly List<ServiceNamesEnum> previouslyInstalledComponents;
    private Lazy<CloneService> cloneService;
    private ClonePackage? clonePackage;
    private Services.FileStore.FileStoreMigration fileStoreMigration = new();
    private CustomMigrationsManager customMigrationsManager;

    #endregion

    #region public methods
    /// <summary>
    /// Go installation
    /// </summary>
    public async Task<InstallerStatus> GoAsync()
    {
        // Any exception from a workflow is logged here and rethrown, so a caller receives the
        // InstallerStatus only when the chosen workflow completes without throwing.
        try
        {
            // The failover configuration must be loaded before PreInstallationConfigurationUpdate,
            // because that step reads SQL and logging settings out of the configuration.
            if (configurations.SetupMethod.IsFailoverRelatedUsecase())
            {
                await LoadConfigFromFailoverConfigurationSourceAsync().ConfigureAwait(false);
            }

            PreInstallationConfigurationUpdate();
            userInteractor.RunLogicInteractWithUserIfRequired("Check for sysadmin role", DoesCurrentUserHaveSysAdminRole);

            // Only modes that ask for it check free disk space; the check runs before any workflow
            // begins.
            if (this.configurations.SetupMethod.RequireSpaceChecking())
            {
                SpaceCheckHelper.CheckIfSufficientSpaceAvailable(configurations);
            }

            switch (configurations.SetupMethod)
            {
                case InstallMode.Install:
                    await PerformInstallOrAppendAsync().ConfigureAwait(false);
                    break;
                case InstallMode.FailoverInstall:
                    await PerformFailoverInstallAsync().ConfigureAwait(false);
                    break;
                case InstallMode.UpdateVersion:
                case InstallMode.UpdateConfig:
                    // DetectMsUpdateScenario has to run first because it sets
                    // configurations.MsUpdateScenario, which the next condition reads. A cluster
                    // failover update loads the failover instance's configuration before
                    // PerformUpdateAsync applies it.
                    DetectMsUpdateScenario();
                    if (configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate)
                    {
                        await LoadConfigFromFailoverConfigurationSourceAsync().ConfigureAwait(false);
                    }
                    await PerformUpdateAsync().ConfigureAwait(false);
                    break;
                case InstallMode.Uninstall:
                    PerformUninstall();
                    break;
                case InstallMode.FailoverSynchronize:
                    PerformFailoverConfigUpdate();
                    break;
                case InstallMode.ChangeDbConnStr:
                    await PerformSqlConnectionInfoChangingAsync().ConfigureAwait(false);
                    break;
                case InstallMode.CreateBackup:
                    await PerformCreatingClonePackageAsync();
                    break;
                case InstallMode.UpdateBackup:
                    await PerformUpdatingClonePackageAsync();
                    break;
                case InstallMode.RestoreBackup:
                    await PerformRestoreAsync();
                    break;
                case InstallMode.RepairDtd:
                    // Uploads the installed Device Type Definitions to the database again.
                    await UploadDtdPackageToDatabaseAsync().ConfigureAwait(false);
                    break;
                // A mode with no case does no work and returns the status unchanged.
                default:
                    break;
            }

            return this.installerStatus;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unhandled exception ");
            throw;
        }
    }

    /// <summary>
    /// Makes any pre installation configuration updates.
    /// </summary>
    public void PreInstallationConfigurationUpdate()
    {
        //This is to ensure that the following are pre-configured before install starts
        //install database as service will have the proper credentials.
        var serviceIdxToUpdate = new[] { ServiceNamesEnum.SOTICONNECTMS, ServiceNamesEnum.SOTICONNECTMS, ServiceNamesEnum.SOTICONNECTMS, ServiceNamesEnum.SOTICONNECTDATABASE };

        // Creates the database tool's entry: it is not installed as an OS service, it is copied to
        // ProgramData and it uses certificate encryption. Its app settings are taken from
        // dbappsettings.json next to the executable; for example "Db/Tool.exe" gives
        // "Db/dbappsettings.json".
        var serviceConfig = new ServiceConfig();
        configurations.ServiceConfigs.Add(ServiceNamesEnum.SOTICONNECTDATABASE, serviceConfig);
        serviceConfig.ServiceName = "SOTICONNECTDATABASE";
        serviceConfig.InstallAsService = false;
        serviceConfig.CopyToProgramData = true;
        serviceConfig.UsesCertificateEncryption = true;
        serviceConfig.IgnoreLoggerConfiguration = true;
        serviceConfig.RelativePath = configurations.DatabaseExeRelativePath;
        serviceConfig.AppSettingsCopyPath = Path.Combine(Path.GetDirectoryName(configurations.DatabaseExeRelativePath)!, "dbappsettings.json");
        serviceConfig.AppSettingsDestinationPath = "ManagementServer.Database";

        var tenantsConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
        var portalsConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];

        // The database entry is installed only when one of the looked-up configs is selected. It
        // then takes its logging IP and port from tenantsConfig if that config is installed, and
        // from portalsConfig otherwise.
        if (tenantsConfig.Install || portalsConfig.Install)
        {
            serviceConfig.Install = true;

            var loggingSettingsSource = tenantsConfig.Install ? tenantsConfig : portalsConfig;
            serviceConfig.LogServiceIp = loggingSettingsSource.LogServiceIp;
            serviceConfig.LogServicePort = loggingSettingsSource.LogServicePort;
        }

        // Writes the SQL host, user and integrated-security flag into each listed service's
        // overrides, so that every one of them connects to the same database server.
        foreach (var serviceIdx in serviceIdxToUpdate)
        {
            var config = configurations.ServiceConfigs[serviceIdx];
            var configOverrides = config.ConfigOverrides;
            configOverrides["useWindowsIntegratedSecurity"] = configurations.SQLIntegratedSecurity.ToString();
            configOverrides["dbServerName"] = configurations.SQLServerHost;
            configOverrides["dbUserId"] = configurations.SQLUsername;
        }

        var loggingServiceUriBuilder = new UriBuilder("https", tenantsConfig.LogServiceIp, int.Parse(tenantsConfig.LogServicePort));
        var loggingAddress = loggingServiceUriBuilder.Uri.ToString();
        tenantsConfig.ConfigInDbOverrides["loggingServiceAddress"] = loggingAddress;
    }

    /// <summary>
    /// Detects if we're performing update in clusterized environment.
    /// In this case, we should read configuration from the Failover instance and restore it in the Main Instance
    /// </summary>
    public void DetectMsUpdateScenario()
    {
        // The scenario is worked out only when the management server is present and selected; in
        // every other case NoMsUpdate is set, so the later check in GoAsync does not load the
        // failover configuration.
        if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out ServiceConfig serviceConfig)
            && serviceConfig.Install
            )
        {
            // The connection string named "DratavoConnectManagementServer" and the installer's
            // product version are the inputs used to classify the update.
            var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
            configurations.MsUpdateScenario = MsClusterizationHelpers.DetectMsUpdateScenario(configurations, connectionString,
                productVersion);
        }
        else
        {
            configurations.MsUpdateScenario = MsUpdateScenario.NoMsUpdate;
        }
    }

    #endregion

    #region private methods
    private async Task PerformInstallOrAppendAsync()
    {
        // Appending to an existing installation requires the installed version to match this
        // installer's version; a fresh install skips the check.
        if (previouslyInstalledComponents.Any())
        {
            VerifyExistingVersionMatchesInstallerVersion();
        }

        // A deprecated component may still be updated where it is already installed, but selecting
        // it for a fresh install clears its Install flag and logs an error instead of failing.
        foreach (var deprecatedComponent in DeprecatedComponents)
        {
            if (configurations.ServiceConfigs.TryGetValue(deprecatedComponent, out ServiceConfig serviceConfigToUpdate) &&
                !previouslyInstalledComponents.Contains(deprecatedComponent) && serviceConfigToUpdate.Install)
            {
                Installer.Log.Error(
                    "Fresh installation of {ComponentName} is not supported. It will be excluded from selected components",
                    deprecatedComponent);
                serviceConfigToUpdate.Install = false;
            }
        }

        // Steps are added to the rollback as each change is made, so a failure undoes only what
        // has already happened. StartServicesBack is added before any service is stopped.
        var rollback = new RollbackConfig();
        try
        {
            Log.Debug("Starting Install");

            userInteractor.RunLogicInteractWithUserIfRequired("Validating service user", () =>
            {
                InstallerHelper.EnsureServiceUserExists(configurations.ServiceUserConfig);
            });

            rollback.AddStep(RollbackSteps.StartServicesBack);
            userInteractor.RunLogicInteractWithUserIfRequired("Stopping services", () =>
            {
                StopAllServices(DeprecatedComponentsNames);
                ForceKillMisbehavingServices(null, DeprecatedComponentsNames);
            });

            // Services reported for the "SOTICONNECTSIM" query whose names are not in any service
            // config are uninstalled.
            var existingServices = serviceInstaller.GetServiceInfo("SOTICONNECTSIM");
            var allConfigNames = configurations.ServiceConfigs.Values.Select(s => s.ServiceName).ToList();
            var servicesToUninstall =
                 existingServices.Where(s => !allConfigNames.Contains(s.ServiceName)).ToList();

            UninstallServices_ExternalInstallUtil(serviceInstaller, servicesToUninstall, StatusUpdate);

            //Backup must happen after services are stopped so any file access locks are removed
            userInteractor.RunLogicInteractWithUserIfRequired("Backing up ProgramData", () =>
            {
                // This has to come after the services are stopped, or files locked by running
                // services could not be backed up.
                BackupProgramData(rollback);
            });

            CheckForAndCleanExistingDbs();

            // Copied with ToList so that previouslyInstalledComponents keeps its original contents
            // for the rollback choice in the catch block.
            var servicesPresentAfterInstallation = previouslyInstalledComponents.ToList();

            var servicesToInstall = configurations.ServiceConfigs.Where(x => x.Value.Install).Select(x => x.Key).ToList();
            servicesPresentAfterInstallation.AddRange(servicesToInstall);

            userInteractor.RunLogicInteractWithUserIfRequired("Extract Program Files", () =>
            {
                ExtractProgramFiles(configurations.InstallDir, servicesPresentAfterInstallation, rollback, true, previouslyInstalledComponents, "_BACKUP");
            });

            UpdateFireWall(servicesToInstall);

            SetupComponentEncryptionCertificates(true, false);
            SetupFileStoreCertificateEncryption(true);

            //Not a configurable value and don't want to modify non-configurable app settings directly
            //Is here because we have UseFullHostNamesInAuthTokens in UpdateServiceConfigs,
            //which we don't use in installer during installation of the platform.
            InstallerExtras.GenerateTenantIdIfNull(configurations);

            SetValuesInAppConfigs();
            SetSensitiveConfigInServiceConfigs();
            ConfigureCertificatesAndPorts();
            await ConfigureAndValidateClusteredComponents().ConfigureAwait(false);

            SetMessageQueueTaskCountsForMqttPa();
            ModifyAppConfigs();

            RemoveKeysFromAppConfigs();
            StoreProductInformationLocally();

            // The database is backed up before RestoreDatabase is recorded and before migrations
            // run, so a rollback always has a backup to restore.
            ExecuteSQLDBBackup();
            rollback.AddStep(RollbackSteps.RestoreDatabase);
            var dtdMigrationsPassed = ExecuteSQLDBMigrations();

            // A failed DTD migration only marks the status as DtdMigrationFailed; the install
            // carries on and the services are still started.
            if (!dtdMigrationsPassed)
            {
                this.installerStatus.UpdateProperties(EnumInstallationStatus.DtdMigrationFailed, "Dtd Migration Failed");
            }

            ConfigureSharedCertificates();
            ConfigureMsJwtTokenCertificate();
            SetDBProperties();
            await ApplyMsCustomMigrationsIfRequiredAsync(ApplyingMode.FreshInstall);
            await UploadDtdPackageToDatabaseAsync().ConfigureAwait(false);

            // The initial user, certificates, data encryption key, application configs and product
            // information are written to the database only after migrations and the DTD upload
            // have run.
            AddInitialUser();
            await AddCertificatesToDbAsync();
            AddOrUpdateDataEncryptionKeyInDb();
            await ApplyPerformanceProfileIfRequiredAsync().ConfigureAwait(false);
            AddOrUpdateApplicationConfigsInDb();
            UpdateProductInformation();
            await AddLatestPortableInstallerToDbAsync();
            AddOrFetchFrontEndClientID();

            InstallSelectedServices_ExternalInstallUtil(configurations,
                this.serviceInstaller,
                servicesToInstall,
                true,
                this.StatusUpdate);

            InstallerHelper.EnsureCorrectUnixFilePermission(configurations.InstallDir, configurations.ServiceUserConfig);

            // Reached only if every step above succeeded; the collected rollback data is then
            // released.
            CleanUpRollback(rollback);
        }
        catch (Exception ex)
        {
            rollback.Exception = ex;
            Log.Error(ex, "Installation failed");

            // The status becomes Rollback with the exception message. An append restores the
            // recorded steps, while a fresh install runs PerformFreshInstallRollback instead.
            installerStatus.UpdateProperties(EnumInstallationStatus.Rollback, ex.Message);
            if (this.previouslyInstalledComponents.Any())
            {
                PerformRollback(rollback);
            }
            else
            {
                PerformFreshInstallRollback(true);
            }

            StatusUpdate("Rollback complete", NotificationTypeId.Information);

            // For the FILEEXISTS result the exception is rethrown after the rollback so that the
            // caller can report it; every other failure returns normally with the Rollback status.
            if (ex.HResult == FILEEXISTS)
            {
                // technically installation failed, but rollback successfully deleted only extracted files. We have to rethrow exception to show a dialog and ask for restart.
                throw;
            }

            return;
        }

        // Services are started only after a successful install, because the catch block returns
        // before reaching this point.
        userInteractor.RunLogicInteractWithUserIfRequired("Start services", () =>
        {
            StartInstalledServices(DeprecatedComponentsNames);
        });

        Log.Debug("Finished Install");
        StatusUpdate("Installation Finished...", NotificationTypeId.Information);
    }

    /// <summary>
    /// Sets up a failover instance from the selected components without recording rollback steps
    /// (null is passed for the rollback). The DTD package is downloaded from the database rather
    /// than uploaded to it.
    /// </summary>
    private async Task PerformFailoverInstallAsync()
    {
        Log.Debug("Starting Failover Install [Manual: {ConfigurationsManualMsFailoverInstall}]", configurations.ManualMsFailoverInstall);

        // Unlike an append, this removes every selected deprecated component, whether or not it is
        // already present.
        foreach (var deprecatedComponent in DeprecatedComponents)
        {
            if (configurations.ServiceConfigs.TryGetValue(deprecatedComponent, out ServiceConfig serviceConfigToUpdate) && serviceConfigToUpdate.Install)
            {
                Installer.Log.Error(
                    "Fresh installation of {ComponentName} is not supported. It will be excluded from selected components",
                    deprecatedComponent);
                serviceConfigToUpdate.Install = false;
            }
        }

        // This is a deferred query, so each later use evaluates it again against the current
        // Install flags.
        IEnumerable<ServiceNamesEnum> servicesPresentAfterInstallation = configurations.ServiceConfigs.Where(x => x.Value.Install).Select(x => x.Key);

        ExtractProgramFiles(configurations.InstallDir, servicesPresentAfterInstallation, null, true, Array.Empty<ServiceNamesEnum>(), "_BACKUP");
        await DownloadDtdPackageFromDatabaseAsync().ConfigureAwait(false);

        UpdateFireWall(servicesPresentAfterInstallation);

        SetupComponentEncryptionCertificates(true, true);
        SetupFileStoreCertificateEncryption(true);

        SetValuesInAppConfigs();
        SetSensitiveConfigInServiceConfigs();
        ConfigureCertificatesAndPorts();
        await ConfigureAndValidateClusteredComponents().ConfigureAwait(false);
        SetMessageQueueTaskCountsForMqttPa();
        ModifyAppConfigs();
        RemoveKeysFromAppConfigs();

        //Pushing app settings and DB data from us
        AddOrUpdateApplicationConfigsInDb();

        // A manual failover install does not push certificates to the database, passes false for
        // the installer's corresponding flag, and leaves the services stopped.
        if (!configurations.ManualMsFailoverInstall)
        {
            await AddCertificatesToDbAsync();
        }

        StoreProductInformationLocally();
        AddOrFetchFrontEndClientID();

        InstallSelectedServices_ExternalInstallUtil(configurations,
            serviceInstaller,
            servicesPresentAfterInstallation,
            !configurations.ManualMsFailoverInstall,
            StatusUpdate);
        // The management server FQDN is updated and the failover instance configured only after
        // the services have been installed.
        UpdateMsFqdnOnFailoverInstallation();
        await ConfigureMsFailoverInstanceIfRequiredAsync().ConfigureAwait(false);

        if (!configurations.ManualMsFailoverInstall)
        {
            userInteractor.RunLogicInteractWithUserIfRequired("Start services", () =>
            {
                StartInstalledServices();
            });
        }

        Log.Debug("Finished Failover Install");
        StatusUpdate("Failover Installation Finished...", NotificationTypeId.Information);
    }

    /// <summary>
    /// Reapplies configuration on a failover instance whose installed version must match this
    /// installer's. The services stay stopped while the settings are rewritten and are restarted at
    /// the end. There is no rollback here, so an exception leaves the services stopped.
    /// </summary>
    private void PerformFailoverConfigUpdate()
    {
        Log.Debug("Starting Update of Failover Connect Services configuration");
        VerifyExistingVersionMatchesInstallerVersion();

        StopAllServices(DeprecatedComponentsNames);
        SetupFileStoreCertificateEncryption(false);
        SetValuesInAppConfigs();
        SetSensitiveConfigInServiceConfigs();
        // Existing certificates and bindings are removed before ConfigureCertificatesAndPorts adds
        // them again.
        RemoveCertsFromStoreAndBindings();
        ConfigureCertificatesAndPorts();
        SetMessageQueueTaskCountsForMqttPa();
        ModifyAppConfigs();
        RemoveKeysFromAppConfigs();
        StartInstalledServices(DeprecatedComponentsNames);

        Log.Debug("Finished Update of Failover Connect Services configuration");
    }

    #endregion

}
