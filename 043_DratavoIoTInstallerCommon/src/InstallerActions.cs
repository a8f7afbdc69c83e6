/*
 * Runs the installer's top-level workflows for a set of Windows services. The constructor records
 * which configured services already exist on the machine. GoAsync adjusts the shared
 * configuration, checks for the sysadmin role and for disk space, then dispatches on SetupMethod
 * to a per-mode routine. The install routine runs a fixed sequence of file, certificate,
 * configuration and database steps inside a RollbackConfig that gathers undo steps as it goes. The
 * failover routines reuse most of those steps without rollback, and all routines read and change
 * the same configurations object in place.
 */
using Newtonsoft.Json;
using Serilog;
using Dratavo.IoT.Common.Constants;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.Common.Exceptions;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Installer.ExternalInstaller;
using Dratavo.IoT.Common.Installer.ServiceSynchronization;
using Dratavo.IoT.Common.Interop;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Utils;
using Dratavo.IoT.Common.Windows.Extensions;
using Dratavo.IoT.Common.Windows.Helpers;
using Dratavo.IoT.Common.Windows.Registry;
using Dratavo.IoT.Common.Windows.Services;
using Dratavo.IoT.Common.Windows.Version;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Extensions;
using Dratavo.IoT.Installer.Common.Interop;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Cloning;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Common.Services.FileStore;
using Dratavo.IoT.Installer.Common.UserInteraction;
using Dratavo.IoT.ManagementServer.Client.Applications;
using Dratavo.IoT.ManagementServer.Client.Certificates;
using Dratavo.IoT.ManagementServer.Client.Configuration.ApplicationConfigurationSetting;
using Dratavo.IoT.ManagementServer.Client.Interface;
using Dratavo.IoT.ManagementServer.Client.SessionManagement.Libraries;
using Dratavo.IoT.ManagementServer.Client.Settings;
using Dratavo.IoT.ManagementServer.Client.Users;
using Dratavo.IoT.ManagementServer.SessionManagement.Libraries;
using Dratavo.IoT.ManagementServer.SettingsTypes.Settings.User;
using Dratavo.IoT.ManagementServer.User;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Applications;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates;
using Dratavo.IoT.ManagementServer.WebEntities.Configuration;
using Dratavo.IoT.ManagementServer.WebEntities.Datagroups;
using Dratavo.IoT.UpdateServer.Client;
using Dratavo.IoT.UpdateServer.Client.PackageDownload;
using Dratavo.IoT.UpdateServer.Objects;
using Dratavo.IoT.Utilities.Database.Common.Database;
using System.Configuration;
using System.Diagnostics;
using System.IO.Compression;
using System.Management;
using System.ServiceProcess;
using System.Xml.Linq;
using System.Xml.XPath;
using Migrating = Dratavo.IoT.Utilities.Database.Common.Database.Migrating;
using DBUtils = Dratavo.IoT.Common.Databases.DBUtils;
using Dratavo.IoT.Common.Definitions.Entities;
using Dratavo.IoT.Installer.Common.Security;
using Dratavo.IoT.Installer.Common.Services.Connect;
using Dratavo.IoT.ManagementServer.Client.ApplicationConfiguration;
using Dratavo.IoT.ManagementServer.Client.Authentication;
using Dratavo.IoT.ManagementServer.Client.Grm.GlobalizationResources;
using Dratavo.IoT.ManagementServer.WebEntities.User;

namespace Dratavo.IoT.Installer.Common;

public partial class Installer
{
	/// <summary>
	/// Passed to CertificateHelper in the constructor as the validity length of the certificates it
	/// creates.
	/// </summary>
	public const int CertValidYears = 2;
	public const string ComponentCertEncryptionFileName = @"encryption-certificate.pfx";
	public const string ComponentIdSettingKey = @"componentId";
	public const string EncryptionCertificateSettingKey = @"encryptionCertificateFileName";
	public const string EncryptionKeySettingKey = @"encryptionKeySecured";
	private const string FileStoreRootSettingKey = @"RootFolderName";
	public const string CertSettingKey = @"cert";
	public const string CertUppercaseSettingKey = @"Cert";
	public const string CertPasswordSecuredKey = @"certPasswordSecured";
	public const string CaCertSettingKey = @"cacert";
	public const string CaCertPasswordSecured = @"caCertPasswordSecured";
	public const string ConnectLoggingServiceLogsTableName = @"Logs";

