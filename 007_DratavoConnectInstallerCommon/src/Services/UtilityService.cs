/*
 * Reconfigures already-installed services and restarts them: the SOTICONNECTMS/SOTICONNECTLS pair,
 * a protocol adapter, the REST PA whr certificate, the file store service, two simulators and the
 * MS performance profile. Most Configure methods follow the same order: look up the services
 * through the watchdog (only when startService is true), build or import certificates, stop the
 * services, write settings to the database and to appsettings JSON, and start the services again.
 * A failed start always throws. File paths go through a FileContainer, which defaults to the
 * passthrough instance. The InstallerConfigs passed in is shared, mutable state: these methods
 * write MsUpdateScenario, InstanceHostName, ConfigOverrides and log-service fields into it, and
 * later helpers read those values back. Two read-only helpers fetch persisted settings from the MS
 * database and return null on failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Common.Services
{
	/// <summary>
	/// Keeps no state between calls apart from the three collaborators passed to the constructor.
	/// Everything that varies per call lives in the InstallerConfigs argument, which several
	/// methods change in place, so callers that reuse one InstallerConfigs across calls will see
	/// those changes.
	/// </summary>
	public class UtilityService
	{
		/// <summary>
		/// The logger is tagged with the declaring type, found by reflection when the class is
		/// first initialised. Log.Wrap() adapts it for helpers such as ComponentIdStore, JsonConfig
		/// and NgAESDataProtector.
		/// </summary>
		private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used for every service lookup, stop and start. StartService returns a result whose
        /// Success flag is checked after each configure step.
        /// </summary>
        private IWatchdogService WatchdogService { get; }
		/// <summary>
		/// Builds subject names, imports the root, and generates HTTPS, component, whr and MQTT
		/// certificates for every method here.
		/// </summary>
		private Dratavo.Connect.Installer.Common.CertificateHelper CertificateHelper { get; }
		/// <summary>
		/// Hands out the version- and step-specific actions: saving certificates, checking config
		/// overrides, writing LS client config, configuring PA certs and applying performance
		/// profiles.
		/// </summary>
		private Dratavo.Connect.Installer.Common.Actions.InstallerActionFactory InstallerActionFactory { get; }

		public UtilityService(IWatchdogService watchdogService, 
			Dratavo.Connect.Installer.Common.CertificateHelper certificateHelper,
			Dratavo.Connect.Installer.Common.Actions.InstallerActionFactory installerActionFactory)
		{
            WatchdogService = watchdogService;
			CertificateHelper = certificateHelper;
			InstallerActionFactory = installerActionFactory;
		}

        /// <summary>
        /// Moves this MS instance to new FQDNs and a new cluster port. The update scenario detected
        /// from the database decides the role. Only an active or standalone instance (or the first
        /// MS being restored) regenerates the shared HTTPS and LS certificates, deactivates the
        /// previous HTTP certificate and writes LS database settings. Every instance regenerates
        /// its own component certificates, updates its instance row and writes its config files.
        /// The service lookup, stop and start steps run only when startService is true; with
        /// startService false, msService and lsService are never read.
        /// </summary>
        public async Task ConfigureManagementServiceAsync(
            InstallerConfigs installerConfigs,
            InstallerEncryptor installerEncryptor,
            string newInstanceFqdn,
            string newClusterFqdn,
            int newClusterPort,
            CertificateImportAndBindInfo newHttpInfo,
            Action<string> setStatus = null,
            bool startService = true,
			FileContainer container = null,
			bool isRestoringFirstMs = false,
			Dratavo.Connect.Common.Encryption.BaseDataProtector customLsConnStrProtector = null)
        {
            // Without a container, ResolvePath goes through the passthrough instance, so every
            // later path is resolved the same way whether or not a container was supplied.
            container ??= PassthroughFileContainer.Instance;

            // Default cluster FQDN if not specified
            if (string.IsNullOrWhiteSpace(newClusterFqdn))
            {
                // Example: newClusterFqdn "  " with newInstanceFqdn "node1" makes both "node1", so
                // certificates and the LS address use the instance's own name.
                newClusterFqdn = newInstanceFqdn;
            }

            // Get services only if we need to manage them
            ServiceDescription msService = null;
            ServiceDescription lsService = null;
            // Both lookups happen before any certificate, file or database change. A missing
            // service therefore aborts the call with nothing changed.
            if (startService)
            {
                var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(new List<string>()
                {
                    "SOTICONNECTMS",
                    "SOTICONNECTLS"
                });

                // The two keys are tried in order, so when both services are absent, only the
                // SOTICONNECTMS message is reported.
                if (!serviceDescriptions.TryGetValue("SOTICONNECTMS", out msService))
                    throw new InvalidOperationException("Management Service is not installed");
                if (!serviceDescriptions.TryGetValue("SOTICONNECTLS", out lsService))
                    throw new InvalidOperationException("Logging Service is not installed");
            }

            // Connection string to the MS database, used for scenario detection, instance and
            // product updates, certificate deactivation and application configs. The second tuple
            // value is not needed.
            var (connStr, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer");

			// The existing version is read once and used twice: as the version string stored in
			// the database and passed to scenario detection, and in the comparison against
			// V2024_1_0 that decides whether LS gets an encrypted password entry.
			var existingVer = VersionHelper.GetExistingVersion(container);

			var productVerStr = existingVer.ToString();

			var msServiceConf = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
            var msConfigDict = msServiceConf.ConfigInDbOverrides;

            // The component id is read from the store under the MS appsettings destination path.
            // It identifies this instance both to DetectMsUpdateScenario and to the instance row
            // updated later.
            var idStore = new Dratavo.Connect.Common.LocalSettings.ComponentIdStore(msServiceConf.AppSettingsDestinationPath, Log.Wrap(), container);
            var componentId = idStore.GetComponentId();

            msConfigDict["ms_listenTo_cluster_port"] = newClusterPort.ToString();
            msConfigDict["loggingServiceAddress"] = new UriBuilder("https", newClusterFqdn, 1234).Uri.ToString();

            // Connection string for the LS database. It is used only when this instance is active
            // or standalone, to write the hostaddress setting.
            var (lsConnStr, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectLoggingService");

            var lsConf = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS];

            // Resolved once because two writes use it: the pre-V2024_1_0 certificate password
            // entry and the hostaddress entry written on every instance.
            var lsAppSettingsPath = container.ResolvePath(Paths.GetPathForAppConfigJson(lsConf.AppSettingsDestinationPath));

            // We don't want do use this instance's FQDN or cluster config before we make sure this instance is taking the right role
            installerConfigs.MsUpdateScenario = MsClusterizationHelpers.DetectMsUpdateScenario(installerConfigs, connStr, productVerStr, componentId);

            // Example: a passive cluster node that is not restoring the first MS gets false here.
            // It then skips the HTTPS certificate, the LS certificate, HTTP certificate
            // deactivation and the LS database setting, but still gets new component certificates,
            // the instance row update and the config file writes.
            var msIsActiveOrStandalone = isRestoringFirstMs || installerConfigs.MsUpdateScenario is MsUpdateScenario.ClusterActiveMsUpdate or MsUpdateScenario.StandaloneMsUpdate;

            // The root is imported before any subject names or certificates are built in this
            // method. The REST PA and FSS paths do the same before generating their certificates.
            CertificateHelper.ImportRoot(installerConfigs.ImportedRootCertificatePfx, installerConfigs.RootCertificatePassword);

            // Built from the cluster FQDN rather than the instance FQDN, and from msConfigDict,
            // which already holds the new cluster port and LS address.
            var (newCertSubjectName, newCertSubjectNames) = CertificateHelper.BuildCertSubjectNames(ServiceNamesEnum.SOTICONNECTMS, msConfigDict, newClusterFqdn);

            // Generate a new cert depending on Cluster or Standalone mode
            if (msIsActiveOrStandalone)
            {
                setStatus?.Invoke("Configuring HTTPS server certificate...");
                // msConfigDict is passed in here, so anything the helper records in it is saved to
                // the database together with the other in-db overrides.
                CertificateHelper.GenerateCertsFromImportAndBindInfo(
					installerConfigs,
                    installerEncryptor,
                    ServiceNamesEnum.SOTICONNECTMS,
                    newCertSubjectName,
                    newCertSubjectNames,
                    newHttpInfo,
					msConfigDict);
            }

            // Generate new component cert
            setStatus?.Invoke("Generating component certificates...");
            // A fresh random GUID string is generated on every run. The MS component certificates,
            // the LS certificate and (for versions before V2024_1_0) the encrypted LS appsettings
            // entry all share this one password, so they must be regenerated together.
            var newClientCertPassword = Guid.NewGuid().ToString();
            // Runs on every instance regardless of role and is keyed by the instance FQDN and
            // component id, not the cluster name.
            CertificateHelper.GenerateComponentCertsForMs(newInstanceFqdn, componentId, newClientCertPassword);

            // Generate corresponding LS certificate only if we're talking *to* LS
            if (msIsActiveOrStandalone)
            {
                // The LS certificate is written as cert.pfx under the LS destination path,
                // resolved through the container.
                var certDbFilePath = container.ResolvePath(Paths.GetCertificateFilePath(lsConf.AppSettingsDestinationPath, "cert.pfx"));
                CertificateHelper.GenerateComponentCertsForLs(newCertSubjectName, newCertSubjectNames, newClientCertPassword, existingVer, certDbFilePath);

                // Only existing versions below V2024_1_0 store the LS certificate password in LS
                // appsettings. It is encrypted with the LS RSA key and the LS
                // encryption-certificate.pfx.
                if (existingVer < VersionOrder.V2024_1_0)
                {
                    // define encryption key for LS certificate
                    var encCertName2 = Paths.GetCertificateFilePath(lsConf.AppSettingsDestinationPath, "encryption-certificate.pfx");
                    var encCertPath2 = container.ResolvePath(encCertName2);
                    var encProtector = new Dratavo.Connect.Common.Encryption.ConfigEncryptionUtility(lsConf.RSAKeySecured, encCertPath2);
                    AppConfigHelper.UpdateAppSettingsConfig(lsAppSettingsPath, new Dictionary<string, string>
                    {
                        { "certPasswordSecured", encProtector.EncryptConfigValue(newClientCertPassword) }
                    });
                }
            }

            // Stop services only if we're managing them
            if (startService)
            {
                // Services are stopped only after all certificate generation has succeeded. An
                // exception earlier leaves them running, while an exception after this point
                // leaves them stopped.
                setStatus?.Invoke("Preparing to stop Services...");
				await MsClusterizationHelpers.DefineClusterMaintenanceTimeIfRequiredAsync(installerConfigs); // define maintenance time in case updated config will be consumed
				setStatus?.Invoke($"Stopping {msService.DisplayName}...");
                // MS is stopped before LS, and the later start sequence uses the same order.
                WatchdogService.StopService(msService.ServiceName);
                setStatus?.Invoke($"Stopping {lsService.DisplayName}...");
                WatchdogService.StopService(lsService.ServiceName);
            }

            setStatus?.Invoke("Configuring FQDN...");
            Log.Debug("Updating instance info in db, componentId: {ComponentId} host: {Host} clusterPort: {Port}", componentId, newInstanceFqdn, newClusterPort);
            // The instance row gets this node's FQDN, cluster port and version. The product
            // information row gets only the cluster FQDN, which is shared by all instances.
            await SQLHelper.UpdateInstanceClusterComponentAsync(connStr, componentId, newInstanceFqdn, newClusterPort, productVerStr);
            await SQLHelper.UpdateMsProductInformationFqdnOnlyAsync(connStr, newClusterFqdn);

            setStatus?.Invoke("Updating certificates...");
            if (msIsActiveOrStandalone)
            {
                // Matches the HTTPS certificate generation above: only an instance that generated
                // a new HTTPS certificate retires the previous one.
                await SQLHelper.DeactivatePreviousHttpCertificateAsync(connStr, Dratavo.Connect.Common.ComponentType.ManagementServer);
            }
			// One save delegate is shared by both the MS and LS certificate-to-database steps.
			var saveCertActionDelegate = InstallerActionFactory.GetSaveCertificateFromInstallerAction();

			// Add cert to db (for everyone to know/trust)
			await Dratavo.Connect.Installer.Common.Installer.AddMsComponentCertsToDbAsync(installerConfigs, installerEncryptor, this.CertificateHelper, saveCertActionDelegate);
			// A protector supplied by the caller takes precedence. Otherwise one is derived from
			// the LS connection string configuration.
			var protector = customLsConnStrProtector ?? InstallerExtras.GetConnectionStringDataProtector(installerConfigs, "DratavoConnectLoggingService");
			await Dratavo.Connect.Installer.Common.Installer.AddLsComponentCertsToDbAsync(installerConfigs, protector, CertificateHelper, saveCertActionDelegate);

            setStatus?.Invoke("Updating Application configs...");
            // The overrides are checked before any appsettings file is written, so a check that
            // throws leaves the files untouched.
            var configChecker = InstallerActionFactory.GetCheckConfigOverridesBeforeRestoreAction();
			configChecker.CheckConfigOverridesBeforeRestore(installerConfigs);

            // The JSON write is skipped when there are no file overrides. The in-db overrides are
            // still saved to the database on the next step either way.
            if (msServiceConf.ConfigOverrides.Count > 0)
            {
                AppConfigHelper.UpdateAppSettingsConfig(
                    container.ResolvePath(Paths.GetPathForAppConfigJson(msServiceConf.AppSettingsDestinationPath)),
                    msServiceConf.ConfigOverrides);
            }

            await SQLHelper.AddOrUpdateApplicationConfigsAsync(connStr, msConfigDict);

            // Only LS DB if this is the active instance doesn't want to interrupt LS work
            if (msIsActiveOrStandalone)
            {
                // Uses installerConfigs.ClusterHostName, not the newClusterFqdn parameter, so the
                // two values can differ if the caller has not aligned them.
                await SQLHelper.AddOrUpdateLoggingServiceSettingsAsync(lsConnStr, new Dictionary<string, string>
                {
                    { "hostaddress", installerConfigs.ClusterHostName }
                });
            }

            setStatus?.Invoke("Updating Logging Service address...");
            // Set before the LS client config action runs, because that action receives
            // msServiceConf and writes its log-service address into the config file.
            msServiceConf.LogServiceIp = newClusterFqdn;
			var actionLsClientConfig = InstallerActionFactory.GetLsClientConfigAction();

			actionLsClientConfig.UpdateLogggingServiceAddressInConfigFile(installerConfigs, msServiceConf, container);
            // Unlike the LS database setting, this file entry is written on every instance.
            AppConfigHelper.UpdateAppSettingsConfig(lsAppSettingsPath, new()
            {
                { "hostaddress", installerConfigs.ClusterHostName }
            });

            // Restart services only if we're managing them
            if (startService)
            {
                setStatus?.Invoke($"Starting {msService.DisplayName}...");                
                // If MS fails to start, the exception is thrown before LS is started, so LS stays
                // stopped.
                if (!WatchdogService.StartService(msService.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", msService.ServiceName);
                    throw new Exception($"Failed to start service {msService.ServiceName} after configuring");
                }
                
                setStatus?.Invoke($"Starting {lsService.DisplayName}...");
                if (!WatchdogService.StartService(lsService.ServiceName).Success)
                {  
                    Log.Error("Failed to start service {ServiceName} after configuring", lsService.ServiceName);
                    throw new Exception($"Failed to start service {lsService.ServiceName} after configuring");
                }
            }
        }

        /// <summary>
        /// Renames a protocol adapter (when a name is given), points it at new MS and LS endpoints,
        /// and restarts it when startService is true. The rename runs before the service is
        /// stopped. A rename failure throws while the service is still running and before any
        /// endpoint is written.
        /// </summary>
        public async Task ConfigureProtocolAdapterAsync(
            InstallerConfigs installerConfigs,
            ServiceNamesEnum serviceName,
            string newName,
            string msHost,
            int msPort,
            string lsHost,
            int lsPort,
            Action<string> statusUpdate,
            bool startService = true,
            FileContainer container = null)
        {
            container ??= PassthroughFileContainer.Instance;

            ServiceDescription paService = null;
            if (startService)
            {
                var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(new List<string>()
                {
                    serviceName.ToString()
                });
                // The enum member's name serves as the watchdog key, so it must match the
                // registered service name exactly.
                if (!serviceDescriptions.TryGetValue(serviceName.ToString(), out paService))
                    throw new InvalidOperationException($"PA {serviceName} is not installed");
            }

            var serviceConf = installerConfigs.ServiceConfigs[serviceName];
            var appSettingsPath = serviceConf.AppSettingsDestinationPath;
            var appSettingsConfigPath = container.ResolvePath(Paths.GetPathForAppConfigJson(appSettingsPath));

            // Only execute name change if there is an actual change
            if (!string.IsNullOrWhiteSpace(newName))
            {
                statusUpdate?.Invoke("Updating Protocol Adapter name...");
                
                // The fourth argument is passed as false. Any result other than
                // InstallerErrorCode.None aborts the whole call.
                InstallerExtras.RenameProtocolAdapter(installerConfigs, serviceName, newName, false, out var result);
                
                if (result != InstallerErrorCode.None)
                    throw new Exception("Failed to rename Protocol Adapter. No changes has been made.");
            }

            // Stop service only if we're managing it
            if (startService)
            {
                statusUpdate?.Invoke($"Stopping {paService.DisplayName}...");
                WatchdogService.StopService(paService.ServiceName);
            }

            statusUpdate?.Invoke("Updating Management Service address...");
            var msPortStr = msPort.ToString();
            
            // msHost may list several hosts separated by commas. The port is repeated once per
            // non-empty host. Example: msHost "a,b,,c" and msPort 443 give three hosts and
            // msPortStr "443,443,443". msHost itself is written as given, including the empty
            // entry.
            var hosts = msHost.Split(',', StringSplitOptions.RemoveEmptyEntries);
            if (hosts.Length > 1)
            {
                msPortStr = string.Join(',', Enumerable.Repeat(msPortStr, hosts.Length));
            }

            AppConfigHelper.UpdateAppSettingsConfig(appSettingsConfigPath, new Dictionary<string, string>
            {
                ["pa_connectTo_ms_ip"] = msHost,
                ["pa_connectTo_ms_port"] = msPortStr
            });

            statusUpdate?.Invoke("Updating Logging Service address...");
            // The values are stored on serviceConf first because the LS client config action reads
            // them from there when it writes the file.
            serviceConf.LogServiceIp = lsHost;
            serviceConf.LogServicePort = lsPort.ToString();
			var actionLsClientConfig = InstallerActionFactory.GetLsClientConfigAction();

			actionLsClientConfig.UpdateLogggingServiceAddressInConfigFile(installerConfigs, serviceConf, container);

            // Restart service only if we're managing it                
			if (startService)
            {
                statusUpdate?.Invoke($"Starting {paService.DisplayName}...");
                if (!WatchdogService.StartService(paService.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", paService.ServiceName);
                    throw new Exception($"Failed to start service {paService.ServiceName} after configuring");
                }
            }
        }

        /// <summary>
        /// The PA version is read from the service's appsettings destination and picks the
        /// version-specific certificate action. The container is passed through unchanged, with no
        /// passthrough default as in the other methods.
        /// </summary>
        public async Task ConfigurePaCertsAsync(InstallerConfigs installerConfigs, ServiceNamesEnum serviceName, FileContainer container)
        {
            var paVersion = VersionHelper.GetPAVersion(installerConfigs.ServiceConfigs[serviceName].AppSettingsDestinationPath, container);
            var configurePaCertAction = InstallerActionFactory.GetConfigurePaCertAction(paVersion);
            await configurePaCertAction.ConfigurePaCertsAsync(installerConfigs, CertificateHelper, serviceName, container);
        }

        /// <summary>
        /// Points the REST PA at a new whr URL and issues it a new whr certificate. The certificate
        /// path and the encrypted password are added to ConfigOverrides, and the whole
        /// ConfigOverrides dictionary is then written to appsettings. This method neither stops nor
        /// restarts the service.
        /// </summary>
        public async Task ConfigureRestPaWhrAsync(InstallerConfigs installerConfigs, string whrUrl, FileContainer container = null)
        {
            container ??= PassthroughFileContainer.Instance;

            var serviceConf = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTPAREST];            
            serviceConf.ConfigOverrides["whr_url"] = whrUrl;

            var appSettingsPath = serviceConf.AppSettingsDestinationPath;
            // A fresh random GUID string on each call serves as the whr certificate password. Only
            // its encrypted form is kept in config.
            var certPassword = Guid.NewGuid().ToString();
            var encCertName = Paths.GetCertificateFilePath(appSettingsPath, "encryption-certificate.pfx");
            var encCertPath = container.ResolvePath(encCertName);

            // Encrypts with the service's RSA key and its encryption-certificate.pfx, under the
            // fixed purpose string given here.
            var newProtector = new Dratavo.Connect.Common.Encryption.NgAESDataProtector("secure service app config", serviceConf.RSAKeySecured, encCertPath, Log.Wrap());

            // The certificate folder depends on the PA version, so a different version resolves to
            // a different folder for whrCert.pfx.
            var certPath = InstallerHelper.BuildCertFolderPathRelativeToExec(installerConfigs.InstallDir, serviceConf.RelativePath,
                VersionHelper.GetPAVersion(appSettingsPath, container));

            var whrCertName = Path.Combine(certPath, "whrCert.pfx");
			var whrCertDbPath = container.ResolvePath(whrCertName);

			// No cluster FQDN is supplied here, unlike the MS and FSS calls. The names come from
			// the REST PA overrides, which already hold the new whr_url.
			var (newCertSubjectName, newCertSubjectNames) = CertificateHelper.BuildCertSubjectNames(ServiceNamesEnum.SOTICONNECTPAREST, serviceConf.ConfigOverrides, null);

            CertificateHelper.ImportRoot(installerConfigs.ImportedRootCertificatePfx, installerConfigs.RootCertificatePassword);
            CertificateHelper.GenerateWhrCertForRestPa(newCertSubjectName, newCertSubjectNames, certPassword, whrCertDbPath);

            // The unresolved name is stored in config, while the file itself was written to the
            // container-resolved path.
            serviceConf.ConfigOverrides["whrCert"] = whrCertName;
            serviceConf.ConfigOverrides["whrCertPasswordSecured"] = newProtector.Encrypt(certPassword);

            AppConfigHelper.UpdateAppSettingsConfig(
                container.ResolvePath(Paths.GetPathForAppConfigJson(appSettingsPath)),
                serviceConf.ConfigOverrides);
        }

		/// <summary>
		/// Moves the file store service to new FQDNs, ports and storage location and issues new
		/// certificates from both import-and-bind infos. The previous HTTP certificate is
		/// deactivated in both the FSS and MS databases before the new certificates and instance
		/// information are saved. When startService is true, FSS is restarted, and MS is restarted
		/// too if it is marked for install. The service lookup, stop and start steps run only when
		/// startService is true.
		/// </summary>
		public async Task ConfigureFileStoreServiceAsync(
			InstallerConfigs installerConfigs,
			InstallerEncryptor installerEncryptor,
			string newInstanceFqdn,
			string newClusterFqdn,
			int newHttpsPort,
			int newHttpPort,
            string lsHost,
            int lsPort,
            string newFileLocation,
			CertificateImportAndBindInfo newRootHttpInfo,
			CertificateImportAndBindInfo newHttpInfo,
			Action<string> setStatus = null,
			bool startService = true,
            FileContainer container = null)
		{
            container ??= PassthroughFileContainer.Instance;

            ServiceDescription service = null;
            if (startService)
            {
                // Get services only if we need to manage them
                var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(new List<string>()
                {
                    "SOTICONNECTFSS"
                });
                if (!serviceDescriptions.TryGetValue("SOTICONNECTFSS", out service))
                    throw new InvalidOperationException("File Store Service is not installed");
            }

			var version = VersionHelper.GetExistingVersion(container);
            var (connStr, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectFileStoreService");

			var serviceConf = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
			var configDict = serviceConf.ConfigInDbOverrides;

            // These four overrides are written to the FSS application config table after the
            // certificates are generated. BuildCertSubjectNames also reads them, including
            // HostName.
            configDict["HostName"] = newClusterFqdn; // same as for MS, ensure it's the right cluster FQDN
			configDict["PortHttp"] = newHttpPort.ToString();
			configDict["PortHttps"] = newHttpsPort.ToString();
            configDict["RootFolderName"] = newFileLocation; // file store specific path, likely under network drive

			// Sets InstanceHostName on the shared configs, so later helpers such as
			// SaveFileStoreInstanceInformationInDb see the new instance FQDN.
			installerConfigs.InstanceHostName = newInstanceFqdn; // set on root upgrade for consistency in the rest df upgrade.

            CertificateHelper.ImportRoot(installerConfigs.ImportedRootCertificatePfx, installerConfigs.RootCertificatePassword);
                               
            setStatus?.Invoke("Configuring HTTPS server certificate...");
            var (newCertSubjectName, newCertSubjectNames) = CertificateHelper.BuildCertSubjectNames(ServiceNamesEnum.SOTICONNECTFSS, configDict, newClusterFqdn);
            // The first pass uses the root import-and-bind info. The second pass below repeats it
            // with the HTTPS info, using the same subject names and dictionary.
            CertificateHelper.GenerateCertsFromImportAndBindInfo(
                installerConfigs,
                installerEncryptor,
                ServiceNamesEnum.SOTICONNECTFSS,
                newCertSubjectName,
                newCertSubjectNames,
                newRootHttpInfo,
                configDict);

            CertificateHelper.GenerateCertsFromImportAndBindInfo(
                installerConfigs,
                installerEncryptor,
                ServiceNamesEnum.SOTICONNECTFSS,
                newCertSubjectName,
                newCertSubjectNames,
                newHttpInfo,
                configDict);

			// Stop service only if we're managing it
			if (startService)
            {
                setStatus?.Invoke($"Stopping {service.DisplayName}...");
                WatchdogService.StopService(service.ServiceName);
            }

            setStatus?.Invoke("Updating certificates...");
            // The first call targets the FSS database. The second targets the MS database and
            // limits deactivation to the FileStoreService component type.
            await SQLHelper.DeactivatePreviousHttpCertificateAsync(connStr);
            await SQLHelper.DeactivatePreviousHttpCertificateAsync(InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").Item1, Dratavo.Connect.Common.ComponentType.FileStoreService);

            // The same save delegate type that the MS path uses to store certificates in the
            // database.
            var saveCertActionDelegate = InstallerActionFactory.GetSaveCertificateFromInstallerAction();

            // Add cert to db (for MS to trust FSS) and also mount for others (such as devices) to see FSS SSL, so they can load the cert from MS
            await Installer.AddFsComponentCertsToDbAsync(installerConfigs, installerEncryptor, CertificateHelper, saveCertActionDelegate);

            setStatus?.Invoke("Updating Application configs...");
            await SQLHelper.AddOrUpdateApplicationConfigsAsync(connStr, configDict);
            // These two helpers run synchronously after the FSS application configs are saved.
            Installer.CopyFileStoreNetworkConfigToManagementServer(installerConfigs, true);
            Installer.SaveFileStoreInstanceInformationInDb(installerConfigs, CertificateHelper, version);

            setStatus?.Invoke("Updating Logging Service address...");
            // Stored on serviceConf first because the LS client config action reads the address
            // from there.
            serviceConf.LogServiceIp = lsHost;
            serviceConf.LogServicePort = lsPort.ToString();
			var actionLsClientConfig = InstallerActionFactory.GetLsClientConfigAction();

			actionLsClientConfig.UpdateLogggingServiceAddressInConfigFile(installerConfigs, serviceConf, container);

            // Restart services only if we're managing them
            if (startService)
            {
                setStatus?.Invoke($"Starting {service.DisplayName}...");
                if (!WatchdogService.StartService(service.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", service.ServiceName);
                    throw new Exception($"Failed to start service {service.ServiceName} after configuring");
                }

                // On FSS change, restart MS so the content sync worker picks up the new FSS endpoint
                if (installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
                {
                    // The version is read again here rather than reusing the one read at the start
                    // of the method.
                    var productVerStr = VersionHelper.GetExistingVersion(container).ToString();
                    installerConfigs.MsUpdateScenario = MsClusterizationHelpers
                        .DetectMsUpdateScenario(installerConfigs, InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").Item1, productVerStr, componentId: null);

                    await MsClusterizationHelpers.DefineClusterMaintenanceTimeIfRequiredAsync(installerConfigs);
                    await RestartAsync(ServiceNamesEnum.SOTICONNECTMS, installerConfigs, setStatus);
                }
            }
		}

		/// <summary>
		/// Stops and starts one service by enum value. An undefined enum value, for example a cast
		/// number that matches no member, makes Enum.GetName return null; that case is logged and
		/// the method returns. A service the watchdog does not report also returns quietly, unlike
		/// the Configure methods, which throw. A failed start throws.
		/// </summary>
		private async Task RestartAsync(ServiceNamesEnum service, InstallerConfigs installerConfigs, Action<string> setStatus)
		{
			var serviceName = Enum.GetName(typeof(ServiceNamesEnum), service);
			if (string.IsNullOrEmpty(serviceName))
			{
				Log.Error("Service not recognized. Value={Service}", service);
				return;
			}

			Log.Debug("Restarting {ServiceName} service...", serviceName);

			var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(new List<string>() { serviceName });
			if (!serviceDescriptions.TryGetValue(serviceName, out var serviceDescription))
			{
				Log.Debug("Service {ServiceName} not found. Nothing to restart", serviceName);
				return;
			}

			setStatus?.Invoke($"Stopping {serviceDescription.DisplayName}...");
			WatchdogService.StopService(serviceDescription.ServiceName);

			setStatus?.Invoke($"Starting {serviceDescription.DisplayName}...");
			if (!WatchdogService.StartService(serviceDescription.ServiceName).Success)
			{
				Log.Error("Failed to start service {ServiceName} after configuring", serviceDescription.ServiceName);
				throw new Exception($"Failed to start service {serviceDescription.ServiceName} after configuring");
			}

			Log.Debug("Restarted {ServiceName}", serviceName);
		}

		/// <summary>
		/// Writes new server, port and credentials into the GenThermal simulator's appsettings. The
		/// password is encrypted with the encryption key and certificate already recorded in that
		/// file. The stop and start steps run only when startService is true.
		/// </summary>
		public async Task ConfigureGenThermalSimAsync(
            InstallerConfigs installerConfigs,
            string serverAddress,
            int port,
            string username,
            string password,
            Action<string> statusUpdate,
            bool startService = true,
            FileContainer container = null)
        {
            container ??= PassthroughFileContainer.Instance;

            var serviceName = "SOTICONNECTSIMGENTHERMAL";
			ServiceDescription service = null;
            if (startService)
            {
				// Get services only if we need to manage them
				var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(new List<string>()
				{
					serviceName
				});
				if (!serviceDescriptions.TryGetValue(serviceName, out service))
					throw new InvalidOperationException($"Simulator {serviceName} is not installed");
            }

			// The appsettings path comes from the enum entry, while the watchdog lookup uses the
			// serviceName string.
			var appSettingsPath = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL].AppSettingsDestinationPath;
            var appSettingsConfigPath = container.ResolvePath(Paths.GetPathForAppConfigJson(appSettingsPath));

			if (startService)
			{
				statusUpdate?.Invoke($"Stopping {service.DisplayName}...");
				WatchdogService.StopService(service.ServiceName);
			}

			statusUpdate?.Invoke("Updating Simulator configs...");
            var jsonConfig = new Dratavo.Connect.Common.Json.JsonConfig(Log.Wrap());
            // Reads the two encryption values from the AppSettings section of the current file.
            // The service is already stopped at this point when it is managed.
            var sectionAppSettings = jsonConfig.ExtractSettingFromJsonFile<string>(appSettingsConfigPath,
                new List<string> { "encryptionCertificateFileName", "encryptionKeySecured" },
                "AppSettings");

			// Only the password is encrypted. The address, port and user name are written as plain
			// values.
			var encCert = new Dratavo.Connect.Common.Encryption.ConfigEncryptionUtility(sectionAppSettings["encryptionKeySecured"],
                sectionAppSettings["encryptionCertificateFileName"]);

			AppConfigHelper.UpdateAppSettingsConfig(appSettingsConfigPath, new()
			{
				{ "ServerAddress", serverAddress },
				{ "Port", port.ToString() },
                { "UserName", username },
                { "PasswordSecured", encCert.EncryptConfigValue(password) }
			});

            if (startService)
            {
                statusUpdate?.Invoke($"Starting {service.DisplayName}...");
                if (!WatchdogService.StartService(service.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", service.ServiceName);
                    throw new Exception($"Failed to start service {service.ServiceName} after configuring");
                }
            }
		}

        /// <summary>
        /// Reads the currently-persisted performance profile from the DB.
        /// Returns null when the key is missing, the value can't be parsed or the read fails.
        /// </summary>
        public virtual async Task<PerformanceProfileType?> GetCurrentPerformanceProfileAsync(InstallerConfigs configs)
        {
            try
            {
                var rawValue = await SQLHelper
                    .GetApplicationConfigFromDbAsync(
                        InstallerExtras.GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer").Item1,
                        "performanceProfile")
                    .ConfigureAwait(false);

                if (string.IsNullOrWhiteSpace(rawValue))
                {
                    return null;
                }

                // The match ignores case. Enum.TryParse also accepts a numeric string, returning
                // that value even if it matches no named member.
                if (Enum.TryParse<PerformanceProfileType>(rawValue, ignoreCase: true, out var parsed))
                {
                    return parsed;
                }

                Log.Warning("ApplicationConfigs['{Key}'] = '{Raw}' is not a valid PerformanceProfileType",
                    "performanceProfile", rawValue);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read current performance profile from DB");
                return null;
            }
        }

        /// <summary>
        /// Reads the currently-persisted DatabaseTruncationConfig JSON blob from the DB.
        /// Returns null when the read fails.
        /// </summary>
        public virtual async Task<string> GetCurrentDatabaseTruncationConfigJsonAsync(InstallerConfigs configs)
        {
            try
            {
                // The JSON text is returned unparsed. What comes back when the setting is absent
                // is decided by GetSettingJsonFromDbAsync.
                return await SQLHelper
                    .GetSettingJsonFromDbAsync(
                        InstallerExtras.GetConnectionStringFromConfig(configs, "DratavoConnectManagementServer").Item1,
                        "DatabaseTruncationConfig")
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read current database truncation config from DB");
                return null;
            }
        }

        /// <summary>
        /// Always manages SOTICONNECTMS: there is no startService flag, and the method throws if
        /// the service is missing. If ApplyProfileAsync throws, the service is left stopped,
        /// because the start is never reached.
        /// </summary>
        public async Task ApplyPerformanceProfileAsync(
            InstallerConfigs installerConfigs,
            PerformanceProfileType profile,
            Action<string> setStatus = null)
        {
            // The profile is applied through the MS database connection string while the service
            // is stopped.
            var (connStr, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer");

            var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(new List<string>()
            {
                "SOTICONNECTMS"
            });

            if (!serviceDescriptions.TryGetValue("SOTICONNECTMS", out var msService))
                throw new InvalidOperationException("Management Service is not installed");

            setStatus?.Invoke($"Stopping {msService.DisplayName}...");
            WatchdogService.StopService(msService.ServiceName);

            setStatus?.Invoke($"Applying performance profile {profile}...");
            var performanceAction = InstallerActionFactory.GetPerformanceProfileAction();
            await performanceAction.ApplyProfileAsync(connStr, profile);

            setStatus?.Invoke($"Starting {msService.DisplayName}...");
            if (!WatchdogService.StartService(msService.ServiceName).Success)
            {
                Log.Error("Failed to start service {ServiceName} after applying performance profile", msService.ServiceName);
                throw new Exception($"Failed to start service {msService.ServiceName} after applying performance profile");
            }
        }

        /// <summary>
        /// Writes a new server address and MQTT broker settings into the MQTT simulator's
        /// appsettings, exports the root and client MQTT certificates, and encrypts the three
        /// passwords with the encryption values already recorded in the file. The stop and start
        /// steps run only when startService is true.
        /// </summary>
        public async Task ConfigureMqttSimAsync(
            InstallerConfigs installerConfigs,
            string serverAddress,
            int port,
            string mqttAddress,
            int mqttPort,
            string mqttUsername,
            string mqttPassword,
            string mqttRoot,
            string mqttRootPassword,
            string mqttClient,
            string mqttClientPassword,
            Action<string> statusUpdate,
            bool startService = true,
            FileContainer container = null)
        {
            container ??= PassthroughFileContainer.Instance;

            var serviceName = "SOTICONNECTSIMMQTT";
            ServiceDescription service = null;
            if (startService)
            {
                var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(new List<string>()
                {
                    serviceName
                });
                if (!serviceDescriptions.TryGetValue(serviceName, out service))
                    throw new InvalidOperationException($"Simulator {serviceName} is not installed");
            }

            var serviceConf = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTT];
            var appSettingsPath = serviceConf.AppSettingsDestinationPath;
            var appSettingsConfigPath = container.ResolvePath(Paths.GetPathForAppConfigJson(appSettingsPath));

            if (startService)
            {
                statusUpdate?.Invoke($"Stopping {service.DisplayName}...");
                WatchdogService.StopService(service.ServiceName);
            }

            statusUpdate?.Invoke("Updating Simulator configs...");
            var jsonConfig = new Dratavo.Connect.Common.Json.JsonConfig(Log.Wrap());
            // Besides the encryption values, reads the certificate paths already configured, so
            // existing locations are kept in preference to the defaults below.
            var sectionAppSettings = jsonConfig.ExtractSettingFromJsonFile<string>(appSettingsConfigPath,
                new List<string> { "encryptionCertificateFileName", "encryptionKeySecured", "mqttServer.mqttCaCert", "mqttServer.mqttCert" },
                "AppSettings");

			var devVersion = VersionHelper.GetExistingVersion(container);

            // Example: with no mqttServer.mqttCaCert entry, the path becomes ca.crt inside the
            // version-specific certificate folder under the install directory. The client
            // certificate falls back to mqtt-client.pfx in the same way.
            var mqttCaCertPath = sectionAppSettings.GetValueOrDefault("mqttServer.mqttCaCert");
            if (string.IsNullOrEmpty(mqttCaCertPath))
            {
                mqttCaCertPath = Path.Combine(
                    InstallerHelper.BuildCertFolderPathRelativeToExec(installerConfigs.InstallDir, serviceConf.RelativePath, devVersion),
                    "ca.crt");
            }

            var mqttClientCertPath = sectionAppSettings.GetValueOrDefault("mqttServer.mqttCert");
            if (string.IsNullOrEmpty(mqttClientCertPath))
            {
                mqttClientCertPath = Path.Combine(
                    InstallerHelper.BuildCertFolderPathRelativeToExec(installerConfigs.InstallDir, serviceConf.RelativePath, devVersion),
                    "mqtt-client.pfx");
            }

			// Receives ConfigOverrides. The certificate entries written below are read back from
			// ConfigOverrides, not from the paths computed above, and become empty strings if the
			// export did not set them.
			CertificateHelper.ExportMqttCertificates(
                serviceConf.ConfigOverrides,
                mqttRoot,
                mqttRootPassword,
                mqttCaCertPath,
                mqttClient,
                mqttClientPassword,
                mqttClientCertPath);

			var encCert = new Dratavo.Connect.Common.Encryption.ConfigEncryptionUtility(sectionAppSettings["encryptionKeySecured"],
                sectionAppSettings["encryptionCertificateFileName"]);

            // The MQTT login, root and client passwords are all encrypted with the same utility.
            // The certificate entries come from ConfigOverrides, with an empty string when a key
            // is absent.
            AppConfigHelper.UpdateAppSettingsConfig(appSettingsConfigPath, new()
            {
                { "ServerAddress", serverAddress },
                { "Port", port.ToString() },
                { "mqttServer.mqttServerAddress", mqttAddress },
                { "mqttServer.mqttPort", mqttPort.ToString() },
                { "mqttServer.mqttLogin", mqttUsername },
                { "mqttServer.mqttPasswordSecured", encCert.EncryptConfigValue(mqttPassword) },
                { "mqttServer.mqttCaCert", serviceConf.ConfigOverrides.GetValueOrDefault("mqttServer.mqttCaCert") ?? string.Empty },
                { "mqttServer.mqttCaCertPasswordSecured", encCert.EncryptConfigValue(mqttRootPassword) },
                { "mqttServer.mqttCert", serviceConf.ConfigOverrides.GetValueOrDefault("mqttServer.mqttCert") ?? string.Empty },
                { "mqttServer.mqttCertPasswordSecured", encCert.EncryptConfigValue(mqttClientPassword) }
            });

            if (startService)
            {
                statusUpdate?.Invoke($"Starting {service.DisplayName}...");
                if (!WatchdogService.StartService(service.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", service.ServiceName);
                    throw new Exception($"Failed to start service {service.ServiceName} after configuring");
                }
            }
        }
    }
}
