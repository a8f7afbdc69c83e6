/*
 * Saves component certificates to the databases, keeps product version records in the databases
 * and local settings folders in step, registers the front-end API client, starts installed Windows
 * services, and applies a failover configuration fetched from a remote source. The certificate
 * methods are static and get their helpers, configs and save delegate as parameters. The other
 * methods are instance methods that share the partial class's configurations, productVersion,
 * PAsList and installerEncryptor state. Every connection string here is resolved by service key
 * through InstallerExtras.GetConnectionStringFromConfig. Most steps run only when the matching
 * service is marked Install.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Compatibility;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Logging.Providers;
using Dratavo.IoT.Installer.Common.Actions;
using Dratavo.IoT.Installer.Common.Exceptions;
using Dratavo.IoT.Installer.Common.Models.DbModels;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Common.Services.Failover;
using Dratavo.IoT.ManagementServer.Client;
using Dratavo.IoT.ManagementServer.Client.ApiClient;
using Dratavo.IoT.ManagementServer.Contracts.ConfigToolData.Response;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.Installer.Common
{
    public partial class Installer
    {
        #region Services Certificates override methods


        /// <summary>
        /// Saves every file-store component certificate through the save delegate, protected with
        /// the encryptor's file-store data protector. If the helper has no certificate list for the
        /// file-store service, nothing is saved.
        /// </summary>
        public static async Task AddFsComponentCertsToDbAsync(InstallerConfigs installerConfigs,
            InstallerEncryptor installerEncryptor, CertificateHelper certificateHelper, SaveCertificateFromInstallerActionBase saveCertActionDelegate)
        {
            if (certificateHelper.ComponentCertificates.TryGetValue(ServiceNamesEnum.DRATAVOConnectFileStoreService,
                    out var componentCertificates))
            {
                var rootCert = certificateHelper.GetRootCertificate();
                var (connectionString, _) =
                    InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectFileStoreService");

                // A component-level Root certificate takes precedence over the system root
                // certificate when choosing the thumbprint that the other file-store certificates
                // link to.
                var fsPrivateRootCertificate =
                    componentCertificates
                        .FirstOrDefault(x => x.CertificateType == CertificateType.Root);
                // Falls back from the component root to the system root, then to an empty string,
                // so DetermineRootThumbprint always receives a non-null thumbprint.
                var fsRootCertificateThumbprint = fsPrivateRootCertificate?.Cert.Thumbprint ??
                                                  rootCert.Cert.Thumbprint ?? string.Empty;

                foreach (var componentCert in componentCertificates)
                {
                    Log.Debug("Adding Fs certificates to db: {CertName}", componentCert.Name);

                    // Builds a human-readable comment from the component type, protocol,
                    // certificate type and the component it connects to.
                    var comments = $"{Enum.GetName(typeof(ComponentType), ComponentType.FileStore)}  {componentCert.Protocol} {componentCert.CertificateType}  certificate {componentCert.ComponentConnectedTo}";
                    // Only the root thumbprint is stored; the issuer thumbprint returned for
                    // external certificates is discarded here.
                    var (rootCertificateThumbprint, _) =
                        DetermineRootThumbprint(componentCert, fsRootCertificateThumbprint);

                    await saveCertActionDelegate.SaveCertificateFromInstallerAsync(
                        connectionString,
                        componentCert.Cert, Enum.GetName(typeof(CertificateType), componentCert.CertificateType),
                        componentCert.Name,
                        componentCert.ClearPassword, comments, Enum.GetName(typeof(Protocol), componentCert.Protocol),
                        rootCertificateThumbprint,
                        installerEncryptor.DatabaseFsDataProtector);
                }
            }
        }

        /// <summary>
        /// Saves only the logging-service certificate of type Private, with the caller's protector
        /// and the system root thumbprint. Any other logging-service certificates are not written.
        /// </summary>
        public static async Task AddLsComponentCertsToDbAsync(InstallerConfigs installerConfigs,
            BaseDataProtector lsDataProtector, CertificateHelper certificateHelper, SaveCertificateFromInstallerActionBase saveCertActionDelegate)
        {
            if (certificateHelper.ComponentCertificates.TryGetValue(ServiceNamesEnum.DRATAVOConnectLoggingService,
                    out var componentCertificates))
            {
                var lsCertificateToBeEncryptedWithTek =
                    componentCertificates.FirstOrDefault(x => x.CertificateType == CertificateType.Private);

                // With no Private certificate there is nothing to store, so the method ends before
                // resolving a connection string.
                if (lsCertificateToBeEncryptedWithTek == null)
                {
                    return;
                }

                var (connectionString, _) =
                    InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectLoggingService");
                var rootCert = certificateHelper.GetRootCertificate();

                Log.Debug("Adding Ls certificates to db: {Name}", lsCertificateToBeEncryptedWithTek.Name);

                var comments = $"{Enum.GetName(typeof(ComponentType), ComponentType.LoggingService)}  {lsCertificateToBeEncryptedWithTek.Protocol} {lsCertificateToBeEncryptedWithTek.CertificateType}";
                await saveCertActionDelegate.SaveCertificateFromInstallerAsync(
                    connectionString,
                    lsCertificateToBeEncryptedWithTek.Cert,
                    Enum.GetName(typeof(CertificateType), lsCertificateToBeEncryptedWithTek.CertificateType),
                    lsCertificateToBeEncryptedWithTek.Name,
                    lsCertificateToBeEncryptedWithTek.ClearPassword,
                    comments,
                    Enum.GetName(typeof(Protocol), lsCertificateToBeEncryptedWithTek.Protocol),
                    rootCert.Cert.Thumbprint, lsDataProtector);
            }
        }

        /// <summary>
        /// Maps a component certificate to a (root, issuer) thumbprint pair. For example, an SSH
        /// certificate with thumbprint A yields (A, null). An internal TLS certificate with system
        /// root R yields (R, null). An external one yields (null, R).
        /// </summary>
        private static (string rootThumbprint, string issuerThumbprint) DetermineRootThumbprint(
            CertificateHelper.ComponentCertificate componentCert, string systemRootThumbprint)
        {
            if (componentCert == null)
            {
                return (null, null);
            }

            // SSH certificates have no chain to the system root, so the certificate acts as its
            // own root.
            if (componentCert.Protocol == Protocol.Ssh)
            {
                return (componentCert.Cert.Thumbprint, null);
            }

            if (!componentCert.IsExternal)
            {
                return (systemRootThumbprint, null);
            }

            // External certificates are not issued by the system root, so the system root is
            // reported as issuer only and the root slot is left null.
            return (null, systemRootThumbprint);
        }

        #endregion

        #region Banner helpers

        /// <summary>
        /// Reads the Connect version recorded in the management database into
        /// currentlyInstalledProductVersion. It is skipped when that service is not being
        /// installed.
        /// </summary>
        private void GetCurrentlyInstalledMsProductVersionFromDb()
        {
            if (!configurations.ServiceConfigs[ServiceNamesEnum.DRATAVOConnect].Install)
            {
                return;
            }

            try
            {
                var (connectionString, _) =
                    InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");

                var version = SQLHelperSync.QueryProductInformationVersion(connectionString);
                currentlyInstalledProductVersion = new ProductVersion(version);
                Log.Debug("Currently installed version of Connect is {ExistingProductVersion}", version);
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so currentlyInstalledProductVersion keeps its
                // previous value and the installation continues.
                Log.Error("Failed to get currently installed product information version from the database: {EMessage}",
                    e.Message);
            }
        }

        /// <summary>
        /// Writes the installer's version to the databases. The management server's instance
        /// cluster record is updated first, then the product information row, then the file-store
        /// version.
        /// </summary>
        private void UpdateProductInformation()
        {
            var newVersion = productVersion;

            if (configurations.ServiceConfigs[ServiceNamesEnum.DRATAVOConnect].Install)
            {
                var newGitHash = productGitHash;
                var clusterHostName = configurations.ClusterHostName;
                
                var (msConnectionString, _) =
                    InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
                // The component id, host and port identify this instance's row in the cluster
                // component table, which is updated before any product information row.
                var msComponentId = MsClusterizationHelpers.GetMsComponentId(configurations, false);
                var msHostName = configurations.InstanceHostName;
                var msPort = MsClusterizationHelpers.GetMsClusterPort(configurations.ServiceConfigs[ServiceNamesEnum.DRATAVOConnect]);
               
                Log.Debug("Updating instance info in db, componentId: {ComponentId} host: {Host} port: {Port} version: {NewVersion} ", msComponentId, msHostName, msPort, newVersion);
                SQLHelperSync.UpdateInstanceClusterComponent(msConnectionString, msComponentId, msHostName, msPort, newVersion);
                // In the cluster failover update only the FQDN is changed, and the early return
                // also skips the file-store version update below.
                if (configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate)
                {
                    UpdateMsFqdnOnFailoverInstallation();
                    return;
                }
                else
                {
                    // The "IfRequired" helper decides inside SQL whether the stored version, git
                    // hash and cluster host name need replacing.
                    SQLHelperSync.UpdateMsProductInformationVersionIfRequired(msConnectionString, newVersion, newGitHash, clusterHostName);
                }

            }

            if (configurations.ServiceConfigs[ServiceNamesEnum.DRATAVOConnectFileStoreService].Install)
            {
                Log.Debug("Updating File Store Product Version in db, new version: {NewVersion} ", newVersion);
                var (fsConnectionString, _) =
                    InstallerExtras.GetConnectionStringFromConfig(configurations,
                        "DratavoConnectFileStoreService");
                SQLHelperSync.UpdateFsProductInformationVersionIfRequired(fsConnectionString, newVersion);
            }
        }

        /// <summary>
        /// Replaces only the cluster host name in the management product information, leaving
        /// version and git hash untouched.
        /// </summary>
        private void UpdateMsFqdnOnFailoverInstallation()
        {
            var clusterHostName = configurations.ClusterHostName;
            var (connectionString, _) =
                InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
            Log.Information("Updating MS Product Information -> FQDN for scenario: {ClusterFailoverMsUpdate}",
                MsUpdateScenario.ClusterFailoverMsUpdate);
            SQLHelperSync.UpdateMsProductInformationFqdnOnly(connectionString, clusterHostName);
        }

        /// <summary>
        /// Writes the installer version to the shared store, then into the Settings folder of each
        /// installed service that appears in PAsList.
        /// </summary>
        private void StoreProductInformationLocally()
        {
            var logWrapper = Serilog.Log.ForContext<ProductVersionStore>().Wrap();
            var container = null as Dratavo.IoT.Common.HostAccess.FileContainer;
            var psStore = new ProductVersionStore(logWrapper, container);

            psStore.SetProductVersion(productVersion);

            foreach (var svcEntry in configurations.ServiceConfigs
                         .Where(kvp => kvp.Value.Install)
                         .ToDictionary(kvp => kvp.Key, kvp => kvp.Value))
            {
                if (PAsList.Contains(svcEntry.Key))
                {
                    // AppSettingsDestinationPath is passed as the component root; the helper
                    // appends "Settings" to it.
                    this.StoreProductInformationLocallyForComponent(svcEntry.Value.AppSettingsDestinationPath);
                }
            }
        }

        /// <summary>
        /// For example, a component path of C:\X gives C:\X\Settings as the folder that receives
        /// the version.
        /// </summary>
        private void StoreProductInformationLocallyForComponent(string component)
        {
            var settingsFolderPath = Path.Combine(component, "Settings");

            var logWrapper = Serilog.Log.ForContext<ProductVersionStore>().Wrap();
            var container = null as Dratavo.IoT.Common.HostAccess.FileContainer;
            var psStore = new ProductVersionStore(logWrapper, settingsFolderPath, container);

            psStore.SetProductVersionForComponent(this.productVersion, settingsFolderPath);
        }

        /// <summary>
        /// Copies the installer version to the shared store only after checking that each service
        /// found under the service-name prefix that GetConnectServices also uses reports the same
        /// version in its Settings folder.
        /// </summary>
        private async Task SyncProductInformationLocallyForAllPasAsync()
        {
            var logWrapper = Serilog.Log.ForContext<ProductVersionStore>().Wrap();

            // Check if all PA services have the new version installed
            foreach (var service in WMIServiceHelper.GetServiceInfo("SOTICONNECT"))
            {
                if (Enum.TryParse(service.ServiceName, out ServiceNamesEnum serviceName))
                {
                    // A parsed service name that is not in PAsList ends the whole method, so the
                    // shared version is not written.
                    if (!PAsList.Contains(serviceName))
                    {
                        return;
                    }

                    if (configurations.ServiceConfigs.TryGetValue(serviceName, out var serviceConfig))
                    {
                        try
                        {
                            var settingsFolderPath = Path.Combine(serviceConfig.AppSettingsDestinationPath, "Settings");
                            var psStoreDirectStore =
                                new ProductVersionStore(logWrapper, settingsFolderPath);
                            var currentVersion = psStoreDirectStore.GetProductVersionForPA();
                            // Uses an ordinal string comparison, so "1.2" and "1.2.0" count as
                            // different versions and block the shared write.
                            if (!string.Equals(productVersion, currentVersion))
                            {
                                Log.Debug("Found component {ServiceServiceName} is on different version {ComponentVersion}. Shared product version will not be updated.",service.ServiceName, currentVersion);
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An unreadable component version is treated like a mismatch: the
                            // shared version is left as it was.
                            Log.Warning("Fail to read product version of {ServiceServiceName}: {ExMessage}. Shared product version will not be updated.", service.ServiceName, ex.Message);
                            return;
                        }
                    }
                }
            }

            // All PAs are on same version - set ProgramData ProductVersion
            Log.Debug("All PAs of this installation are on same version, setting ProgramData ProductVersion = {ProductVersion}", this.productVersion);
            var sharedVersionStore = new ProductVersionStore(logWrapper);

            // Up to ten writes, 100 ms apart, about one second in all. After the tenth failure the
            // loop ends without rethrowing, so a locked shared file never fails the installation.
            var maxAttempts = 10;

            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    sharedVersionStore.SetProductVersionUnsafe(productVersion);
                    Log.Debug("Successfully set ProgramData ProductVersion = {ProductVersion}", productVersion);
                    break;
                }
                catch (Exception ex)
                {
                    Log.Debug("Unable to write shared product version, attempt {I}/{MaxAttempts}: {ExMessage}", attempt, maxAttempts, ex.Message);
                    await Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Registers the "Front End" API client in the management database and writes its client id
        /// as JSON to the front-end file under the install directory.
        /// </summary>
        private void AddOrFetchFrontEndClientID()
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.DRATAVOConnect].Install)
            {
                var (connectionString, _) =
                    InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
                // A fresh GUID is only a candidate; the value returned by AddOrFetchApiClient
                // replaces it, so the id written to the file is the one the database returned.
                var clientId = Guid.NewGuid().ToString();
                clientId =
                    SQLHelperSync.AddOrFetchApiClient(connectionString, "Front End", clientId,
                        null, isBuiltIn: false, initialFeLoginTimeoutInMin: configurations.InitialFeLoginTimeoutInMin);
                var filePath = Path.Combine(configurations.InstallDir, configurations.FrontEndClientIdRelativePath);
                // For example, the id abc becomes {"clientId":"abc"}.
                var fileContent = "{\"" + "clientId" + "\":\"" + clientId + "\"}";
                try
                {
                    File.WriteAllText(filePath, fileContent);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to write client id to frontend file");
                    // Rethrown after logging so that a front end without its client id file fails
                    // the installation instead of continuing.
                    throw;
                }
            }
        }

        /// <summary>
        /// Starts only the services whose exact service name appears in updatedServices. The first
        /// failure throws, and later services are left stopped.
        /// </summary>
        private void StartServicesSelectivelyUpdated(List<string> updatedServices)
        {
            var scs = GetConnectServices();

            // The logged count is the requested list size, not the number of matching services
            // actually found.
            Log.Debug("Starting {Count} services...", updatedServices.Count());

            foreach (var sc in scs)
            {
                if (updatedServices.Contains(sc.ServiceName))
                {
                    StatusUpdate($"Starting {sc.DisplayName}...", NotificationTypeId.Information);
                    var startResult = RobustServiceStarter.StartAndConfirm(sc);
                    if (!startResult.Success)
                    {
                        Log.Error("{ScDisplayName} could not be started", sc.DisplayName);
                        throw new Exception(startResult.FailMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Starts every service returned by GetConnectServices in enumeration order. A failed start
        /// throws with the starter's message, so services after it are not started.
        /// </summary>
        private void StartInstalledServices()
        {
            var scs = GetConnectServices();

            Log.Debug("Starting {Count} services...", scs.Count());
            
            foreach (var sc in scs)
            {
                StatusUpdate($"Starting {sc.DisplayName}...", NotificationTypeId.Information);
                var startResult = RobustServiceStarter.StartAndConfirm(sc);
                if (!startResult.Success)
                {
                    Log.Error("{ScDisplayName} could not be started", sc.DisplayName);
                    throw new Exception(startResult.FailMessage);
                }
            }
        }

        /// <summary>
        /// Filters all Windows services on the machine by a fixed service-name prefix; the query is
        /// re-run each time the result is enumerated.
        /// </summary>
        private IEnumerable<ServiceController> GetConnectServices()
        {
            return ServiceController.GetServices()
                .Where(ss => ss.ServiceName.StartsWith("SOTICONNECT"));
        }

        #endregion

        #region clusterization helper

        /// <summary>
        /// True only when the key contains both "listen" and "_port" (case-sensitive) and the value
        /// parses as an Int32. For example, "listen_port"="8443" gives true and 8443, while
        /// "listen_port"="x" gives false and 0.
        /// </summary>
        private bool IsAListenPort(KeyValuePair<string, string> kvp, out int port)
        {
            port = 0;
            if (kvp.Key.Contains("listen") && kvp.Key.Contains("_port") && Int32.TryParse(kvp.Value, out port))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Failover methods

        /// <summary>
        /// Fetches the system configuration from the failover source with the configured
        /// credentials, requiring it to validate against this installer's version, then applies it.
        /// </summary>
        private async Task LoadConfigFromFailoverConfigurationSourceAsync()
        {
            Log.Debug("Failover instance configuration loading");

            var baseUrl = configurations.FailoverConfigSourceBaseUrl;
            var userName = configurations.FailoverConfigSourceUserName;
            var password = configurations.FailoverConfigSourceUserPassword;
            var clientId = configurations.FailoverConfigSourceClientId;
            var clientSecret = configurations.FailoverConfigSourceClientSecret;

            var expectedVersion = productVersion;

            var configLoaderService = new FailoverConfigLoaderService(baseUrl, userName, password, clientId, clientSecret);
            var validationParams = new FailoverConfigValidationParams
            {
                ExpectedVersion = expectedVersion
            };

            var configWithValidationState = await configLoaderService.GetConfigAndValidateAsync(validationParams).ConfigureAwait(false);
            var configuration = configWithValidationState?.ConfigInformation?.SystemConfiguration;
            // Checked before the status, because a null result or a missing configuration would
            // otherwise make the status check throw.
            if (configuration is null)
            {
                throw new Exception($"Failover configuration is empty");
            }

            // Any status other than Allow, including a version mismatch found by the loader, stops
            // the installation with the loader's failure details.
            if (configWithValidationState.ResutStatus != FailoverConfigValidationResultStatus.Allow)
            {
                throw new Exception($"Failover configuration is not valid: {configWithValidationState.FailDetails}");
            }

            await ApplyConfigForFailoverInstanceAsync(configuration).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns the loaded configuration into installer settings in a fixed order. The root
        /// certificate is applied first, because the HTTPS certificate is validated against it. The
        /// SQL credentials are applied before the management connection string is built, and the
        /// KEK and encryption certificate before the encryptor is rebuilt.
        /// </summary>
        private async Task ApplyConfigForFailoverInstanceAsync(ConfigSystemView configuration)
        {
            Log.Debug("Apply loaded failover configuration");

            if (configuration?.Certificates == null || !configuration.Certificates.Any())
            {
                throw new Exception($"Certificates collection is empty");
            }

            // The Web-purpose certificate becomes the imported root, with no parent certificate to
            // validate against.
            var (rootCert, rootCertPassword) = 
                InstallerHelper.ValidateAndGetCert(configuration, ConfigCertificatePurposes.Web, null);
            
            configurations.ImportedRootCertificatePfx = rootCert;
            configurations.RootCertificatePassword = rootCertPassword;
            configurations.RootCertMode = RootCertificateMode.ImportExisting;

            var serviceConfigMs = configurations.ServiceConfigs[ServiceNamesEnum.DRATAVOConnect];

            CertificateImportAndBindInfo httpCertToImport;
            try
            {
                // The first entry must be the HTTPS certificate; a missing entry is logged and
                // rethrown.
                httpCertToImport = serviceConfigMs.CertificatesToImport[0];
            }
            catch (Exception e)
            {
                Log.Error(e, $"Can not find configuration for a required https certificate to import");
                throw;
            }

            // Only a certificate set to be requested from the active management server is
            // replaced; other modes keep their configured certificate.
            if (httpCertToImport.Mode == ServerCertificateMode.RequestFromActiveMs)
            {
                var httpsCertInfo = configuration.Certificates.FirstOrDefault(x =>
                    x.Purpose == ConfigCertificatePurposes.ApiAuth);
                
                if (httpsCertInfo?.LoadedFromStore == true)
                {
                    // A certificate that the active server loaded from a store is looked up in the
                    // local My store by thumbprint and bound by hash rather than imported.
                    var certHash = CertificateHelper.CheckStoreForValidCertByHash(httpsCertInfo.Thumbprint, StoreName.My, out _);
                    httpCertToImport.Mode = ServerCertificateMode.UsePreInstalled;
                    httpCertToImport.PreLoadedCertificate = null;
                    httpCertToImport.Password = null;
                    httpCertToImport.CertHash = certHash;
                }
                else
                {
                    // Otherwise the ApiAuth certificate from the configuration is validated
                    // against the root certificate and imported from its loaded bytes.
                    var (httpCert, httpCertPassword) =
                        InstallerHelper.ValidateAndGetCert(configuration, ConfigCertificatePurposes.ApiAuth, rootCert);
                    httpCertToImport.Mode = ServerCertificateMode.UsePreLoaded;
                    httpCertToImport.PreLoadedCertificate = httpCert;
                    httpCertToImport.Password = httpCertPassword;
                    httpCertToImport.CertHash = null;
                }
            }

            if (configuration?.Databases == null || !(configuration.Databases?.Any() ?? false))
            {
                throw new Exception($"Database configurations collection is empty");
            }

            var configDatabaseView = configuration.Databases.FirstOrDefault(x =>
                x.Purpose == ConfigDatabasePurposes.Credentials);
            if (configDatabaseView == null)
            {
                throw new Exception($"Database configuration with purpose = {ConfigDatabasePurposes.Credentials} is not present");
            }

            // These SQL fields are set before the management connection string below is built from
            // the same configurations object.
            this.configurations.SQLUsername = configDatabaseView.UserId;
            this.configurations.SQLPassword = configDatabaseView.UserPassword;
            this.configurations.SQLIntegratedSecurity = configDatabaseView.UseWindowsIntegratedSecurity;
            this.configurations.SQLServerHost = configDatabaseView.ServerHost;

            if (configuration?.EncryptionKeys == null || !(configuration.EncryptionKeys?.Any() ?? false))
            {
                throw new Exception($"Encryption keys collection is empty");
            }

            var kek = configuration.EncryptionKeys.FirstOrDefault(x => x.Purpose == ConfigEncryptionKeyPurposes.KEK);
            if (kek == null || string.IsNullOrEmpty(kek.Key))
            {
                throw new Exception($"Encryption key with purpose = {ConfigEncryptionKeyPurposes.KEK} is not present");
            }

            var encryptionCert = configuration.Certificates.FirstOrDefault(x =>
                x.Purpose == ConfigCertificatePurposes.EncryptDataAtRest)?.Value;
            if (string.IsNullOrEmpty(encryptionCert))
            {
                throw new Exception($"Encryption certificate is not present");
            }

            var (msConnectionString, _) =
                InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
            // The data encryption key is read from the database as stored, under the "MS_DEK"
            // name.
            var dek = SQLHelperSync.FetchSecuredDataEncryptionKey(msConnectionString, "MS_DEK");

            // Replaces any existing encryptor, so later steps use the cluster's KEK, encryption
            // certificate and DEK instead of ones generated locally.
            this.installerEncryptor = new InstallerEncryptor();
            await this.installerEncryptor.InitializeMsEncryptionByActiveMsDataAsync(serviceConfigMs, 
                savedClusterKek: kek.Key, encryptionCert: encryptionCert, savedClusterDek: dek).ConfigureAwait(false);
            
            Log.Information("Kek, Dek and Tek of InstallerEncryptor is updated");

            Log.Information("SQLDeleteOnUninstall is set to false for failover instance installation");
            // A failover instance shares its database with the active server, so uninstalling it
            // must not delete that database.
            configurations.SQLDeleteOnUninstall = false;
        }

        #endregion

        #region Product Version Validation


        /// <summary>
        /// Throws unless the version recorded as installed equals this installer's version exactly.
        /// A missing record shows as "?" in the message.
        /// </summary>
        private void ValidateInstalledProductVersion()
        {
            var existingVersion = VersionHelper.GetExistingVersionString(null);

            if (existingVersion != productVersion)
            {
                throw new Exception($"Version mismatch. Already installed version: {existingVersion ?? "?"}, installer version: {productVersion}");
            }
        }

        #endregion
    }
}