	private const int MsHttpsDefaultPort = 443;
	private const int HueSimulatorDefaultPort = 4611;
	private const int GenericThermalSimulatorDefaultPort = 5682;
	private const int MQTTSimulatorDefaultPort = 5683;
	private const int SqlChangeConnInfoWaitPeriodMs = 3000;
	public const int DelayBeforeMSRebootSec = 5;
	private const string LEGACY_LOG_LEVEL_FILENAME = "LogLevelStore.dat";
	
	/// <summary>
	/// The empty initializer is replaced in the constructor by the list from
	/// ConnectDbs.GetDbInstallStates.
	/// </summary>
	private readonly List<SqlDatabaseInstallState> dbInstallStates = [];
	private readonly InstallerStatus installerStatus;
	private readonly string productVersion;
	private readonly string productGitHash;
	private Dratavo.IoT.Installer.Common.Actions.InstallerActionFactory actionFactory;
	private InstallerConfigs configurations;
	private CertificateHelper certificateHelper;
	private Dratavo.IoT.Installer.Common.UserInteraction.IUserInteractorClient userInteractor;
	private FileStoreMigration fileStoreMigration = new FileStoreMigration();
	private InstallerEncryptor installerEncryptor;
	private ClonePackage clonePackage;
	private Lazy<CloneService> cloneService;
	private bool isRollbackActivated;
	private Dratavo.IoT.Common.ProductVersion currentlyInstalledProductVersion;
	/// <summary>
	/// Non-empty means an existing installation: install then validates the installed version first
	/// and uses the upgrade rollback rather than the fresh-install rollback.
	/// </summary>
	private readonly List<ServiceNamesEnum> previouslyInstalledComponents;

	private readonly HashSet<ServiceNamesEnum> servicesThatUseAnEncryptionKey =
	[
		ServiceNamesEnum.DratavoConnectManagementServer,
		ServiceNamesEnum.DratavoConnectPA,
		ServiceNamesEnum.DratavoConnectDatabase,
		ServiceNamesEnum.DratavoConnectEventStorageService,
		ServiceNamesEnum.DratavoConnectAutoDiscoveryService,
		ServiceNamesEnum.DratavoConnectLoggingManager,
		ServiceNamesEnum.DratavoConnectThermalService,
		ServiceNamesEnum.DratavoConnectThermalSimulator,
		ServiceNamesEnum.DratavoConnectTunnelService,
		ServiceNamesEnum.DratavoConnectPalService,
		ServiceNamesEnum.DratavoConnectConfigurationSynchronizationService,
		ServiceNamesEnum.DratavoConnectHueSimulator,
		ServiceNamesEnum.DratavoConnectGenericThermalSimulator,
		ServiceNamesEnum.DratavoConnectMqttThermalSimulator,
		ServiceNamesEnum.DratavoConnectDeviceStateHistoryService
	];

	private readonly HashSet<ServiceNamesEnum> mqttSimulatorServices =
	[
		ServiceNamesEnum.DratavoConnectHueSimulator,
		ServiceNamesEnum.DratavoConnectGenericThermalSimulator,
		ServiceNamesEnum.DratavoConnectMqttThermalSimulator,
		ServiceNamesEnum.DratavoConnectThermalSimulator,
		ServiceNamesEnum.DratavoConnectThermalService,
	];

	private readonly Dictionary<ServiceNamesEnum, ComponentConfigurationRetainedInfo> AppSettingsRetainedData = new()
	{
		[ServiceNamesEnum.DratavoConnectDiagnosticsService] = new ComponentConfigurationRetainedInfo(isEnabled: true),
		[ServiceNamesEnum.DratavoConnectGenericThermalSimulator] = new ComponentConfigurationRetainedInfo(isEnabled: true),
		[ServiceNamesEnum.DratavoConnectTunnelService] = new ComponentConfigurationRetainedInfo(isEnabled: true),
		[ServiceNamesEnum.DratavoConnectThermalService] = new ComponentConfigurationRetainedInfo(isEnabled: true),
	};

