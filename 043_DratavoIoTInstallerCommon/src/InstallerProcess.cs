/*
 * Carries out the cluster and database steps of an installation. For each component marked for
 * cluster install, it signs in to a Management Server Connect API, resolves and checks the target
 * protocol adapter cluster, and then includes the component in that cluster. It also registers
 * this host as a Management Server failover instance, and during an active Management Server
 * cluster update it disables failover instances or clears maintenance time. It writes
 * per-component settings and File Store instance data into the service databases and uploads the
 * Device Type Definition zip and an encrypted portable installer package. All of these steps read
 * and change the shared `configurations` object and use `productVersion`, `certificateHelper` and
 * `installerEncryptor`. Most failures throw and stop the install. A failure to set the preferred
 * standby instance is only logged, and a failed portable installer upload marks the install as a
 * partial success.
 */
using Dratavo.IoT.Client;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.ConfigurationApp;
using Dratavo.IoT.Common.Configurations;
using Dratavo.IoT.Common.DeviceTypeDefinition;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Models;
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.Common.TenantManagement;
using Dratavo.IoT.Common.Windows;
using Dratavo.IoT.Connect.ComponentApi.Models;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Common.UserInteraction;
using Dratavo.IoT.ManagementServer.WebEntities.Settings;
using System.Collections.Concurrent;
using System.Data.Common;

