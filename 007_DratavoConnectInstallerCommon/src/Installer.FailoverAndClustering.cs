/*
 * Part of the Installer class that handles Management Server failover and component clustering. It
 * turns configuration loaded from an active instance into installer settings for a failover
 * instance, including certificates, SQL login and encryption keys. It joins protocol adapter
 * components to a cluster through a ClusterizationService connected to an active MS, and registers
 * this MS as a failover instance. During a cluster active update it disables failover instances
 * and clears maintenance time, and it writes application configs and File Store details to the
 * databases. All methods work through the shared configurations, certificateHelper, productVersion
 * and installerEncryptor fields.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.LoggingService.Models;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models;

namespace Dratavo.Connect.Installer.Common;

public partial class Installer
{
    /// <summary>
    /// Checks the configuration taken from the active instance, copies the root certificate, HTTPS
    /// binding and SQL login into configurations, then builds a new InstallerEncryptor. Any missing
    /// piece throws. Order matters: the SQL fields must be set before the connection string used to
    /// read the DEK from the database is built.
    /// </summary>
    private async Task ApplyConfigForFailoverInstanceAsync(ConfigSystemView configuration)
    {
        Log.Debug("Apply loaded failover configuration");

        // The null-conditional means a null configuration also throws this exception instead of a
        // NullReferenceException.
        if (configuration?.Certificates == null || !configuration.Certificates.Any())
        {
            throw new Exception("Certificates collection is empty");
        }

        // The root certificate is resolved first because it is passed into the HTTPS certificate
        // lookup further down.
        var (rootCert, rootCertPassword) = InstallerHelper.ValidateAndGetCert(configuration, ConfigCertificatePurposes.MsCa);
        configurations.ImportedRootCertificatePfx = rootCert;
        configurations.RootCertificatePassword = rootCertPassword;
        // ImportExisting makes the installer use this imported PFX and password as the root
        // certificate.
        configurations.RootCertMode = RootCertificateMode.ImportExisting;
        var serviceConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
        CertificateImportAndBindInfo httpsCertificateToImport;
        try
        {
            // The first entry is taken as the HTTPS certificate. An empty list throws here, is
            // logged, and is rethrown with its original stack by the bare throw.
            httpsCertificateToImport = serviceConfig.CertificatesToImport[0];
        }
        catch (Exception e)
        {
            Log.Error(e, "Can not find configuration for a required https certificate to import");
            throw;
        }
        // Only the RequestFromActiveMs mode is rewritten; any other mode keeps its configured
        // settings.
        if (httpsCertificateToImport.Mode == ServerCertificateMode.RequestFromActiveMs)
        {
            var existingHttpsCert = configuration.Certificates.FirstOrDefault(x => x.Purpose == ConfigCertificatePurposes.MsHttps);
            //If the certificate is already in Windows Certificate Store of our server, we just directly bind it. No need to import.
            if (existingHttpsCert?.LoadedFromStore == true)
            {
                // The certificate is already in the local My store, so it is bound by hash. PFX
                // and password are cleared so no import takes place.
                var hash = CertificateHelper.CheckStoreForValidCertByHash(existingHttpsCert.Thumbprint, StoreName.My, out _);
                httpsCertificateToImport.Mode = ServerCertificateMode.UsePreInstalled;
                httpsCertificateToImport.PreLoadedCertificate = null;
                httpsCertificateToImport.Password = null;
                httpsCertificateToImport.CertHash = hash;
            }
            //Otherwise, we try to fetch and import it, as previously.
            else
            {
                // Unlike the root lookup, this call also receives the root certificate. The
                // resulting PFX is loaded directly and CertHash is cleared.
                var (httpsCert, httpsCertPassword) = InstallerHelper.ValidateAndGetCert(configuration, ConfigCertificatePurposes.MsHttps, rootCert);
                httpsCertificateToImport.Mode = ServerCertificateMode.UsePreLoaded;
                httpsCertificateToImport.PreLoadedCertificate = httpsCert;
                httpsCertificateToImport.Password = httpsCertPassword;
                httpsCertificateToImport.CertHash = null;
            }
        }

        if (configuration?.Databases == null || !configuration.Databases.Any())
        {
            throw new Exception("Database configurations collection is empty");
        }

        // Only the database with purpose Ms is used; any other database entries are ignored here.
        var primaryDatabase = configuration.Databases.FirstOrDefault(x => x.Purpose == ConfigDatabasePurposes.Ms);
        if (primaryDatabase == null)
        {
            throw new Exception($"Database configuration with purpose = {ConfigDatabasePurposes.Ms} is not present");
        }

        // These four values are what GetConnectionStringFromConfig reads when the DEK is fetched
        // below.
        configurations.SQLUsername = primaryDatabase.UserId;
        configurations.SQLPassword = primaryDatabase.UserPassword;
        configurations.SQLIntegratedSecurity = primaryDatabase.UseWindowsIntegratedSecurity;
        configurations.SQLServerHost = primaryDatabase.ServerHost;

        if (configuration?.EncryptionKeys == null || !configuration.EncryptionKeys.Any())
        {
            throw new Exception("Encryption keys collection is empty");
        }
        var primaryDatabaseKek = configuration.EncryptionKeys.FirstOrDefault(x => x.Purpose == ConfigEncryptionKeyPurposes.MsEncryptionKey);
        // An entry that is present but has an empty Key counts as missing.
        if (primaryDatabaseKek == null || string.IsNullOrEmpty(primaryDatabaseKek.Key))
        {
            throw new Exception($"Encryption key with purpose = {ConfigDatabasePurposes.Ms} is not present");
        }
      
        // Value is null when no MsEncryption entry exists, so both an absent entry and an empty
        // value end in the same exception.
        var encCert = configuration.Certificates.FirstOrDefault(x => x.Purpose == ConfigCertificatePurposes.MsEncryption)?.Value;
        if (string.IsNullOrEmpty(encCert))
        {
            throw new Exception($"Encryption certificate is not present");
        }

        //fetch the ms dek of the active ms instance from db (the dek not from config).
        var connect = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1;
        // The DEK comes from the database under the name MS_DEK, not from the loaded
        // configuration. The SQL server set above must therefore be reachable at this point.
        var contactDbEncodedDek = SQLHelperSync.FetchSecuredDataEncryptionKey(connect, "MS_DEK");

        // Replaces any encryptor held in the field. It is initialized from the KEK, the encryption
        // certificate and the database DEK together.
        installerEncryptor = new InstallerEncryptor();

        await installerEncryptor.InitializeMsEncryptionByActiveMsDataAsync(serviceConfig, primaryDatabaseKek.Key, encCert, contactDbEncodedDek).ConfigureAwait(false);
        
        Log.Information("Kek, Dek and Tek of InstallerEncryptor is updated");
        Log.Information("SQLDeleteOnUninstall is set to false for failover instance installation");
        // The flag is set only after encryption initialization succeeds; if any earlier step
        // throws, it keeps its previous value.
        configurations.SQLDeleteOnUninstall = false;
    }

    /// <summary>
    /// Any inequality throws, including a null existing version, which is shown as "?". The debug
    /// line is reached only when the versions match.
    /// </summary>
    private void VerifyExistingVersionMatchesInstallerVersion()
    {
        var existingVersion = VersionHelper.GetExistingVersionString();
        if (existingVersion != productVersion)
        {
            throw new Exception($"Version mismatch. Already installed version: {existingVersion ?? "?"}"
                + $", installer version: {productVersion}");
        }
        Log.Debug("Existing Version of Connect = {ExistingVersion}", existingVersion);
    }

    /// <summary>
    /// For each component that is installed and marked for clustering, connects to the active MS,
    /// optionally validates the target adapter cluster, then includes the component. The first
    /// failure throws, so components handled earlier in the loop may already be included.
    /// </summary>
    private async Task ConfigureAndValidateClusteredComponents()
    {
        StatusUpdate("Configure and validate clustered components...", NotificationTypeId.Information);

        // Only services that are both installed and marked for clustering trigger the work; the
        // loop below skips the rest by the same two flags.
        if (!configurations.ServiceConfigs.Values.Any(x => x.Install && x.InstallAsPartOfCluster))
        {
            Log.Information("There is no components for clusterization.");
            return;
        }

        // The root certificate is read once and shared by the credentials built for every
        // component.
        var rootCertificate = certificateHelper.GetRootCertificate().Item1;

        foreach (var kvp in configurations.ServiceConfigs)
        {
            var config = kvp.Value;
            if (!config.Install || !config.InstallAsPartOfCluster)
            {
                continue;
            }

            Log.Information("Component to configure and validate: {ServiceNamesEnum}...", kvp.Key);
            var msBaseUrl = $"https://{config.ConfigOverrides["pa_connectTo_ms_ip"]}/Connect/";
            var activeInstanceCredentialsDto = new ActiveInstanceCredentialsDto
            {
                BaseUrl = msBaseUrl,
                UserName = configurations.ClusterConfigMsApiUserName,
                UserPassword = configurations.ClusterConfigMsApiUserPassword,
                ClientId = configurations.ClusterConfigMsApiClientId,
                ClientSecret = configurations.ClusterConfigMsApiClientSecret,
                RootCertificate = rootCertificate
            };

            // A new service is created and initialized for each component; a failed connection
            // throws before any validation.
            var service = await InitClusterizationService(config, activeInstanceCredentialsDto).ConfigureAwait(false);

            // Service types without a strategy throw here, before any remote calls for validation.
            var customization = GetServiceClusterizationCustomizationFor(kvp.Key, service);

            if (!config.SkipClusterPaValidation)
            {
                Log.Information("Validation of {ServiceNamesEnum} is started...", kvp.Key);

                // An id of zero or less means the target is not yet known, so it is resolved by
                // name. That requires a non-empty ProtocolAdapterClusterName.
                if (config.ProtocolAdapterClusterId <= 0)
                {
                    if (string.IsNullOrEmpty(config.ProtocolAdapterClusterName))
                    {
                        throw new ArgumentException("Cluster AdapterCluster is not defined (ProtocolAdapterClusterId and ProtocolAdapterClusterName not defined)");
                    }

                    Log.Information("ProtocolAdapterClusterId is not defined - try to resolve by name: {ConfigProtocolAdapterClusterName}", config.ProtocolAdapterClusterName ?? "");

                    var protocolAdaptersOperationResult = await service.GetProtocolAdapterForClusterizationAsync(customization).ConfigureAwait(false);
                    if (!protocolAdaptersOperationResult.IsSuccess)
                    {
                        throw new ArgumentException("Failed to get list of PAs: " + protocolAdaptersOperationResult.ErrorMessage);
                    }

                    if (protocolAdaptersOperationResult.Result == null || !protocolAdaptersOperationResult.Result.Any())
                    {
                        throw new ArgumentException("List of PAs is empty");
                    }

                    // Names are compared with ordinal equality. Exactly one match is required:
                    // none or several both throw.
                    var matched = protocolAdaptersOperationResult.Result.Where(x => x.Name == config.ProtocolAdapterClusterName).ToList();
                    if (matched.Count == 0)
                    {
                        throw new ArgumentException("There is no PA with name " + config.ProtocolAdapterClusterName);
                    }

                    if (matched.Count > 1)
                    {
                        throw new ArgumentException("There are more than one PA with name " + config.ProtocolAdapterClusterName + ", not clear which one to use");
                    }

                    // Both the id and the target object come from the single match. For the REST
                    // adapter, the target is replaced later with the info fetched from the MS.
                    config.ProtocolAdapterClusterId = matched.First().Id;
                    config.ProtocolAdapterClusterTarget = matched.First();

                    Log.Information("Cluster ProtocolAdapter name: {ConfigProtocolAdapterClusterName} resolved to id: {ConfigProtocolAdapterClusterId} with basis role: {Standalone}",
                        config.ProtocolAdapterClusterName ?? "",
                        config.ProtocolAdapterClusterId,
                        config.CreatingProtocolAdapterClusterFromStandalonePa ? "Standalone" : "Cluster");
                }

                // Validation runs in three steps: fetch cluster data by id, check compatibility
                // against embedded resources, then let the customization deserialize the result
                // and apply it to config. Each failing step throws InvalidOperationException.
                var validationDataOperationResult = await service.GetClusterValidationDataAsync(config.ProtocolAdapterClusterId).ConfigureAwait(false);
                if (!validationDataOperationResult.IsSuccess)
                {
                    throw new InvalidOperationException("Can not get validation data: " + validationDataOperationResult.ErrorMessage);
                }

                var customValidationDataOperationResultResult = service.CheckPaCompatibilityWithCluster(validationDataOperationResult.Result,
                    configurations.EmbeddedResources, config.RelativePath);
                if (!customValidationDataOperationResultResult.IsSuccess)
                {
                    throw new InvalidOperationException("PA compatibility check failed: " + customValidationDataOperationResultResult.ErrorMessage);
                }

                var customValidationResult = await customization.DeserializeValidateAndApplyResultsToConfig(customValidationDataOperationResultResult.Result, config);
                if (!customValidationResult.IsValid)
                {
                    throw new InvalidOperationException(
                        $"{kvp.Key} failed its cluster compatibility validation ({customValidationResult.ErrorInfo ?? ""})");
                }

                // Only the REST adapter also fetches the existing adapter info, and a null answer
                // is treated as a failure.
                if (kvp.Key == ServiceNamesEnum.SOTICONNECTPAREST)
                {
                    var existingInfo = await service.GetExistingProtocolAdapterInfoAsync(config.ProtocolAdapterClusterId).ConfigureAwait(false);
                    if (existingInfo == null)
                    {
                        throw new InvalidOperationException(
                            $"Failed to get existing Protocol Adapter info from the MS for ID {config.ProtocolAdapterClusterId}");
                    }

                    config.ProtocolAdapterClusterTarget = existingInfo;
                }
            }

            // Finally, inclusion into cluster.

            if (!config.ConfigOverrides.TryGetValue(ComponentIdSettingKey, out var componentId))
            {
                // A new GUID is generated only when no component id is stored. It is written back
                // to the overrides so the same id is later used for inclusion.
                config.ConfigOverrides[ComponentIdSettingKey] = componentId = Guid.NewGuid().ToString();
            }

            // This runs only for the REST adapter when a cluster is being created from a
            // standalone adapter, and independently of whether validation ran.
            if (kvp.Key == ServiceNamesEnum.SOTICONNECTPAREST && config.CreatingProtocolAdapterClusterFromStandalonePa)
            {
                Log.Information("Sending new Webhook Receiver settings to standalone protocol adapter with ID {ConfigProtocolAdapterClusterId}", config.ProtocolAdapterClusterId);

                // The webhook receiver URL must be absolute. Its host is used both as the
                // certificate subject host and as the only alternative name.
                if (!Uri.TryCreate(kvp.Value.ConfigOverrides["whr_url"], UriKind.Absolute, out var uri))
                {
                    throw new InvalidOperationException($"Failed to create URI from Webhook Receiver URL '{kvp.Value.ConfigOverrides["whr_url"]}'");
                }
                var webhookReceiverHostname = uri.Host;
                var subjectAlternativeNames = new List<string> { webhookReceiverHostname };

                var whrSharedServerCertificatePfx = certificateHelper.GenerateComponentCert("SOTICONNECTWHR", webhookReceiverHostname, subjectAlternativeNames, false);
                // A fresh random GUID serves as the PFX password and is sent to the adapter along
                // with the PFX.
                var pfxPass = Guid.NewGuid().ToString();
                await service.SendWhrInfoToPaAsync(config.ProtocolAdapterClusterId, uri.ToString(), whrSharedServerCertificatePfx, pfxPass).ConfigureAwait(false);
            }

            // When SkipClusterPaValidation is set, the id is used as configured, with no name
            // resolution.
            await service.IncludeIntoClusterAsync(config.ProtocolAdapterClusterId, componentId, customization).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Picks the clusterization strategy for a service. Only the three listed service types have
    /// one, and only the REST strategy is given the ClusterizationService. Any other value is
    /// logged and throws.
    /// </summary>
    private IComponentClusterizationCustomization GetServiceClusterizationCustomizationFor(ServiceNamesEnum serviceId, ClusterizationService service)
    {
        IComponentClusterizationCustomization clusterizationStrategy = null;

        switch (serviceId)
        {
            case ServiceNamesEnum.SOTICONNECTPAMQTT:
                clusterizationStrategy = new MqttClusterizationCustomization();
                break;
            case ServiceNamesEnum.SOTICONNECTPAMQTTRPC:
                clusterizationStrategy = new MqttRpcClusterizationCustomization();
                break;
            case ServiceNamesEnum.SOTICONNECTPAREST:
                clusterizationStrategy = new RestClusterizationCustomization(service);
                break;
        }

        if (clusterizationStrategy == null)
        {
            var message = $"There is no clusterization strategy for {serviceId}";
            Log.Error(message);
            throw new InvalidOperationException(message);
        }

        return clusterizationStrategy;
    }

    /// <summary>
    /// Creates a ClusterizationService and connects it to the active instance. On failure it logs a
    /// message naming the service and throws InvalidOperationException, so callers only ever
    /// receive an initialized service.
    /// </summary>
    private static async Task<ClusterizationService> InitClusterizationService(ServiceConfig serviceConfig, ActiveInstanceCredentialsDto activeInstanceCredentials)
    {
        var service = new ClusterizationService();

        var initOperationResult = await service.InitializeAsync(activeInstanceCredentials).ConfigureAwait(false);
        if (!initOperationResult.IsSuccess)
        {
            var message = $"Active MS connection failed: {initOperationResult.ErrorMessage}. Service name: {serviceConfig.ServiceName}";
            Log.Error(message);
            throw new InvalidOperationException(message);
        }

        return service;
    }

    /// <summary>
    /// Registers this MS with the cluster through the instance at FailoverConfigSourceBaseUrl. It
    /// sends the component id, host name, cluster port and productVersion. Nothing happens for a
    /// manual failover install, or when the MS entry is absent or not being installed.
    /// </summary>
    private async Task ConfigureMsFailoverInstanceIfRequiredAsync()
    {
        if (configurations.ManualMsFailoverInstall
            || !configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var config)
            || !config.Install)
        {
            return;
        }

        var componentId = MsClusterizationHelpers.GetMsComponentId(configurations, false);
        var clusterCommPort = MsClusterizationHelpers.GetMsClusterPort(config);

        StatusUpdate(
            $"Configuring Management Server Failover with componentId {componentId} @ {configurations.InstanceHostName}:{clusterCommPort}...",
            NotificationTypeId.Information);


        var rootCertificate = certificateHelper.GetRootCertificate().Item1;

        var activeInstanceCredentialsDto = new ActiveInstanceCredentialsDto
        {
            BaseUrl = configurations.FailoverConfigSourceBaseUrl,
            UserName = configurations.FailoverConfigSourceUserName,
            UserPassword = configurations.FailoverConfigSourceUserPassword,
            ClientId = configurations.FailoverConfigSourceClientId,
            ClientSecret = configurations.FailoverConfigSourceClientSecret,
            RootCertificate = rootCertificate
        };

        var clusterService = await InitClusterizationService(config, activeInstanceCredentialsDto).ConfigureAwait(false);
        StatusUpdate("Adding Management Server to cluster...", NotificationTypeId.Information);

        var operationResult = await clusterService.AddNewManagementServiceInstanceAsync(
            componentId,
            configurations.InstanceHostName,
            clusterCommPort,
            productVersion
        ).ConfigureAwait(false);
        // A failed join throws, whereas a failed preferred-standby setting below is only logged.
        if (!operationResult.IsSuccess)
        {
            var message = $"ClusterizationService adding MS to cluster failed: {operationResult.ErrorMessage}. Service name: {config.ServiceName}";
            Log.Error(message);
            throw new Exception(message);
        }

        if (configurations.FailoverConfigMsPreferredStandby)
        {
            StatusUpdate("Setting this instance to be the preferred Management Server failover instance...", NotificationTypeId.Information);
            var setPreferredOperationResult = await clusterService.SetPreferredManagementServiceFailoverInstanceAsync(componentId).ConfigureAwait(false);

            if (!setPreferredOperationResult.IsSuccess)
            {
                var message = $"ClusterizationService setting MS as preferred failover failed: {setPreferredOperationResult.ErrorMessage}. Service name: {config.ServiceName}";
                Log.Error(message);
                //Ignore any errors setting preferred failover,
                //the instance is still joined and can be selected from the ms.
            }
        }
    }

    /// <summary>
    /// Only for a cluster active MS update with MS being installed, this instance's cluster
    /// component row is updated with the current host, port and version. After that, failover
    /// instances are disabled with reason UpdatedManually. The MS entry is read by indexer, so a
    /// missing entry throws instead of returning.
    /// </summary>
    private async Task DisableMsFailoverInstancesIfNeededAsync()
    {
        if (!configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
        {
            return;
        }

        if (configurations.MsUpdateScenario is not MsUpdateScenario.ClusterActiveMsUpdate)
        {
            return;
        }

        var version = productVersion;
        var connectionStrings = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");

        var componentId = MsClusterizationHelpers.GetMsComponentId(configurations, false);
        var hostName = configurations.InstanceHostName;
        var port = MsClusterizationHelpers.GetMsClusterPort(configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS]);

        SQLHelperSync.UpdateInstanceClusterComponent(connectionStrings.Item1, componentId, hostName, port, version);
        await SQLHelper.DisableAllFailoverInstances(connectionStrings.Item1, componentId, ComponentClustersDisabledReason.UpdatedManually).ConfigureAwait(false);
    }

    /// <summary>
    /// Clears maintenance time for this MS component, only in a cluster active update. If the
    /// database schema has no ClusterManagementServers table, only a warning is logged and nothing
    /// is changed.
    /// </summary>
    private async Task RollbackClusterMaintenanceModeIfRequiredAsync()
    {
        if (!configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
        {
            return;
        }

        if (configurations.MsUpdateScenario is not MsUpdateScenario.ClusterActiveMsUpdate)
        {
            return;
        }

        var connectionStrings =  InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");

        var tableExists = await SQLHelper.IsTablePresentInSchemaAsync(connectionStrings.Item1, "ClusterManagementServers").ConfigureAwait(false);

        var componentId = MsClusterizationHelpers.GetMsComponentId(configurations, false);
        
        if (tableExists)
        {
            await SQLHelper.CleanMaintenanceTimeAsync(connectionStrings.Item1, componentId).ConfigureAwait(false);
        }
        else
        {
            Log.Warning("DB schema does not contain information about Maintenance Time");
        }
    }

    /// <summary>
    /// Writes each service's ConfigInDbOverrides into that service's primary database, then copies
    /// File Store network settings to the MS and saves the File Store instance row. A failover
    /// installation writes only the File Store service; otherwise MS, File Store and logging
    /// service are written.
    /// </summary>
    private void AddOrUpdateApplicationConfigsInDb(ProductVersion? version = null)
    {
        ServiceNamesEnum[] servicesToConfig;

        if (IsFailoverInstallation())
        {
            servicesToConfig = [ServiceNamesEnum.SOTICONNECTFSS];
        }
        else
        {
            servicesToConfig = [ServiceNamesEnum.SOTICONNECTMS, ServiceNamesEnum.SOTICONNECTFSS, ServiceNamesEnum.SOTICONNECTLS];
        }

        foreach (var service in servicesToConfig)
        {
            var config = configurations.ServiceConfigs[service];
            // The emptiness check comes before tenantId is added, so tenantId is written only when
            // the MS already has other overrides.
            if (config.Install && config.ConfigInDbOverrides.Any())
            {
                Log.Debug("Updating {Count} values in db Application Configs table for {ServiceNamesEnum}", config.ConfigInDbOverrides.Count, service);

                if (service == ServiceNamesEnum.SOTICONNECTMS && configurations.StoreTenantIdInDb)
                {
                    config.ConfigInDbOverrides.Add("tenantId", configurations.TenantId);
                }

                // ServicePrimaryDbMap gives the connection-string key of the database that holds
                // this service's settings.
                var primaryDbForServiceKey = ConnectDbs.ServicePrimaryDbMap[service];
                var primaryDbConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, primaryDbForServiceKey).Item1;

                if (service == ServiceNamesEnum.SOTICONNECTLS)
                {
                    // The logging service gets hostaddress set to the cluster host name and goes
                    // to its own settings table, not the application configs table.
                    config.ConfigInDbOverrides["hostaddress"] = configurations.ClusterHostName;
                    SQLHelperSync.AddOrUpdateLoggingServiceSettings(primaryDbConnectionString, config.ConfigInDbOverrides);
                }
                else
                {
                    SQLHelperSync.AddOrUpdateApplicationConfigs(primaryDbConnectionString, config.ConfigInDbOverrides);
                }
            }
        }

        // Used to decide whether File Store settings must be read back from its database when File
        // Store is not in this install.
        var isFileStoreAlreadyInstalled = previouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTFSS);

        CopyFileStoreNetworkConfigToManagementServer(configurations, isFileStoreAlreadyInstalled);
        SaveFileStoreInstanceInformationInDb(configurations, certificateHelper, version);
    }

    /// <summary>
    /// Copies the File Store host and ports into the MS application configs. It returns early when
    /// MS and File Store are both not being installed, when the MS database does not exist, or when
    /// File Store is neither being installed nor already installed. Any missing or empty value
    /// throws.
    /// </summary>
    public static void CopyFileStoreNetworkConfigToManagementServer(InstallerConfigs installerConfigs, bool isFileStoreAlreadyInstalled)
    {
        Dictionary<string, string> fsConfigs;
        var isMsOrFsBeingInstalled = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;
        var fsServiceConfig = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
        var isFsBeingInstalled = fsServiceConfig.Install;
        if (!isMsOrFsBeingInstalled && !isFsBeingInstalled)
        {
            return;
        }

        if (!SQLHelperSync.DatabaseExists(InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "master").Item1, "DratavoConnectManagementServer"))
        {
            return;
        }

        // Maps each File Store setting name to the MS setting name it is copied into.
        var argToMsSettingKvp = new Dictionary<string, string>
        {
            { "HostName", "fileStoreBaseUrl" },
            { "PortHttps", "fileStorePortHttps" },
            { "PortHttp", "fileStorePortHttp" }
        };

        if (isFsBeingInstalled)
        {
            // Values from the current install take precedence; the File Store database is read
            // only when File Store is already installed but not part of this run.
            fsConfigs = fsServiceConfig.ConfigInDbOverrides;
        }
        else if (isFileStoreAlreadyInstalled)
        {
            var fileStoreConnectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectFileStoreService").Item1;
            fsConfigs = SQLHelperSync.GetApplicationConfigsFromDb(fileStoreConnectionString, argToMsSettingKvp.Keys.ToArray());
        }
        else
        {
            return;
        }

        // For example, HostName = host1 becomes fileStoreBaseUrl = host1. One missing value, such
        // as PortHttp, throws before anything is written.
        var msConfigsToSet = argToMsSettingKvp.Select(kvp =>
        {
            fsConfigs.TryGetValue(kvp.Key, out var networkLocationArgValue);
            Log.Information("File Store network location {ArgValue} = {SourceValue}", kvp.Value, networkLocationArgValue ?? "?");
            if (string.IsNullOrEmpty(networkLocationArgValue))
            {
                throw new Exception("File store network location is not defined properly");
            }
            return new KeyValuePair<string, string>(kvp.Value, networkLocationArgValue);
        }).ToDictionary();

        SQLHelperSync.AddOrUpdateApplicationConfigs(InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer").Item1, msConfigsToSet);
    }

    /// <summary>
    /// Upserts this File Store instance row in the File Store database. A null version never skips;
    /// only a non-null version below the fixed threshold does. It also returns when File Store is
    /// not being installed or has no overrides.
    /// </summary>
    public static void SaveFileStoreInstanceInformationInDb(InstallerConfigs installerConfigs, CertificateHelper certificateHelper, ProductVersion? version)
    {
        // Skip for old versions of FS to avoid possible exceptions
        if (version != null && version < new ProductVersion("2025.0.0"))
        {
            return;
        }

        var fsServiceConfig = installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
        if (!fsServiceConfig.Install || fsServiceConfig.ConfigInDbOverrides.Count == 0)
        {
            return;
        }

        var fileStoreConnectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectFileStoreService").Item1;
        // The component id, HostName and PortHttps must be present, and PortHttps must be numeric;
        // int.Parse throws otherwise. InstanceFqdn falls back to the cluster host name when the
        // instance host name is empty.
        var instanceInfo = new FileStoreServiceInstanceDto
        {
            ComponentId = fsServiceConfig.ConfigOverrides[ComponentIdSettingKey],
            Host = fsServiceConfig.ConfigInDbOverrides["HostName"],
            RootCertificateThumbprint = GetCertificateThumbprint(installerConfigs, certificateHelper, ServiceNamesEnum.SOTICONNECTFSS, "HttpRootCertificateThumbprint", CertificateType.root),
            HttpsCertificateThumbprint = GetCertificateThumbprint(installerConfigs, certificateHelper, ServiceNamesEnum.SOTICONNECTFSS, "HttpCertificateThumbprint", CertificateType.server),
            RemainingConfigUpdatesCount = 0,
            InstanceFqdn = !string.IsNullOrEmpty(installerConfigs.InstanceHostName) ? installerConfigs.InstanceHostName : installerConfigs.ClusterHostName,
            InstanceHttpsPort = int.Parse(fsServiceConfig.ConfigInDbOverrides["PortHttps"]),
        };
        SQLHelperSync.UpsertFsInstance(fileStoreConnectionString, instanceInfo);
    }

    /// <summary>
    /// Returns the thumbprint stored in the component's overrides under configKey. Otherwise it
    /// returns the thumbprint of the first generated certificate of the requested type, or null
    /// when the component has no generated certificates or none of that type.
    /// </summary>
    private static string GetCertificateThumbprint(InstallerConfigs installerConfigs, CertificateHelper certificateHelper, ServiceNamesEnum component, string configKey, CertificateType certificateType)
    {
        var configValue = installerConfigs.ServiceConfigs[component].ConfigInDbOverrides.GetValueOrDefault(configKey);
        if (configValue != null)
        {
            return configValue;
        }

        var certificates = certificateHelper.ComponentCertificates.GetValueOrDefault(component);

        if (certificates.IsNullOrEmpty())
        {
            return null;
        }

        return certificates!.FirstOrDefault(x => x.CertificateType == certificateType)?.Cert?.Thumbprint;
    }

    /// <summary>
    /// Treats both a fresh failover install and a cluster failover MS update as a failover
    /// installation.
    /// </summary>
    private bool IsFailoverInstallation()
        => configurations.SetupMethod == InstallMode.FailoverInstall || configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate;
}
