/*
 * Reconfigures installed services after a change of host name, port, file location or certificate:
 * the management and logging services together, a protocol adapter's addresses and name, a
 * protocol adapter's certificates, the REST adapter's webhook certificate, and the file store
 * service. The three methods that take startService follow the same order when it is true. They
 * look up the service descriptions through the watchdog and throw before any change if one is
 * missing. They then prepare certificates and config values, stop the service, write database rows
 * and appsettings files, start the service again, and throw if the start fails. File paths go
 * through a FileContainer, and a null one falls back to PassthroughFileContainer.Instance. The
 * watchdog, certificate helper and action factory are injected once and shared by every method.
 */
extern alias DratavoCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Serilog;

namespace Dratavo.IoT.Installer.Common.Services
{
    public class UtilityService
    {
        /// <summary>
        /// One logger for the class, created for the declaring type found by reflection on the
        /// current method.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(MethodInfo.GetCurrentMethod()!.DeclaringType);

        private IWatchdogService WatchdogService { get; }

        private CertificateHelper CertificateHelper { get; }

        private InstallerActionFactory InstallerActionFactory { get; }

        public UtilityService(
            IWatchdogService watchdogService,
            CertificateHelper certificateHelper,
            InstallerActionFactory installerActionFactory)
        {
            WatchdogService = watchdogService;
            CertificateHelper = certificateHelper;
            InstallerActionFactory = installerActionFactory;
        }