namespace Dratavo.IoT.Installer.Common
{
    public partial class Installer
    {
        /// <summary>
        /// Processes each component in turn, and the first error throws and ends the loop, so
        /// components handled earlier stay included in their clusters. It changes each config as it
        /// goes: it may set `ProtocolAdapterClusterId` and `ProtocolAdapterClusterTarget`, it lets
        /// the customization apply validation results, and it adds a component id to
        /// `ConfigOverrides`.
        /// </summary>
        private async Task ConfigureAndValidateClusteredComponents()
        {
            StatusUpdate("Configure and validate clustered components...", NotificationTypeId.Information);

            if (!configurations.ServiceConfigs.Values.Any(x => x.Install && x.InstallAsPartOfCluster))
            {
                Log.Information("There is no components for clusterization.");
                return;
            }

            foreach (var kvp in configurations.ServiceConfigs)
            {
                var config = kvp.Value;

                // Only components that are both being installed and marked for clustering are
                // processed.
                if (!config.Install || !config.InstallAsPartOfCluster)
                {
                    continue;
                }

                Log.Information("Component to configure and validate: {ServiceNamesEnum}...", kvp.Key);

                var schema = config.ConfigOverrides["pa_connectTo_ms_ip"] ?? "";
                var baseUrl = $"https://{schema}/Connect/";

                // Each clustered component gets its own authenticated `ClusterizationService`, but
                // every one of them uses the same cluster MS API user and client credentials from
                // `configurations`.
                ClusterizationService service = await InitClusterizationService(config, baseUrl,
                    configurations.ClusterConfigMsApiUserName, configurations.ClusterConfigMsApiUserPassword,
                    configurations.ClusterConfigMsApiClientId, configurations.ClusterConfigMsApiClientSecret).ConfigureAwait(false);
                // The strategy is chosen before any validation, so a component type with no
                // clusterization strategy fails here even when PA validation is skipped.
                IComponentClusterizationCustomization customization = GetServiceClusterizationCustomizationFor(kvp.Key, service);

                if (!config.SkipClusterPaValidation)
                {
                    Log.Information("Validation of {ServiceNamesEnum} is started...", kvp.Key);

                    // An id of zero or below means no cluster id is configured. The id is then
                    // looked up by name in the PA list that the MS returns for this customization.
                    // A missing name, a failed or empty list, or a name that does not match
                    // exactly one PA each throws.
                    if (config.ProtocolAdapterClusterId <= 0)
                    {
                        if (string.IsNullOrEmpty(config.ProtocolAdapterClusterName))
                        {
                            throw new ArgumentException("Cluster AdapterCluster is not defined (ProtocolAdapterClusterId and ProtocolAdapterClusterName not defined)");
                        }

                        Log.Information("ProtocolAdapterClusterId is not defined - try to resolve by name: {ConfigProtocolAdapterClusterName}", config.ProtocolAdapterClusterName ?? "");

                        var getProtocolAdapterForClusterizationAsync =
                            await service.GetProtocolAdapterForClusterizationAsync(customization).ConfigureAwait(false);

                        if (!getProtocolAdapterForClusterizationAsync.IsSuccess)
                        {
                            throw new ArgumentException("Failed to get list of PAs: " + getProtocolAdapterForClusterizationAsync.ErrorMessage);
                        }

                        if (getProtocolAdapterForClusterizationAsync.Result == null || !getProtocolAdapterForClusterizationAsync.Result.Any())
                        {
                            throw new ArgumentException("List of PAs is empty");
                        }

                        var protocolAdapterInfos = getProtocolAdapterForClusterizationAsync.Result.Where(x => x.Name == config.ProtocolAdapterClusterName).ToList();

                        if (protocolAdapterInfos.Count == 0)
                        {
                            throw new ArgumentException("There is no PA with name " + config.ProtocolAdapterClusterName);
                        }

                        if (protocolAdapterInfos.Count > 1)
                        {
                            throw new ArgumentException("There are more than one PA with name " + config.ProtocolAdapterClusterName + ", not clear which one to use");
                        }

                        // The single match supplies both the id and the target info. For the REST
                        // protocol adapter, the target is replaced further down with the full
                        // record fetched by this id.
                        config.ProtocolAdapterClusterId = protocolAdapterInfos.First().Id;
                        config.ProtocolAdapterClusterTarget = protocolAdapterInfos.First();

                        Log.Information("Cluster ProtocolAdapter name: {ConfigProtocolAdapterClusterName} resolved to id: {ConfigProtocolAdapterClusterId} with basis role: {Standalone}",
                            config.ProtocolAdapterClusterName ?? "", config.ProtocolAdapterClusterId, config.CreatingProtocolAdapterClusterFromStandalonePa ? "Standalone" : "Cluster");
                    }

                    // Validation runs in three stages. The MS returns validation data for the
                    // cluster, that data is checked against the embedded resources at this
                    // component's `RelativePath`, and the customization then deserializes the
                    // result and writes it into the config. A failure at any stage throws.
                    var clusterValidationResult = await service.GetClusterValidationDataAsync(config.ProtocolAdapterClusterId).ConfigureAwait(false);

                    if (!clusterValidationResult.IsSuccess)
                    {
                        throw new InvalidOperationException("Can not get validation data: " + clusterValidationResult.ErrorMessage);
                    }

                    var validationDataCheckResult = service.CheckPaCompatibilityWithCluster(clusterValidationResult.Result, configurations.EmbeddedResources, config.RelativePath, ignoreConnectFeaturesOverrideForConfigurationCompatibility: false);

                    if (!validationDataCheckResult.IsSuccess)
                    {
                        throw new InvalidOperationException("PA compatibility check failed: " + validationDataCheckResult.ErrorMessage);
                    }

                    var validateAndApplyResultsToConfigResult = await customization.DeserializeValidateAndApplyResultsToConfig(validationDataCheckResult.Result, config);

                    if (!validateAndApplyResultsToConfigResult.IsValid)
                    {
                        throw new InvalidOperationException(
                            $"{kvp.Key} failed its cluster compatibility validation ({validateAndApplyResultsToConfigResult.ErrorInfo ?? ""})");
                    }

                    // For the REST protocol adapter, the target is reloaded from the MS by id.
                    // This works whether the id came from the config or from the name lookup
                    // above.
                    if (kvp.Key == ServiceNamesEnum.DratavoConnectProtocolAdapter)
                    {
                        var protocolAdapterInfo = await service.GetExistingProtocolAdapterInfoAsync(config.ProtocolAdapterClusterId).ConfigureAwait(false);

                        if (protocolAdapterInfo == null)
                        {
                            throw new InvalidOperationException($"Failed to get existing Protocol Adapter info from the MS for ID {config.ProtocolAdapterClusterId}");
                        }

                        config.ProtocolAdapterClusterTarget = protocolAdapterInfo;
                    }
                }

                // A component id is generated only when none is stored yet. It is saved back into
                // `ConfigOverrides`, so later steps and reruns reuse the same id rather than
                // create a new cluster member.
                if (!config.ConfigOverrides.TryGetValue(ComponentIdSettingKey, out var componentId))
                {
                    config.ConfigOverrides[ComponentIdSettingKey] = componentId = Guid.NewGuid().ToString();
                }

                // When a REST PA cluster is built from a standalone PA, that PA first receives new
                // Webhook Receiver settings. These are a certificate made for the receiver host
                // and a new random API key, sent before the component joins the cluster.
                if (kvp.Key == ServiceNamesEnum.DratavoConnectProtocolAdapter && config.CreatingProtocolAdapterClusterFromStandalonePa)
                {
                    Log.Information("Sending new Webhook Receiver settings to standalone protocol adapter with ID {ConfigProtocolAdapterClusterId}", config.ProtocolAdapterClusterId);

                    if (!Uri.TryCreate(kvp.Value.ConfigOverrides["whr_url"], UriKind.Absolute, out var newWhrUri))
                    {
                        throw new InvalidOperationException("Failed to create URI from Webhook Receiver URL '" + kvp.Value.ConfigOverrides["whr_url"] + "'");
                    }

                    var whrHostWithoutPort = newWhrUri.Host;
                    var sanList = new List<string>() { whrHostWithoutPort };
                    var newWhrCertClientData = certificateHelper.GenerateComponentCert("SOTICONNECTWHR", whrHostWithoutPort, sanList, createAsForeignCert: false);
                    var whrApiKey = Guid.NewGuid().ToString();

                    await service.SendWhrInfoToPaAsync(config.ProtocolAdapterClusterId, newWhrUri.ToString(),
                        newWhrCertClientData, whrApiKey).ConfigureAwait(false);
                }

                // Inclusion is the last step for each component. When `SkipClusterPaValidation` is
                // set, it uses `ProtocolAdapterClusterId` exactly as configured, with no name
                // lookup.
                await service.IncludeIntoClusterAsync(config.ProtocolAdapterClusterId, componentId, customization).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Maps a service to its clusterization strategy. Only the MQTT, MQTT RPC and REST protocol
        /// adapters have one, and only the REST strategy is given the service so that it can call
        /// the MS. Any other service is logged as an error and throws.
        /// </summary>
        private IComponentClusterizationCustomization GetServiceClusterizationCustomizationFor(ServiceNamesEnum serviceId, ClusterizationService service)
        {
            IComponentClusterizationCustomization customization = serviceId switch
            {
                ServiceNamesEnum.DratavoConnectMqttProtocolAdapter => new MqttClusterizationCustomization(),
                ServiceNamesEnum.DratavoConnectMqttRpcProtocolAdapter => new MqttRpcClusterizationCustomization(),
                ServiceNamesEnum.DratavoConnectProtocolAdapter => new RestClusterizationCustomization(service),
                _ => null
            };

            if (customization == null)
            {
                var exMsg = $"There is no clusterization strategy for {serviceId}";
                Log.Error(exMsg);
                throw new InvalidOperationException(exMsg);
            }

            return customization;
        }

        /// <summary>
        /// Creates a service and initializes it against the given base URL and credentials. A
        /// failed initialization is logged and thrown with the service name added, so the caller
        /// always gets a ready service or an exception.
        /// </summary>
        private static async Task<ClusterizationService> InitClusterizationService(ServiceConfig serviceConfig, string baseUrl,
            string username, string password, string clientId, string clientSecret)
        {
            ClusterizationService service = new ClusterizationService();

            var initialized = await service.InitializeAsync(baseUrl, username, password, clientId, clientSecret).ConfigureAwait(false);
            if (!initialized.IsSuccess)
            {
                var exMsg = "Active MS connection failed: " + initialized.ErrorMessage + ". Service name: " + serviceConfig.ServiceName;
                Log.Error(exMsg);
                throw new InvalidOperationException(exMsg);
            }
            return service;
        }

        /// <summary>
        /// Registers this host as a new Management Server instance in the failover cluster. It does
        /// nothing for a manual failover install, or when the MS has no config or is not being
        /// installed. It connects with the `FailoverConfigSource` URL and credentials rather than
        /// the cluster MS API ones.
        /// </summary>
        private async Task ConfigureMsFailoverInstanceIfRequiredAsync()
        {
            if (configurations.ManualMsFailoverInstall || !configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.DratavoConnectManagementServer, out var config) || !config.Install)
            {
                return;
            }

            var componentId = MsClusterizationHelpers.GetMsComponentId(configurations, false);
            // The instance is registered with the instance host name, this cluster port and the
            // product version. The same values are shown in the status message above.
            var managementServerClusterPort = MsClusterizationHelpers.GetMsClusterPort(config);

            StatusUpdate($"Configuring Management Server Failover with componentId {componentId} @ {configurations.InstanceHostName}:{managementServerClusterPort}...", NotificationTypeId.Information);

            ClusterizationService clusterService = await InitClusterizationService(config,
                configurations.FailoverConfigSourceBaseUrl,
                configurations.FailoverConfigSourceUserName, configurations.FailoverConfigSourceUserPassword,
                configurations.FailoverConfigSourceClientId, configurations.FailoverConfigSourceClientSecret).ConfigureAwait(false);

            StatusUpdate("Adding Management Server to cluster...", NotificationTypeId.Information);
            var managementServerAdded = await clusterService.AddNewManagementServiceInstanceAsync(
                componentId, configurations.InstanceHostName, managementServerClusterPort, productVersion).ConfigureAwait(false);

            // Failing to add the instance aborts the install, but failing to set the preferred
            // standby below is only logged and the install continues.
            if (!managementServerAdded.IsSuccess)
            {
                var exMsg = "ClusterizationService adding MS to cluster failed: " + managementServerAdded.ErrorMessage + ". Service name: " + config.ServiceName;
                Log.Error(exMsg);
                throw new Exception(exMsg);
            }

            if (configurations.FailoverConfigMsPreferredStandby)
            {
                StatusUpdate("Setting this instance to be the preferred Management Server failover instance...", NotificationTypeId.Information);

                var setPreferredFailoverInstanceResult = await clusterService.SetPreferredManagementServiceFailoverInstanceAsync(componentId).ConfigureAwait(false);
                if (!setPreferredFailoverInstanceResult.IsSuccess)
                {
                    var exMsg = "ClusterizationService setting MS as preferred failover failed: " + setPreferredFailoverInstanceResult.ErrorMessage + ". Service name: " + config.ServiceName;
                    Log.Error(exMsg);
                }
            }
        }

        /// <summary>
        /// Runs only when the MS is being installed in the `ClusterActiveMsUpdate` scenario. It
        /// reads the MS entry through the indexer, so that entry must exist in `ServiceConfigs`.
        /// </summary>
        private async Task DisableMsFailoverInstancesIfNeededAsync()
        {
            if (!configurations.ServiceConfigs[ServiceNamesEnum.DratavoConnectManagementServer].Install)
            {
                return;
            }

            if (configurations.MsUpdateScenario != MsUpdateScenario.ClusterActiveMsUpdate)
            {
                return;
            }

            var version = productVersion;
            // `Item1` of the returned tuple is the connection string used for both database calls
            // below.
            var connectionStrings = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
            var componentId = MsClusterizationHelpers.GetMsComponentId(configurations, false);
            var host = configurations.InstanceHostName;
            var port = MsClusterizationHelpers.GetMsClusterPort(configurations.ServiceConfigs[ServiceNamesEnum.DratavoConnectManagementServer]);

            // The order matters: this instance's cluster record is first updated with host, port
            // and version, and then every failover instance for the component id is disabled with
            // the reason `UpdatingNewInstance`.
            SQLHelperSync.UpdateInstanceClusterComponent(connectionStrings.Item1, componentId, host, port, version);
            await SQLHelper.DisableAllFailoverInstances(connectionStrings.Item1, componentId, ComponentClustersDisabledReason.UpdatingNewInstance).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same gate as `DisableMsFailoverInstancesIfNeededAsync`: only for an MS install
        /// in the `ClusterActiveMsUpdate` scenario.
        /// </summary>
        private async Task RollbackClusterMaintenanceModeIfRequiredAsync()
        {
            if (!configurations.ServiceConfigs[ServiceNamesEnum.DratavoConnectManagementServer].Install)
            {
                return;
            }

            if (configurations.MsUpdateScenario != MsUpdateScenario.ClusterActiveMsUpdate)
            {
                return;
            }

            (string connString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");

            // Maintenance time is cleared for this component id only when the
            // "ClusterManagementServers" table is in the schema. Otherwise only a warning is
            // logged and nothing fails.
            var maintenanceTimeColumnExists = await SQLHelper.IsTablePresentInSchemaAsync(connString, "ClusterManagementServers").ConfigureAwait(false);
            var componentId = MsClusterizationHelpers.GetMsComponentId(configurations, false);
            if (maintenanceTimeColumnExists)
            {
                await SQLHelper.CleanMaintenanceTimeAsync(connString, componentId).ConfigureAwait(false);
            }
            else
            {
                Log.Warning("DB schema does not contain information about Maintenance Time");
            }
        }

        /// <summary>
        /// Writes each selected component's `ConfigInDbOverrides` into its primary database,
        /// skipping components that are not being installed or have no overrides. After that it
        /// always runs the File Store copy and save steps, which check their own conditions.
        /// `version` is passed on to decide whether File Store instance data is saved.
        /// </summary>
        private void AddOrUpdateApplicationConfigsInDb(ProductVersion? version = null)
        {
            // A failover installation, meaning `FailoverInstall` setup or a
            // `ClusterFailoverMsUpdate`, writes only File Store settings. Any other installation
            // writes settings for the Management Server, the File Store and the Logging Service.
            var componentsList = IsFailoverInstallation() ?
                    new[] { ServiceNamesEnum.DratavoConnectFileStoreService } :
                    [ServiceNamesEnum.DratavoConnectManagementServer, ServiceNamesEnum.DratavoConnectFileStoreService, ServiceNamesEnum.DratavoConnectLoggingService];

            foreach (var component in componentsList)
            {
                var serviceConfig = configurations.ServiceConfigs[component];
                if (serviceConfig.Install && serviceConfig.ConfigInDbOverrides.Any())
                {
                    Log.Debug("Updating {Count} values in db Application Configs table for {ServiceNamesEnum}", serviceConfig.ConfigInDbOverrides.Count, component);

                    if (component == ServiceNamesEnum.DratavoConnectManagementServer && configurations.StoreTenantIdInDb)
                    {
                        // `Add` on the overrides dictionary requires that no "tenantId" key is
                        // present yet. If one already exists, this line throws
                        // `ArgumentException`.
                        serviceConfig.ConfigInDbOverrides.Add("tenantId", configurations.TenantId);
                    }

                    // The target database comes from `ServicePrimaryDbMap`, and the connection
                    // string is then looked up under that key.
                    var connectionStringKey = ConnectDbs.ServicePrimaryDbMap[component];
                    var connectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, connectionStringKey).Item1;

                    if (component == ServiceNamesEnum.DratavoConnectLoggingService)
                    {
                        // The Logging Service always gets "hostaddress" set to the cluster host
                        // name, replacing any earlier value. It is written through the
                        // logging-specific settings call, not the generic application configs
                        // table.
                        serviceConfig.ConfigInDbOverrides["hostaddress"] = configurations.ClusterHostName;
                        SQLHelperSync.AddOrUpdateLoggingServiceSettings(connectionString, serviceConfig.ConfigInDbOverrides);
                    }
                    else
                    {
                        SQLHelperSync.AddOrUpdateApplicationConfigs(connectionString, serviceConfig.ConfigInDbOverrides);
                    }
                }
            }

            // Whether the File Store existed before this run decides whether its network values
            // can be read from its own database when it is not being installed now.
            var fileStoreAlreadyInstalled = previouslyInstalledComponents.Contains(ServiceNamesEnum.DratavoConnectFileStoreService);
            CopyFileStoreNetworkConfigToManagementServer(configurations, fileStoreAlreadyInstalled);

            SaveFileStoreInstanceInformationInDb(configurations, certificateHelper, version);
        }

        /// <summary>
        /// Copies the File Store host and HTTP/HTTPS ports into the Management Server application
        /// configs. It skips when neither service is being installed or the MS database does not
        /// exist yet. The MS database is checked through the "master" connection.
        /// </summary>
        public static void CopyFileStoreNetworkConfigToManagementServer(InstallerConfigs installerConfigs, bool isFileStoreAlreadyInstalled)
        {
            var toInstallMS = installerConfigs.ServiceConfigs[ServiceNamesEnum.DratavoConnectManagementServer].Install;
            var serviceConfig = installerConfigs.ServiceConfigs[ServiceNamesEnum.DratavoConnectFileStoreService];
            var toInstallFS = serviceConfig.Install;

            if (!toInstallMS && !toInstallFS)
            {
                return;
            }

            if (!SQLHelperSync.DatabaseExists(connString: InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master").Item1, nameof(ConnectDatabases.DratavoConnectManagementServer)))
            {
                return;
            }

            // Maps each File Store key to the Management Server key it is written under. For
            // example, File Store "PortHttps" becomes MS "fileStorePortHttps".
            var msConfigKeys = new Dictionary<string, string>
            {
                { "HostName", "fileStoreBaseUrl" },
                { "PortHttps", "fileStorePortHttps" },
                { "PortHttp", "fileStorePortHttp" },
            };

            Dictionary<string, string> fsConfigs;
            // The source depends on the case. A File Store being installed supplies all its
            // in-memory overrides. An already installed File Store has only the three mapped keys
            // read from its database. With neither, nothing is copied.
            if (toInstallFS)
            {
                // toInstallFS, so copy all values we have from the existing FS configuration
                fsConfigs = serviceConfig.ConfigInDbOverrides;
            }
            else if (isFileStoreAlreadyInstalled)
            {
                // copy only required values from the existing FS configuration
                (string fsStringConnection, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, nameof(ConnectDatabases.DratavoConnectFileStoreService));
                fsConfigs = SQLHelperSync.GetApplicationConfigsFromDb(fsStringConnection, [.. msConfigKeys.Keys]);
            }
            else
            {
                return;
            }
            // `ToDictionary` builds the whole map before anything is written. A missing or empty
            // value for any of the three keys therefore throws before the MS database is touched,
            // so a partial set of values is never stored.
            var msConfigs = msConfigKeys
                .Select(kvp =>
                {
                    // A missing key leaves the value null, which is logged as "?" and then
                    // rejected by the empty check below.
                    fsConfigs.TryGetValue(kvp.Key, out var fsConfigValue);

                    Log.Information("File Store network location {ArgValue} = {SourceValue}", kvp.Value, fsConfigValue ?? "?");
                    if (string.IsNullOrEmpty(fsConfigValue))
                    {
                        throw new Exception("File store network location is not defined properly");
                    }

                    return new KeyValuePair<string, string>(kvp.Value, fsConfigValue);
                })
                .ToDictionary();

            (string msStringConnection, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, nameof(ConnectDatabases.DratavoConnectManagementServer));
            SQLHelperSync.AddOrUpdateApplicationConfigs(msStringConnection, msConfigs);
        }

        /// <summary>
        /// Saves or updates the File Store instance record in the File Store database. A null
        /// `version` skips the version check; a version below 2025.0.0 skips the whole step. It
        /// also does nothing when the File Store is not being installed or has no database
        /// overrides.
        /// </summary>
        public static void SaveFileStoreInstanceInformationInDb(InstallerConfigs installerConfigs, CertificateHelper certificateHelper, ProductVersion? version)
        {
            if (version != null && version < new ProductVersion("2025.0.0"))
            {
                return;
            }
            var serviceConfig = installerConfigs.ServiceConfigs[ServiceNamesEnum.DratavoConnectFileStoreService];
            var toInstall = serviceConfig.Install;

            if (!toInstall || serviceConfig.ConfigInDbOverrides.Count == 0)
            {
                return;
            }

            (string strConnection, _) = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, nameof(ConnectDatabases.DratavoConnectFileStoreService));
            // The overrides must contain "HostName" and "PortHttps", and "PortHttps" must parse as
            // an integer, otherwise this throws. `InstanceFqdn` falls back to the cluster host
            // name when the instance host name is empty, and the remaining config update count is
            // reset to 0.
            var dto = new FileStoreServiceInstanceDto
            {
                ComponentId = serviceConfig.ConfigOverrides[ComponentIdSettingKey],

                Host = serviceConfig.ConfigInDbOverrides["HostName"],
                RootCertificateThumbprint = GetCertificateThumbprint(installerConfigs, certificateHelper, ServiceNamesEnum.DratavoConnectFileStoreService, "HttpRootCertificateThumbprint", CertificateType.HTTPS_ROOT),
                HttpsCertificateThumbprint = GetCertificateThumbprint(installerConfigs, certificateHelper, ServiceNamesEnum.DratavoConnectFileStoreService, "HttpCertificateThumbprint", CertificateType.HTTPS_LEAF),

                RemainingConfigUpdatesCount = 0,
                InstanceFqdn = !string.IsNullOrEmpty(installerConfigs.InstanceHostName) ? installerConfigs.InstanceHostName : installerConfigs.ClusterHostName,
                InstanceHttpsPort = int.Parse(serviceConfig.ConfigInDbOverrides["PortHttps"])
            };

            SQLHelperSync.UpsertFsInstance(strConnection, dto);
        }

        /// <summary>
        /// Returns the thumbprint explicitly set under `configKey` in the component's database
        /// overrides if there is one. Otherwise it returns the thumbprint of the first certificate
        /// of `certificateType` that the helper holds for the component. The result is null when
        /// neither source has one.
        /// </summary>
        private static string GetCertificateThumbprint(InstallerConfigs installerConfigs, CertificateHelper certificateHelper, ServiceNamesEnum component, string configKey, CertificateType certificateType)
        {
            var thumbprint = installerConfigs.ServiceConfigs[component].ConfigInDbOverrides.GetValueOrDefault(configKey);
            if (thumbprint != null)
            {
                return thumbprint;
            }

            var clientCertInfos = certificateHelper.ComponentCertificates.GetValueOrDefault(component);

            if (clientCertInfos.IsNullOrEmpty())
            {
                return null;
            }

            return clientCertInfos
               .FirstOrDefault(x => x.CertificateType == certificateType)
                ?.Cert
                ?.Thumbprint;
        }

        /// <summary>
        /// A failover installation is either a `FailoverInstall` setup or a
        /// `ClusterFailoverMsUpdate`. `AddOrUpdateApplicationConfigsInDb` uses this to limit which
        /// components it writes.
        /// </summary>
        private bool IsFailoverInstallation()
        {
            return configurations.SetupMethod == InstallMode.FailoverInstall || configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate;
        }

        /// <summary>
        /// Runs only when the MS is being installed. It first saves a descriptor with the import
        /// time and product version next to the MS app settings. It then zips the installed Device
        /// Type Definitions into a temporary folder and replaces the latest zip in the Device Type
        /// Definition database.
        /// </summary>
        private async Task UploadDtdPackageToDatabaseAsync(string installDirPath = null)
        {
            if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.DratavoConnectManagementServer, out var config) && config.Install)
            {
                StatusUpdate("Preparing to upload Device Type Definitions to database...", NotificationTypeId.Information);

                // The same timestamp goes into the descriptor and the database row, so the two
                // record one matching import time.
                var importAt = DateTimeOffset.UtcNow;
                var tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                // An explicit `installDirPath` takes the place of the configured install directory
                // as the source of the definitions.
                installDirPath = installDirPath ?? configurations.InstallDir;

                var sourceDtdPath = Paths.BuildProgramFilePathConnectService(installDirPath, config.RelativePath);

                try
                {
                    var descriptor = new DtdPackageDescriptor { ImportAt = importAt, Version = productVersion };
                    await new DtdPackageDescriptorStore(config.AppSettingsDestinationPath).SaveDescriptorAsync(descriptor).ConfigureAwait(false);
                    Log.Debug("Set DTD descriptor import time to {DateTimeOffset}", importAt);

                    var zipPath = DtdPackageUtilities.CreateDtdZip(sourceDtdPath, tempFolder, "DeviceTypeDefinitions.zip");
                    var fileBytes = File.ReadAllBytes(zipPath);

                    (var connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, nameof(ConnectDatabases.DratavoConnectDeviceTypeDefinition));
                    StatusUpdate("Uploading Device Type Definitions to database. This operation can take up to four minutes...", NotificationTypeId.Information);
                    SQLHelperSync.ReplaceLatestDtdZipInDb(connectionString, fileBytes, importAt, descriptor.Version);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Fail to upload Device Type Definitions zip to database {Database}", nameof(ConnectDatabases.DratavoConnectDeviceTypeDefinition));
                    throw new Exception(string.Format($"Fail to upload Device Type Definitions zip to database {nameof(ConnectDatabases.DratavoConnectDeviceTypeDefinition)}"));
                }
                finally
                {
                    // The temporary folder is removed whether the upload succeeded or failed. A
                    // failed delete is only logged, so cleanup never hides the upload result.
                    if (Directory.Exists(tempFolder))
                    {
                        try
                        {
                            Directory.Delete(tempFolder, true);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "Fail to delete temp folder: {TempFolder}", tempFolder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the MS is being installed by a fresh install or a version update. When
        /// the package version stored in the installer database matches `productVersion`, nothing
        /// is rebuilt. Errors are caught, logged and recorded as `PartialSuccess`, so this step
        /// never aborts the install.
        /// </summary>
        private async Task AddLatestPortableInstallerToDbAsync()
        {
            var connectionString = string.Empty;
            var encryptedData = default(byte[]);
            if (configurations.ServiceConfigs[ServiceNamesEnum.DratavoConnectManagementServer].Install &&
                configurations.SetupMethod is InstallMode.Install or InstallMode.UpdateVersion)
            {
                try
                {
                    (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, nameof(ConnectDatabases.DratavoConnectInstaller));
                    var versionInDb = await SQLHelper.GetPortableInstallerPackageVersionAsync(connectionString);
                    if (!versionInDb.IsNullOrEmpty() && string.Equals(versionInDb, productVersion))
                    {
                        Log.Debug("Existing version of portable installer package = {ExistingVersion} is fresh. Replacement is not required", versionInDb);
                        return;
                    }

                    StatusUpdate("Generating Portable Installer Package. This operation can take up to a few minutes...", NotificationTypeId.Information);
                    // The package is built from the embedded resources of the running installer
                    // and encrypted before upload, so the database stores only the encrypted
                    // bytes.
                    var data = PortableInstallerBuilder.CreateFromExistingInstaller(configurations.EmbeddedResources).BuildArchiveStream().ToArray();

                    encryptedData = installerEncryptor.EncryptInstallerData(data);

                    StatusUpdate("Uploading Portable Installer Package to database. This operation can take up to 10 minutes...", NotificationTypeId.Information);
                    // The upload runs through the user interactor under the `DbRelatedException`
                    // case, which may involve the user when a database error occurs.
                    userInteractor.RunLogicInteractWithUserIfRequired(
                        caseType: KnownInteractionCases.DbRelatedException,
                        progressMessage: "Uploading portable installer package to DB",
                        tryAgainDelegate: () =>
                        {
                            // The package and its data encryption key are written in the same
                            // delegate, so each run of it stores the key alongside the package it
                            // encrypts.
                            SQLHelperSync.ReplaceInstallerFileInDb(connectionString, encryptedData, DateTimeOffset.UtcNow, productVersion);
                            AddOrUpdateInstallerDataEncryptionKeyInDb();
                        });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "An error occurred while adding portable installer to Installer Db");
                    installerStatus.UpdateProperties(EnumInstallationStatus.PartialSuccess, "An error occurred while adding portable installer to Installer Db");
                }
            }
        }

        /// <summary>
        /// Stores the secured installer data encryption key under "I_DEK" in the installer
        /// database. It throws when the encryptor or its secured key is null.
        /// </summary>
        private void AddOrUpdateInstallerDataEncryptionKeyInDb()
        {
            Log.Information("Adding installer data encryption key to Installer Db");
            var securedDek = (installerEncryptor?.InstallerDekSecured ?? throw new Exception("Installer Encryption Key is null"));
            (var connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, nameof(ConnectDatabases.DratavoConnectInstaller));
            SQLHelperSync.AddOrUpdateEncryptionKey(connectionString, "I_DEK", securedDek);
        }
    }
}