	/// <summary>
	/// Builds the helpers and records already-installed services; the BuildInfo from embedded
	/// resources supplies the version used for the action factory and for the MS update scenario
	/// detection.
	/// </summary>
	public Installer(InstallerConfigs confs, InstallerEncryptor encryptor, Dratavo.IoT.Installer.Common.UserInteraction.IUserInteractorClient userInteractor = null, Dratavo.IoT.Installer.Common.Services.Cloning.ClonePackage clonePackage = null)
	{
		this.configurations = confs;
		this.installerEncryptor = encryptor;
		// A null interactor is replaced by the NotInitialized instance, so later
		// RunLogicInteractWithUserIfRequired calls need no null checks.
		this.userInteractor = userInteractor ?? Dratavo.IoT.Installer.Common.UserInteraction.UserInteractor.NotInitialized;

		this.installerStatus = new InstallerStatus();

		this.certificateHelper = new CertificateHelper("Dratavo Connect Infrastructure", "DratavoConnectRoot", CertValidYears);

		BuildInfo buildInfo = this.configurations.EmbeddedResources.BuildInfo;

		this.productVersion = buildInfo.GetProductVersionForLicensing();
		this.productGitHash = buildInfo.GetGitHashInformation();

		this.actionFactory = new Dratavo.IoT.Installer.Common.Actions.InstallerActionFactory(new Dratavo.IoT.Common.ProductVersion(this.productVersion));
		this.dbInstallStates = ConnectDbs.GetDbInstallStates(confs);

		this.previouslyInstalledComponents = [];
		// Each WMI service entry is kept only if its name parses to a ServiceNamesEnum member and
		// that member also has an entry in ServiceConfigs.
		var installedServices = WMIServiceHelper.GetServiceInfo("SOTICONNECT");
		foreach (var service in installedServices)
		{
			try
			{
				// Enum.Parse is case-sensitive and throws on a name that matches no member; the
				// catch below logs that name and moves on, so one unknown service never aborts
				// construction.
				var serviceEnum = (ServiceNamesEnum)Enum.Parse(typeof(ServiceNamesEnum), service.ServiceName);
				if (this.configurations.ServiceConfigs.TryGetValue(serviceEnum, out _))
				{
					this.previouslyInstalledComponents.Add(serviceEnum);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to recognize service name: {ServiceInfoServiceName}", service.ServiceName);
			}
		}

		// The admin utility is detected by its own check rather than from the service list.
		if (AdminUtilityHelper.IsAdminUtilityInstalled(this.configurations))
		{
			this.previouslyInstalledComponents.Add(ServiceNamesEnum.DratavoAdminUtility);
		}

		// Lazy defers building the CloneService until its Value is first read, so modes that never
		// clone never create it.
		this.cloneService = new Lazy<CloneService>(() => new CloneService(this.actionFactory));
		this.clonePackage = clonePackage;

		if (this.clonePackage != null)
		{
			// Routes the clone package's progress messages through this installer's StatusUpdate.
			this.clonePackage.Context.StatusUpdate = (message, notification) => this.StatusUpdate(message, notification);
		}
	}

	/// <summary>
	/// Returns false when the install drive, or a separate SQL data drive, has too little free
	/// space, and fills the out texts for the warning. Modes other than Install, UpdateConfig and
	/// UpdateVersion return true without checking, with requiredSpaceMBText left null.
	/// </summary>
	public static bool CheckIfSufficientSpaceAvailable(InstallerConfigs confs, out string requiredSpaceMBText,
		out string availableSpaceMBText, out string driveName)
	{
		// Only the first character of InstallDir is used, as a drive letter; an empty InstallDir
		// throws here.
		DriveInfo driveInfo = new DriveInfo(confs.InstallDir[0].ToString());
		double driveFreeSpaceSize = driveInfo.AvailableFreeSpace.BytesToMegabytes();
		string driveFreeSpaceSizeText = ((int)driveFreeSpaceSize).ToString();

		availableSpaceMBText = ((int)driveFreeSpaceSize).ToString();
		requiredSpaceMBText = null;
		driveName = driveInfo.Name;

		// True when either the management server or the PA component is selected; the indexers
		// throw if either key is missing from ServiceConfigs.
		bool isSqlLocal = confs.ServiceConfigs[ServiceNamesEnum.DratavoConnectManagementServer].Install ||
		                  confs.ServiceConfigs[ServiceNamesEnum.DratavoConnectPA].Install;
		// The && skips querying the SQL host when neither component is selected.
		bool sqlInstalledLocally = isSqlLocal && SQLServerHelper.SqlServerIsLocal(confs.SQLServerHost, Log.Wrap());
		int dbSize = 0;
		string diskForDb = null;

		string sqlFreeSpace = null;

		// Headroom added on top of the measured database size during updates.
		const int requiredSafetyBufferSpaceForUpdateMb = 1000;
		if (confs.SetupMethod == InstallMode.Install)
		{
			// Install needs a fixed amount read from the DefaultSpaceRequired app setting, not a
			// measured size.
			double defaultRequiredSpace = Convert.ToDouble(ConfigurationManager.AppSettings["DefaultSpaceRequired"]);
			requiredSpaceMBText = ((int)defaultRequiredSpace).ToString();

			if (isSqlLocal)
			{
				(string drive, double sqlDriveFreeSpace) =
					SQLHelperSync.GetFreeDiskSpace(confs.GetConnectionStringFromConfig("master").Item1);

				diskForDb = drive;
				sqlFreeSpace = ((int)sqlDriveFreeSpace).ToString();

				// During Install, an unknown SQL drive only skips the SQL-drive check; during an
				// update the same case throws.
				if (string.IsNullOrEmpty(diskForDb))
				{
					Log.Warning("Cannot check disk usage of SQL drive. Will skip this check.");
				}
				else if (!sqlInstalledLocally || !string.Equals(diskForDb, driveName, StringComparison.OrdinalIgnoreCase))
				{
					// The SQL drive gets its own check only when SQL is remote or on another
					// drive; a local SQL on the install drive is covered by the install-drive
					// check below. For a remote host the message adds the host name.
					if (sqlDriveFreeSpace < defaultRequiredSpace)
					{
						availableSpaceMBText = ((int)sqlDriveFreeSpace).ToString();
						string db = sqlInstalledLocally ? diskForDb : $"{diskForDb} of {confs.SQLServerHost}";
						LogSpaceIssue(requiredSpaceMBText, availableSpaceMBText, db);
						return false;
					}
				}
			}

			if (driveFreeSpaceSize < defaultRequiredSpace)
			{
				LogSpaceIssue(requiredSpaceMBText, availableSpaceMBText, driveName);
				return false;
			}
		}
		else if (confs.SetupMethod == InstallMode.UpdateConfig || confs.SetupMethod == InstallMode.UpdateVersion)
		{
			if (isSqlLocal)
			{
				(string connectionString, string _) = confs.GetConnectionStringFromConfig("master");
				Dictionary<string, int> databaseMbSizes = SQLHelperSync.GetTotalDBSizeMB(connectionString);

				// Databases that will not be backed up are dropped from the total so their size is
				// not counted.
				if (!confs.SQLBackupHistoryOnUpdate)
				{
					databaseMbSizes.Remove("DratavoConnectDeviceStateHistory");
				}

				if (!confs.SQLBackupLogsOnUpdate)
				{
					databaseMbSizes.Remove("DratavoConnectLoggingService");
				}

				// Sum of the remaining database sizes, then passed through RoundUpToNearest(100).
				dbSize = databaseMbSizes.Values.Sum();
				dbSize = dbSize.RoundUpToNearest(100);

				(string drive, double sqlDriveFreeSpace) = SQLHelperSync.GetFreeDiskSpace(connectionString, "DratavoConnect%");
				diskForDb = drive;
				sqlFreeSpace = ((int)sqlDriveFreeSpace).ToString();

				if (string.IsNullOrEmpty(diskForDb))
				{
					// During an update the drive holding the databases must be found, so an empty
					// result stops the check with an exception.
					throw new InvalidOperationException($"DRATAVO Connect DB not found on {confs.SQLServerHost}. Cannot check disk usage.");
				}

				if (!sqlInstalledLocally || !string.Equals(diskForDb, driveName, StringComparison.OrdinalIgnoreCase))
				{
					// Example: dbSize 300 and 1200 MB free gives 1200 < 300 + 1000, so it fails
					// and reports 1300 MB required.
					if (IsSpaceProblem(dbSize, sqlDriveFreeSpace, requiredSafetyBufferSpaceForUpdateMb))
					{
						requiredSpaceMBText = (dbSize + requiredSafetyBufferSpaceForUpdateMb).ToString();
						availableSpaceMBText = ((int)sqlDriveFreeSpace).ToString();

						string db = sqlInstalledLocally ? diskForDb : $"{diskForDb} of {confs.SQLServerHost}";
						LogSpaceIssue(requiredSpaceMBText, availableSpaceMBText, db);
						return false;
					}
				}
			}

			// With no database component dbSize stays 0, so the install drive needs just the 1000
			// MB buffer; for example 800 MB free fails with 1000 required.
			if (IsSpaceProblem(dbSize, driveFreeSpaceSize, requiredSafetyBufferSpaceForUpdateMb))
			{
				requiredSpaceMBText = (dbSize + requiredSafetyBufferSpaceForUpdateMb).ToString();
				availableSpaceMBText = ((int)driveFreeSpaceSize).ToString();
				LogSpaceIssue(requiredSpaceMBText, availableSpaceMBText, driveName);
				return false;
			}
		}

		// Reached on success and for modes with no check; dbSize is 0 and the SQL drive fields
		// print "-" when no database was measured.
		Log.Information(
			"Space check success: available space = {AvailableSpaceMbText}, drive name = {DriveName}, drive space MB = {DriveSpaceMbText}, has DB = {HasDb}, DB is local = {SqlInstalledLocally}, DB size = {DbSizeMbText}, sql drive = {SqlDrive}, sql drive space = {FreeSpaceSqlDriveMbText}",
			availableSpaceMBText, driveName, driveFreeSpaceSizeText, isSqlLocal, sqlInstalledLocally, dbSize, diskForDb ?? "-", sqlFreeSpace ?? "-");
		return true;
	}

	/// <summary>
	/// Strictly less-than, so free space exactly equal to required plus buffer passes.
	/// </summary>
	private static bool IsSpaceProblem(double requiredMb, double availableMb, double bufferMb) =>
		availableMb < requiredMb + bufferMb;

	private const string spaceIssueLogMessage =
		"There is not enough space on {DriveName}. Installation may fail. " +
		"Required Space: {RequiredSpaceMb}MB, Available Space: {AvailableSpaceMb}MB. " +
		"Please free up space and retry.";

	private static void LogSpaceIssue(string requiredSpaceMb, string availableSpaceMb, string driveName) =>
		Log.Warning(spaceIssueLogMessage, driveName, requiredSpaceMb, availableSpaceMb);

	public event Installer.InstallStatusUpdate OnInstallProgressUpdate;

	/// <summary>
	/// Runs the configured mode and returns installerStatus. Install failures that are rolled back
	/// are reported through that status rather than thrown, while other exceptions are logged and
	/// rethrown.
	/// </summary>
	public async Task<InstallerStatus> GoAsync()
	{
		try
		{
			// Failover use cases load their configuration from the failover source before anything
			// else reads it.
			if (this.configurations.SetupMethod.IsFailoverRelatedUsecase())
			{
				await this.LoadConfigFromFailoverConfigurationSourceAsync().ConfigureAwait(false);
			}
			// Runs before the space check, which reads the component Install flags and SQL
			// settings from the same configuration.
			this.PreInstallationConfigurationUpdate();

			this.userInteractor.RunLogicInteractWithUserIfRequired("Check for sysadmin role", this.DoesCurrentUserHaveSysAdminRole);

			// A space shortage is logged as a warning only; the selected mode still runs.
			if (this.configurations.SetupMethod.IsRequireSpaceChecking() &&
					!CheckIfSufficientSpaceAvailable(this.configurations, out string requiredSpaceMBText,
						out string availableSpaceMBText, out string driveName))
			{
				LogSpaceIssue(requiredSpaceMBText, availableSpaceMBText, driveName);
			}

			switch (this.configurations.SetupMethod)
			{
				case InstallMode.Install:
					await this.PerformInstallOrAppendAsync().ConfigureAwait(false);
					break;
				case InstallMode.FailoverInstall:
					await this.PerformFailoverInstallAsync().ConfigureAwait(false);
					break;
				case InstallMode.UpdateVersion:
				case InstallMode.UpdateConfig:
					// Stores MsUpdateScenario in the configuration; a cluster-failover update then
					// reloads configuration from the failover source before the update runs.
					this.DetectMsUpdateScenario();
					if (this.configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate)
					{
						await this.LoadConfigFromFailoverConfigurationSourceAsync().ConfigureAwait(false);
					}
					await this.PerformUpdateAsync().ConfigureAwait(false);
					break;
				case InstallMode.Uninstall:
					this.PerformUninstall();
					break;
				case InstallMode.FailoverSynchronize:
					this.PerformFailoverConfigUpdate();
					break;
				case InstallMode.ChangeDbConnStr:
					await this.PerformSqlConnectionInfoChangingAsync().ConfigureAwait(false);
					break;
				case InstallMode.CreateBackup:
					await this.PerformCreatingClonePackageAsync();
					break;
				case InstallMode.UpdateBackup:
					await this.PerformUpdatingClonePackageAsync();
					break;
				case InstallMode.RestoreBackup:
					await this.PerformRestoreAsync();
					break;
				// Unlisted modes do nothing and return the untouched status.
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
	/// Adds the database component's ServiceConfig and writes shared SQL and logging settings into
	/// component overrides. Dictionary.Add throws if the database key already exists, so this runs
	/// once per configuration object.
	/// </summary>
	public void PreInstallationConfigurationUpdate()
	{
		var managementServerLogicSetting = new[]
		{
			ServiceNamesEnum.DratavoConnectManagementServer,
			ServiceNamesEnum.DratavoConnectPA,
			ServiceNamesEnum.DratavoConnectDatabase,
			ServiceNamesEnum.DratavoConnectAutoDiscoveryService
		};

		var databaseIdentifier = new ServiceConfig();
		this.configurations.ServiceConfigs.Add(ServiceNamesEnum.DratavoConnectDatabase, databaseIdentifier);
#pragma warning disable S1075
		databaseIdentifier.ServiceName = "SOTICONNECTDATABASE";
#pragma warning restore S1075
		// The database is extracted and configured like a component but is not registered as a
		// Windows service.
		databaseIdentifier.InstallAsService = false;
		databaseIdentifier.CopyToProgramData = true;
		databaseIdentifier.UsesCertificateEncryption = true;
		databaseIdentifier.IgnoreLoggerConfiguration = true;
		databaseIdentifier.RelativePath = this.configurations.DatabaseExeRelativePath;
		databaseIdentifier.AppSettingsCopyPath = Path.Combine(Path.GetDirectoryName(this.configurations.DatabaseExeRelativePath), "dbappsettings.json");;
		databaseIdentifier.AppSettingsDestinationPath = "ManagementServer.Database";

		// Specific setting for Mgmt Server/
		ServiceConfig serviceIdentifier = this.configurations.ServiceConfigs[ServiceNamesEnum.DratavoConnectManagementServer];
		ServiceConfig serviceIdentifierPA = this.configurations.ServiceConfigs[ServiceNamesEnum.DratavoConnectPA];

		// The database is installed whenever the management server or PA is. It takes its log
		// service endpoint from the management server when that is selected, otherwise from PA.
		if (serviceIdentifier.Install || serviceIdentifierPA.Install)
		{
			databaseIdentifier.Install = true;
			ServiceConfig serviceIdentifierInstall = serviceIdentifier.Install ? serviceIdentifier : serviceIdentifierPA;
			databaseIdentifier.LogServiceIp = serviceIdentifierInstall.LogServiceIp;
			databaseIdentifier.LogServicePort = serviceIdentifierInstall.LogServicePort;
		}

		// All four components get the same integrated-security flag, server name and user id, so
		// they point at the same SQL Server.
		foreach (var svc in managementServerLogicSetting)
		{
			var config = this.configurations.ServiceConfigs[svc].ConfigOverrides;
			config["useWindowsIntegratedSecurity"] = this.configurations.SQLIntegratedSecurity.ToString();
			config["dbServerName"] = this.configurations.SQLServerHost;
			config["dbUserId"] = this.configurations.SQLUsername;
		}

		var uriBuilder = new UriBuilder(
			Uri.UriSchemeHttps,
			serviceIdentifier.LogServiceIp,
			int.Parse(serviceIdentifier.LogServicePort));
		string loggingServiceAddressUri = uriBuilder.Uri.ToString();
		serviceIdentifier.ConfigInDbOverrides["loggingServiceAddress"] = loggingServiceAddressUri;
	}

	/// <summary>
	/// Reads the management server connection string from the configuration and stores the detected
	/// scenario for GoAsync to branch on.
	/// </summary>
	public void DetectMsUpdateScenario()
	{
		(string connectionString, string _) = this.configurations.GetConnectionStringFromConfig("DratavoConnectManagementServer");
		this.configurations.MsUpdateScenario = MsClusterizationHelpers.DetectMsUpdateScenario(this.configurations, connectionString, this.productVersion);
	}

	/// <summary>
	/// Fresh install or addition of components. Each undo step is added to the rollback just before
	/// the work it undoes, and a failure in the try block rolls back instead of throwing.
	/// </summary>
	private async Task PerformInstallOrAppendAsync()
	{
		//validate installed product version:
		if (this.previouslyInstalledComponents.Any())
		{
			this.ValidateInstalledProductVersion();
		}

		RollbackConfig rollback = new RollbackConfig();
		try
		{
			Log.Debug("Starting Install");
			// Added before services are stopped, so any later failure restarts them during
			// rollback.
			rollback.AddStep(RollbackSteps.StartServicesBack);
			this.userInteractor.RunLogicInteractWithUserIfRequired("Stopping services",
				() =>
				{
					this.StopAllServices();
					this.ForceKillMisbehavingServices(null);
				});

			// Removes services matching this prefix that no longer appear in any ServiceConfig,
			// leaving configured ones for reinstallation.
			var simAppService = WMIServiceHelper.GetServiceInfo("SOTICONNECTSIM");

			var allConfigNames = this.configurations.ServiceConfigs.Values.Select(s => s.ServiceName).ToList();
			Installer.UninstallServices_ExternalInstallUtil(
				simAppService.Where(s => !allConfigNames.Contains(s.ServiceName)).ToList(),
				new Installer.InstallStatusUpdate(this.StatusUpdate));

			this.userInteractor.RunLogicInteractWithUserIfRequired("Backing up ProgramData",
				() => { this.BackupProgramData(rollback); });

			this.CheckForAndCleanExistingDbs();

			// Extraction receives both the existing services and the newly selected ones, so files
			// for already-installed services are laid down again alongside the new ones.
			var servicesPresentAfterInstallation = this.previouslyInstalledComponents.ToList();
			var servicesToInstall = this.configurations.ServiceConfigs.Where(x => x.Value.Install).Select(x => x.Key).ToList();
			servicesPresentAfterInstallation.AddRange(servicesToInstall);

			this.userInteractor.RunLogicInteractWithUserIfRequired("Extract Program Files",
				() => this.ExtractProgramFiles(this.configurations.InstallDir, servicesPresentAfterInstallation, rollback, true, this.previouslyInstalledComponents));
			this.UpdateFireWall(servicesToInstall);
			this.SetupComponentEncryptionCertificates(
				createComponentCertEncryptionKey: true, createCertEncryptionKeyWithUpdateServer: false);
			this.SetupFileStoreCertificateEncryption(createCertEncryptionKey:true);
			InstallerExtras.GenerateTenantIdIfNull(this.configurations);
			this.SetValuesInAppConfigs();
			this.SetDatabasePasswordInServiceConfigs();
			this.ConfigureCertificatesAndPorts();
			await this.ConfigureAndValidateClusteredComponents().ConfigureAwait(false);
			this.SetMessageQueueTaskCountsForMqttPa();
			this.ModifyAppConfigs();
			this.RemoveKeysFromAppConfigs();
			this.StoreProductInformationLocally();

			// The backup precedes the RestoreDatabase step so that a rollback always has a backup
			// to restore.
			this.ExecuteSQLDBBackup();
			rollback.AddStep(RollbackSteps.RestoreDatabase);
			// A failed migration only marks the status DtdMigrationFailed; the remaining steps
			// still run.
			if (!this.ExecuteSQLDBMigrations(backup: false))
			{
				this.installerStatus.UpdateProperties(EnumInstallationStatus.DtdMigrationFailed, "Dtd Migration Failed");
			}

			this.ConfigureSharedCertificates();
			this.ConfigureMsJwtTokenCertificate();
			this.SetDBProperties();
			await this.UploadDtdPackageToDatabaseAsync(null).ConfigureAwait(false);

			this.AddInitialUser();
			await this.AddCertificatesToDbAsync();

			this.AddOrUpdateDataEncryptionKeyInDb();
			this.AddOrUpdateApplicationConfigsInDb();

			this.UpdateProductInformation();
			await this.AddLatestPortableInstallerToDbAsync();
			this.AddOrFetchFrontEndClientID();


			Installer.InstallSelectedServices_ExternalInstallUtil(this.configurations, servicesToInstall, true, statusUpdate: new Installer.InstallStatusUpdate(this.StatusUpdate));
			// Runs only after every step and service registration succeeded.
			this.CleanUpRollback(rollback);
		}
		catch (Exception e)
		{
			rollback.Exception = e;
			Log.Error(e, "Installation failed");
			this.installerStatus.UpdateProperties(EnumInstallationStatus.Rollback, e.Message);
			// Existing installations get the step-by-step rollback; fresh installs use a separate
			// full cleanup.
			if (this.previouslyInstalledComponents.Any())
			{
				this.PerformRollback(rollback);
			}
			else
			{
				this.PerformFreshInstallRollback();
			}
			this.StatusUpdate("Rollback complete", NotificationTypeId.Information);

			// Only a FILEEXISTS failure is rethrown after rollback; other failures return normally
			// with the Rollback status set.
			if (e.HResult == FILEEXISTS)
			{
				throw;
			}
			return;
		}

		// Outside the try block, so a failure while starting services does not trigger rollback.
		this.userInteractor.RunLogicInteractWithUserIfRequired("Start services", () => this.StartInstalledServices());
		Log.Debug("Finished Install");

		this.StatusUpdate("Installation Finished...", NotificationTypeId.Information);
	}

	/// <summary>
	/// Sets up a failover node from configuration without rollback. It downloads the DTD package
	/// from the database instead of uploading one and runs no backups or migrations; manual mode
	/// skips the certificate upload and service start.
	/// </summary>
	private async Task PerformFailoverInstallAsync()
	{
		Log.Debug("Starting Failover Install [Manual: {ConfigurationsManualMsFailoverInstall}]",
			this.configurations.ManualMsFailoverInstall);
		var servicesPresentAfterInstallation =
			this.configurations.ServiceConfigs.Where(x => x.Value.Install).Select(x => x.Key);
		// A null rollback and an empty previous-component list mean every selected service is
		// treated as new.
		this.ExtractProgramFiles(this.configurations.InstallDir, servicesPresentAfterInstallation, null, true, new ServiceNamesEnum[0]);

		await this.DownloadDtdPackageFromDatabaseAsync().ConfigureAwait(false);

		this.UpdateFireWall(servicesPresentAfterInstallation);
		this.SetupComponentEncryptionCertificates(
			createComponentCertEncryptionKey: true, createCertEncryptionKeyWithUpdateServer: true);
		this.SetupFileStoreCertificateEncryption(createCertEncryptionKey:true);
		this.SetValuesInAppConfigs();
		this.SetDatabasePasswordInServiceConfigs();
		this.ConfigureCertificatesAndPorts();
		await this.ConfigureAndValidateClusteredComponents().ConfigureAwait(false);
		this.SetMessageQueueTaskCountsForMqttPa();
		this.ModifyAppConfigs();
		this.RemoveKeysFromAppConfigs();

		this.AddOrUpdateApplicationConfigsInDb();
		if (!this.configurations.ManualMsFailoverInstall)
		{
			await this.AddCertificatesToDbAsync();
		}

		this.StoreProductInformationLocally();

		this.AddOrFetchFrontEndClientID();
		// The third argument is false in manual mode.
		Installer.InstallSelectedServices_ExternalInstallUtil(this.configurations, servicesPresentAfterInstallation, !this.configurations.ManualMsFailoverInstall, new Installer.InstallStatusUpdate(this.StatusUpdate));

		this.UpdateMsFqdnOnFailoverInstallation();
		await this.ConfigureMsFailoverInstanceIfRequiredAsync().ConfigureAwait(false);

		if (!this.configurations.ManualMsFailoverInstall)
		{
			this.userInteractor.RunLogicInteractWithUserIfRequired("Start services", () => this.StartInstalledServices());
		}
		Log.Debug("Finished Failover Install");

		this.StatusUpdate("Failover Installation Finished...", NotificationTypeId.Information);
	}

	/// <summary>
	/// Rewrites certificates and configuration on an existing failover node without creating a new
	/// file-store key and without database writes.
	/// </summary>
	private void PerformFailoverConfigUpdate()
	{
		Log.Debug("Starting Update of Failover Connect Services configuration");
		this.ValidateInstalledProductVersion();
		// Services are stopped before certificates and configs are rewritten, and started again
		// at the end.
		this.StopAllServices();
		this.SetupFileStoreCertificateEncryption(createCertEncryptionKey: false);
		this.SetValuesInAppConfigs();
		this.SetDatabasePasswordInServiceConfigs();
		// Old certificates and bindings are removed before ConfigureCertificatesAndPorts creates
		// new ones.
		this.RemoveCertsFromStoreAndBindings();
		this.ConfigureCertificatesAndPorts();
		this.SetMessageQueueTaskCountsForMqttPa();
		this.ModifyAppConfigs();
		this.RemoveKeysFromAppConfigs();
		this.StartInstalledServices();
		Log.Debug("Finished Update of Failover Connect Services configuration");
	}
}