        /// <summary>
        /// Moves the management and logging services to a new instance FQDN, cluster FQDN and
        /// cluster port, and regenerates their certificates. Work that affects the whole cluster
        /// runs only when this node is active or standalone, or when isRestoringFirstMs is set: the
        /// HTTPS certificate, the logging component certificate, deactivating the previous HTTP
        /// certificate and the logging host address in its database. Component certificates for
        /// this instance are regenerated on every call, and database rows, appsettings files and
        /// the logging client address are updated on every call.
        /// </summary>
        public async Task ConfigureManagementServiceAsync(
            InstallerConfigs installerConfigs,
            InstallerEncryptor installerEncryptor,
            string newInstanceFqdn, string newClusterFqdn, int newClusterPort,
            CertificateImportAndBindInfo newHttpInfo,
            Action<string> setStatus = null,
            bool startService = true,
            DratavoCommon::Dratavo.IoT.Common.HostAccess.FileContainer? container = null,
            bool isRestoringFirstMs = false,
            BaseDataProtector? customLsConnStrProtector = null)
        {
            container = container ?? PassthroughFileContainer.Instance;
            // A blank cluster FQDN falls back to the instance FQDN. For example, instance
            // "ms1.local" with cluster "" uses "ms1.local" for the logging address, the
            // certificate names and the product FQDN.
            if (string.IsNullOrWhiteSpace(newClusterFqdn))
            {
                newClusterFqdn = newInstanceFqdn;
            }

            ServiceDescription msService = null;
            ServiceDescription lsService = null;
            // The services are looked up only when they will be stopped and started. With
            // startService false, msService and lsService stay null, and every later use sits
            // behind the same flag.
            if (startService)
            {
                var query = new[] { ServiceNamesEnum.SOTICONNECTMS.ToString(), ServiceNamesEnum.SOTICONNECTLS.ToString() };
                var existing = await WatchdogService.GetServiceDescriptionsAsync(query);

                // The Windows watchdog in this document returns an empty dictionary when its query
                // fails, so a lookup error also ends here as "not installed", before anything has
                // changed.
                if (!existing.TryGetValue(ServiceNamesEnum.SOTICONNECTMS.ToString(), out msService))
                {
                    throw new InvalidOperationException("Management Service is not installed");
                }

                if (!existing.TryGetValue(ServiceNamesEnum.SOTICONNECTLS.ToString(), out lsService))
                {
                    throw new InvalidOperationException("Logging Service is not installed");
                }
            }

            var (connStr, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer");
            // The existing version is used three ways: as the product version written to the
            // database, as input to logging certificate generation, and to decide whether the
            // encrypted certificate password must be written to the logging appsettings.
            var existingVersion = VersionHelper.GetExistingVersion(container);
            string productVerStr = existingVersion.ToString();
            var msServiceConf = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
            var msConfigDict = msServiceConf.ConfigInDbOverrides;
            // The component id is read from the management service's appsettings location. It keys
            // this instance's cluster row in the database and goes into component certificate
            // generation.
            string componentId = new ComponentIdStore(msServiceConf.AppSettingsDestinationPath, Log.Wrap(), container).GetComponentId();

            // These values go into ConfigInDbOverrides, the same dictionary that is passed to the
            // certificate helpers and then written to the database by
            // AddOrUpdateApplicationConfigsAsync further down.
            msConfigDict["ms_listenTo_cluster_port"] = newClusterPort.ToString();
            msConfigDict["loggingServiceAddress"] = new UriBuilder("https", newClusterFqdn, 1234).Uri.ToString();

            var (lsConnStr, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectLoggingService");
            var lsServiceConf = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS];
            // The logging appsettings path is resolved once and reused for the encrypted password
            // and the host address writes.
            string lsAppSettingsPath = container.ResolvePath(Paths.GetPathForAppConfigJson(lsServiceConf.AppSettingsDestinationPath));

            // The update scenario has to be detected before msIsActiveOrStandalone is computed. It
            // is stored on installerConfigs, where DefineClusterMaintenanceTimeIfRequiredAsync
            // later reads it.
            installerConfigs.MsUpdateScenario = MsClusterizationHelpers.DetectMsUpdateScenario(installerConfigs, connStr, productVerStr, componentId);

            var msIsActiveOrStandalone = isRestoringFirstMs ||
                                         installerConfigs.MsUpdateScenario == MsUpdateScenario.Standalone || installerConfigs.MsUpdateScenario == MsUpdateScenario.Active;

            // Get Certificate Information
            CertificateHelper.ImportRoot(installerConfigs.ImportedRootCertificatePfx, installerConfigs.RootCertificatePassword);
            // The subject names come from the cluster FQDN, and the same names serve the
            // management HTTPS certificate and the logging component certificate.
            var (certCommonName, certSanNames) = CertificateHelper.BuildCertSubjectNames(ServiceNamesEnum.SOTICONNECTMS, msConfigDict, newClusterFqdn);

            if (msIsActiveOrStandalone)
            {
                setStatus?.Invoke("Configuring HTTPS server certificate...");
                CertificateHelper.GenerateCertsFromImportAndBindInfo(installerConfigs, installerEncryptor, ServiceNamesEnum.SOTICONNECTMS, certCommonName, certSanNames, newHttpInfo, msConfigDict);
            }

            setStatus?.Invoke("Generating component certificates...");
            // A new random password is made on each call and shared by the management and logging
            // component certificates.
            string componentCertPass = Guid.NewGuid().ToString();
            // The management component certificate is built for the instance FQDN, while the HTTPS
            // and logging certificates use the cluster names.
            this.CertificateHelper.GenerateComponentCertsForMs(newInstanceFqdn, componentId, componentCertPass);

            if (msIsActiveOrStandalone)
            {
                string componentCertPfx = container.ResolvePath(Paths.GetCertificateFilePath(lsServiceConf.AppSettingsDestinationPath, "cert.pfx"));
                this.CertificateHelper.GenerateComponentCertsForLs(certCommonName, certSanNames, componentCertPass, existingVersion, componentCertPfx);

                // Update AppSetting.json file with PfxPasswordEncrypted for LS
                if (existingVersion < VersionOrder.V2024_1_0)
                {
                    // For versions before V2024_1_0 only, the new password is stored in the
                    // logging appsettings as certPasswordSecured. It is encrypted with the
                    // service's RSA key and the encryption certificate in its certificate folder.
                    var encCertPath = Paths.GetCertificateFilePath(lsServiceConf.AppSettingsDestinationPath, "encryption-certificate.pfx");
                    var encCertPathFinal = container.ResolvePath(encCertPath);
                    var configEncryptionUtility = new ConfigEncryptionUtility(lsServiceConf.RSAKeySecured, encCertPathFinal);
                    AppConfigHelper.UpdateAppSettingsConfig(lsAppSettingsPath,
                        new Dictionary<string, string>()
                        {
                            ["certPasswordSecured"] = configEncryptionUtility.EncryptConfigValue(componentCertPass)
                        });
                }
            }

            if (startService)
            {
                // All certificates are generated before the services are stopped. If generation
                // throws, both services are left running and nothing has been written to the
                // databases.
                setStatus?.Invoke("Preparing to stop Services...");
                await MsClusterizationHelpers.DefineClusterMaintenanceTimeIfRequiredAsync(installerConfigs);

                setStatus?.Invoke($"Stopping {msService!.DisplayName}...");
                // The result of StopService is not checked. The Windows implementation reports
                // failure only for a name that was never registered.
                WatchdogService.StopService(msService.ServiceName);

                setStatus?.Invoke($"Stopping {lsService!.DisplayName}...");
                WatchdogService.StopService(lsService.ServiceName);
            }

            // Update DB
            setStatus?.Invoke("Configuring FQDN...");
            Log.Debug("Updating instance info in db, componentId: {ComponentId} host: {Host} clusterPort: {Port}", componentId, newInstanceFqdn, newClusterPort);
            // The instance row is updated by component id with the instance FQDN, cluster port and
            // product version. The product information gets only the cluster FQDN.
            await SQLHelper.UpdateInstanceClusterComponentAsync(connStr, componentId, newInstanceFqdn, newClusterPort, productVerStr);
            await SQLHelper.UpdateMsProductInformationFqdnOnlyAsync(connStr, newClusterFqdn);

            setStatus?.Invoke("Updating certificates...");
            if (msIsActiveOrStandalone)
            {
                // The previous HTTP certificate is deactivated before the new component
                // certificates are added, so the rows inserted below are not caught by the
                // deactivation.
                await SQLHelper.DeactivatePreviousHttpCertificateAsync(connStr, ComponentType.ManagementServer);
            }

            // One save-certificate action is shared by the management and logging certificate
            // inserts.
            var saveCertActionDelegate = this.InstallerActionFactory.GetSaveCertificateFromInstallerAction(null);
            await Installer.AddMsComponentCertsToDbAsync(installerConfigs, installerEncryptor, CertificateHelper, saveCertActionDelegate);

            // A protector passed in by the caller takes priority over the one built from
            // installerConfigs for the logging connection string.
            var customOrControlLsConnStrProtector = customLsConnStrProtector ?? InstallerExtras.GetConnectionStringDataProtector(installerConfigs, "DratavoConnectLoggingService");
            await Installer.AddLsComponentCertsToDbAsync(installerConfigs, customOrControlLsConnStrProtector, CertificateHelper, saveCertActionDelegate);

            setStatus?.Invoke("Updating Application configs...");
            // Overrides are checked first. The management appsettings file is then rewritten only
            // when ConfigOverrides has entries, while the database config is written on every
            // call.
            this.InstallerActionFactory.GetCheckConfigOverridesBeforeRestoreAction(null).CheckConfigOverridesBeforeRestore(installerConfigs);
            if (msServiceConf.ConfigOverrides.Count > 0)
            {
                AppConfigHelper.UpdateAppSettingsConfig(container.ResolvePath(Paths.GetPathForAppConfigJson(msServiceConf.AppSettingsDestinationPath)), msServiceConf.ConfigOverrides); // Update AppSetting.json
            }
            await SQLHelper.AddOrUpdateApplicationConfigsAsync(connStr, msConfigDict); // Update DB

            // Only the active or standalone node writes the cluster host name into the logging
            // service's database settings.
            if (msIsActiveOrStandalone)
            {
                // Update LS config
                await SQLHelper.AddOrUpdateLoggingServiceSettingsAsync(lsConnStr, new Dictionary<string, string>() { ["hostaddress"] = installerConfigs.ClusterHostName });
            }
            setStatus?.Invoke("Updating Logging Service address...");
            // LogServiceIp must be set before the action reads msServiceConf to rewrite the client
            // config file.
            msServiceConf.LogServiceIp = newClusterFqdn;
            this.InstallerActionFactory.GetLsClientConfigAction(null).UpdateLogggingServiceAddressInConfigFile(installerConfigs, msServiceConf, container);
            // Unlike the database setting, the logging appsettings hostaddress is written on every
            // node.
            AppConfigHelper.UpdateAppSettingsConfig(lsAppSettingsPath, new Dictionary<string, string>() { ["hostaddress"] = installerConfigs.ClusterHostName });

            if (startService)
            {
                // Restart
                setStatus?.Invoke($"Starting {msService!.DisplayName}...");

                // The management service starts first. If it fails, this throws and the logging
                // service stays stopped. Database and file changes made above remain in place.
                if (!WatchdogService.StartService(msService.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", msService.ServiceName);
                    throw new Exception($"Failed to start service {msService.ServiceName} after configuring");
                }

                setStatus?.Invoke($"Starting {lsService!.DisplayName}...");

                if (!WatchdogService.StartService(lsService.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", lsService.ServiceName);
                    throw new Exception($"Failed to start service {lsService.ServiceName} after configuring");
                }
            }
        }

        /// <summary>
        /// Points a protocol adapter at new management and logging addresses and can rename it.
        /// With startService true, the rename runs while the service is still running, and the
        /// address writes run after it is stopped.
        /// </summary>
        public async Task ConfigureProtocolAdapterAsync(
            InstallerConfigs installerConfigs,
            ServiceNamesEnum serviceName, string? newName, string msHost, int msPort, string lsHost, int lsPort,
            Action<string> statusUpdate,
            bool startService = true,
            DratavoCommon::Dratavo.IoT.Common.HostAccess.FileContainer? container = null)
        {
            container = container ?? PassthroughFileContainer.Instance;
            ServiceDescription? paService = null;
            if (startService)
            {
                var serviceNames = new[] { serviceName.ToString() };
                var existing = await WatchdogService.GetServiceDescriptionsAsync(serviceNames);

                if (!existing.TryGetValue(serviceName.ToString(), out paService))
                {
                    throw new InvalidOperationException($"PA {serviceName} is not installed");
                }
            }

            // Get PA configs
            var paServiceConf = installerConfigs.ServiceConfigs[serviceName];
            var appSettingsPath = paServiceConf.AppSettingsDestinationPath;
            var appSettingsPathWithName = container.ResolvePath(Paths.GetPathForAppConfigJson(appSettingsPath));

            // Update new name
            if (!string.IsNullOrWhiteSpace(newName))
            {
                statusUpdate?.Invoke("Updating Protocol Adapter name...");
                // A failed rename throws before the service is stopped and before this method
                // writes any config file.
                InstallerExtras.RenameProtocolAdapter(installerConfigs, serviceName, newName, false, out var error);

                if (error != InstallerErrorCode.Success)
                {
                    throw new Exception($"Failed to rename Protocol Adapter. No changes has been made.");
                }
            }

            if (startService)
            {
                statusUpdate?.Invoke($"Stopping {paService!.DisplayName}...");
                WatchdogService.StopService(paService.ServiceName);
            }

            // Update Management Server address
            statusUpdate?.Invoke("Updating Management Service address...");
            var pa_ms_port = msPort.ToString();
            // msHost may be a comma-separated list, and the port is repeated once per non-empty
            // host. For example, "a,b,c" with port 443 gives "443,443,443", and "a,,b" gives
            // "443,443", while msHost itself is written unchanged.
            var msHosts = msHost.Split(',', StringSplitOptions.RemoveEmptyEntries);
            if (msHosts.Length > 1)
            {
                pa_ms_port = string.Join(',', Enumerable.Repeat(pa_ms_port, msHosts.Length));
            }

            AppConfigHelper.UpdateAppSettingsConfig(appSettingsPathWithName, new Dictionary<string, string>()
                {
                    ["pa_connectTo_ms_ip"] = msHost,
                    ["pa_connectTo_ms_port"] = pa_ms_port
                }); // Update AppSettings.json

            // Update Logging Service address
            statusUpdate?.Invoke("Updating Logging Service address...");
            // The logging address and port must be set on paServiceConf before the action reads it
            // to rewrite the client config file.
            paServiceConf.LogServiceIp = lsHost;
            paServiceConf.LogServicePort = lsPort.ToString();
            this.InstallerActionFactory.GetLsClientConfigAction(null).UpdateLogggingServiceAddressInConfigFile(installerConfigs, paServiceConf, container);

            if (startService)
            {
                // Restart
                statusUpdate?.Invoke($"Starting {paService!.DisplayName}...");

                if (!WatchdogService.StartService(paService.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", paService.ServiceName);
                    throw new Exception($"Failed to start service {paService.ServiceName} after configuring");
                }
            }
        }

        /// <summary>
        /// Chooses the certificate action by the adapter's own version, read from its appsettings
        /// location, and delegates to it. This method does not stop or start the service, and
        /// container has no null fallback.
        /// </summary>
        public async Task ConfigurePaCertsAsync(
            InstallerConfigs installerConfigs,
            ServiceNamesEnum serviceName,
            DratavoCommon::Dratavo.IoT.Common.HostAccess.FileContainer container)
        {
            var currPaAppSettingsPath = installerConfigs.ServiceConfigs[serviceName].AppSettingsDestinationPath;
            var existingVersion = VersionHelper.GetPAVersion(currPaAppSettingsPath, container);
            var configurePaCertActionDelegate = this.InstallerActionFactory.GetConfigurePaCertAction(existingVersion);
            await configurePaCertActionDelegate.ConfigurePaCertsAsync(installerConfigs, this.CertificateHelper, serviceName, container);
        }

        /// <summary>
        /// Sets the REST adapter's webhook URL and issues it a new webhook certificate with a
        /// random password. The certificate path and the encrypted password are put into
        /// ConfigOverrides, and the whole dictionary is written to the adapter's appsettings. The
        /// service is not stopped or restarted here.
        /// </summary>
        public async Task ConfigureRestPaWhrAsync(InstallerConfigs installerConfigs, string whrUrl, DratavoCommon::Dratavo.IoT.Common.HostAccess.FileContainer? container = null)
        {
            container = container ?? PassthroughFileContainer.Instance;
            var restPaConfs = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTRESTPA];
            restPaConfs.ConfigOverrides["whr_url"] = whrUrl;

            // Update the apps config password
            var restPaAppSettingsPath = restPaConfs.AppSettingsDestinationPath;
            var newWhrCertPassword = Guid.NewGuid().ToString();
            var installerCryptographyCertPath = Paths.GetCertificateFilePath(restPaAppSettingsPath, "encryption-certificate.pfx");
            var installerCryptographyCertPathFinal = container.ResolvePath(installerCryptographyCertPath);
            // The password is encrypted with the service's RSA key and the encryption certificate
            // in its certificate folder.
            var restPaProtector = new NgAESDataProtector("secure service app config", restPaConfs.RSAKeySecured, installerCryptographyCertPathFinal, Log.Wrap());

            // WHR cert path for file configuration.
            var version = VersionHelper.GetPAVersion(restPaAppSettingsPath, container);
            // The certificate folder depends on the adapter version read just above.
            var restPaCertPath = InstallerHelper.BuildCertFolderPathRelativeToExec(installerConfigs.InstallDir, restPaConfs.RelativePath, version);
            var restPaCertPath2 = Path.Combine(restPaCertPath, "whrCert.pfx");
            var restPaCertPath2Final = container.ResolvePath(restPaCertPath2);
            // Passes no FQDN, unlike the other callers, so the names come from the adapter's
            // overrides and service type.
            var (certCommonName, certSanNames) = CertificateHelper.BuildCertSubjectNames(ServiceNamesEnum.SOTICONNECTRESTPA, restPaConfs.ConfigOverrides, null);
            // The root certificate is imported before any certificate is generated, the same order
            // the other methods use.
            CertificateHelper.ImportRoot(installerConfigs.ImportedRootCertificatePfx, installerConfigs.RootCertificatePassword);
            CertificateHelper.GenerateWhrCertForRestPa(certCommonName, certSanNames, newWhrCertPassword, restPaCertPath2Final);
            // The unresolved path is stored in config, while the file itself was written at the
            // container-resolved path.
            restPaConfs.ConfigOverrides["whrCert"] = restPaCertPath2;
            restPaConfs.ConfigOverrides["whrCertPasswordSecured"] = restPaProtector.Encrypt(newWhrCertPassword);

            AppConfigHelper.UpdateAppSettingsConfig(container.ResolvePath(Paths.GetPathForAppConfigJson(restPaAppSettingsPath)), restPaConfs.ConfigOverrides);
        }

        #region Updating File Store Service

        /// <summary>
        /// Moves the file store service to new host names, ports, storage folder and HTTPS
        /// certificates. It writes its database and the management database, and updates its
        /// logging client address. When startService is true and the management service is set to
        /// install, the management service is restarted afterwards.
        /// </summary>
        public async Task ConfigureFileStoreServiceAsync(
            InstallerConfigs installerConfigs,
            InstallerEncryptor installerEncryptor,
            string newInstanceFqdn, string newClusterFqdn, int newHttpsPort, int newHttpPort,
            string lsHost, int lsPort, string newFileLocation,
            CertificateImportAndBindInfo newRootHttpInfo, CertificateImportAndBindInfo newHttpInfo,
            Action<string> setStatus = null,
            bool startService = true,
            DratavoCommon::Dratavo.IoT.Common.HostAccess.FileContainer? container = null)
        {
            container = container ?? PassthroughFileContainer.Instance;
            ServiceDescription service = null;
            if (startService)
            {
                var serviceNames = new[] { ServiceNamesEnum.SOTICONNECTFSS.ToString() };
                var existing = await WatchdogService.GetServiceDescriptionsAsync(serviceNames);

                if (!existing.TryGetValue(ServiceNamesEnum.SOTICONNECTFSS.ToString(), out service))
                {
                    throw new InvalidOperationException("File Store Service is not installed");
                }
            }

            // Get existing version
            var version = VersionHelper.GetExistingVersion(container);

            // Get DB connection string
            var (connStr, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectFileStoreService");

            // Update service configs
            var serviceConf = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
            Dictionary<string, string> configDict = serviceConf.ConfigInDbOverrides;
            // Four settings are keyed by nameof on FileStoreAppConfigOverridesType members. They
            // are stored in the dictionary written to the database below.
            configDict[nameof(FileStoreAppConfigOverridesType.HostName)] = newClusterFqdn;
            configDict[nameof(FileStoreAppConfigOverridesType.PortHttp)] = newHttpPort.ToString();
            configDict[nameof(FileStoreAppConfigOverridesType.PortHttps)] = newHttpsPort.ToString();
            configDict[nameof(FileStoreAppConfigOverridesType.RootFolderName)] = newFileLocation;
            // The instance host name is set on the shared configs before the certificate and
            // database steps that receive installerConfigs.
            installerConfigs.InstanceHostName = newInstanceFqdn;

            // Import certs
            CertificateHelper.ImportRoot(installerConfigs.ImportedRootCertificatePfx, installerConfigs.RootCertificatePassword);

            // Bind certs
            setStatus?.Invoke("Configuring HTTPS server certificate...");
            var (certCommonName, certSanNames) = CertificateHelper.BuildCertSubjectNames(ServiceNamesEnum.SOTICONNECTFSS, configDict, newClusterFqdn);
            // Certificates are built twice with the same names and dictionary, first from the root
            // HTTP info and then from the HTTP info.
            CertificateHelper.GenerateCertsFromImportAndBindInfo(installerConfigs, installerEncryptor, ServiceNamesEnum.SOTICONNECTFSS, certCommonName, certSanNames, newRootHttpInfo, configDict);
            CertificateHelper.GenerateCertsFromImportAndBindInfo(installerConfigs, installerEncryptor, ServiceNamesEnum.SOTICONNECTFSS, certCommonName, certSanNames, newHttpInfo, configDict);

            if (startService)
            {
                // Stop service
                setStatus?.Invoke($"Stopping {service!.DisplayName}...");
                WatchdogService.StopService(service.ServiceName);
            }

            // Update DB
            setStatus?.Invoke("Updating certificates...");
            await SQLHelper.DeactivatePreviousHttpCertificateAsync(connStr);
            // The previous HTTP certificate is deactivated in the file store database and, for the
            // file store component type, in the management database.
            await SQLHelper.DeactivatePreviousHttpCertificateAsync(InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").Item1, ComponentType.FileStoreService);

            var saveCertActionDelegate = this.InstallerActionFactory.GetSaveCertificateFromInstallerAction(null);
            await Installer.AddFsComponentCertsToDbAsync(installerConfigs, installerEncryptor, CertificateHelper, saveCertActionDelegate);

            setStatus?.Invoke("Updating Application configs...");
            await SQLHelper.AddOrUpdateApplicationConfigsAsync(connStr, configDict);
            Installer.CopyFileStoreNetworkConfigToManagementServer(installerConfigs, true);
            Installer.SaveFileStoreInstanceInformationInDb(installerConfigs, CertificateHelper, version);

            setStatus?.Invoke("Updating Logging Service address...");
            serviceConf.LogServiceIp = lsHost;
            serviceConf.LogServicePort = lsPort.ToString();
            this.InstallerActionFactory.GetLsClientConfigAction(null).UpdateLogggingServiceAddressInConfigFile(installerConfigs, serviceConf, container);

            if (startService)
            {
                // Restart the service
                setStatus?.Invoke($"Starting {service!.DisplayName}...");
                if (!WatchdogService.StartService(service.ServiceName).Success)
                {
                    Log.Error("Failed to start service {ServiceName} after configuring", service.ServiceName);
                    throw new Exception($"Failed to start service {service.ServiceName} after configuring");
                }
            }

            // Restart Management Server
            if (startService && installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                var strVer = VersionHelper.GetExistingVersion(container).ToString();
                installerConfigs.MsUpdateScenario = MsClusterizationHelpers.DetectMsUpdateScenario(installerConfigs, InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").Item1, strVer);
                await MsClusterizationHelpers.DefineClusterMaintenanceTimeIfRequiredAsync(installerConfigs);
                await RestartAsync(ServiceNamesEnum.SOTICONNECTMS, installerConfigs, setStatus);
            }
        }

        /// <summary>
        /// Stops and starts one service by enum value. An undefined value or a service the watchdog
        /// does not find is logged and returns without error. A failed start throws.
        /// </summary>
        private async Task RestartAsync(ServiceNamesEnum service, InstallerConfigs installerConfigs, Action<string> setStatus)
        {
            // Enum.GetName returns null for a value with no named member, for example
            // (ServiceNamesEnum)999, which ends in the early return.
            string? serviceName = Enum.GetName(typeof(ServiceNamesEnum), service);
            if (string.IsNullOrEmpty(serviceName))
            {
                Log.Error("Service not recognized. Value={Service}", service);
                return;
            }

            Log.Debug("Restarting {ServiceName} service...", serviceName);

            var serviceNames = new[] { serviceName };
            var existing = await WatchdogService.GetServiceDescriptionsAsync(serviceNames);

            if (!existing.TryGetValue(serviceName, out var serviceDesc))
            {
                Log.Debug("Service {ServiceName} not found. Nothing to restart", serviceName);
                return;
            }

            // Stop service
            setStatus?.Invoke($"Stopping {serviceDesc.DisplayName}...");
            WatchdogService.StopService(serviceDesc.ServiceName);

            // Restart the service
            setStatus?.Invoke($"Starting {serviceDesc.DisplayName}...");
            if (!WatchdogService.StartService(serviceDesc.ServiceName).Success)
            {
                Log.Error("Failed to start service {ServiceName} after configuring", serviceDesc.ServiceName);
                throw new Exception($"Failed to start service {serviceDesc.ServiceName} after configuring");
            }

            Log.Debug("Restarted {ServiceName}", serviceName);
        }

        #endregion
    }
}
