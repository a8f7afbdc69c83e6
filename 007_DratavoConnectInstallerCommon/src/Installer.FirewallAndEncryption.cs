/*
 * Opens and closes firewall ports for the installed services, clears old certificates and SSL port
 * bindings on Windows, and sets up the encryption certificates and keys each component uses. It
 * then fills in app config values and encrypts sensitive settings. All steps read and change the
 * shared configurations.ServiceConfigs entries, mainly ConfigOverrides, ConfigInDbOverrides and
 * RSAKeySecured, so order matters. EncryptSensitiveConfigForServiceInServiceConfigs reads the
 * certificate setting key and RSAKeySecured that the certificate setup methods write, so those
 * setup methods must run first. The file store key path also shares state through
 * certificateHelper (DefineFileStoreKekInfo then GetCurrentFileStoreKekInfo) and
 * installerEncryptor.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Exceptions;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.FileStore;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models;
using System.Diagnostics;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using static Serilog.Debugging.SelfLog;
using static Dratavo.Connect.Installer.Common.CertificateHelper;
using static Dratavo.Connect.Installer.Common.InstallerExtras;

namespace Dratavo.Connect.Installer.Common
{


    public partial class Installer
    {
        /// <summary>
        /// Removes the firewall rules for the given services, upper-casing each name the same way
        /// UpdateFireWall upper-cases the keys it adds, so the names line up.
        /// </summary>
        private void CloseFireWall(List<string> serviceNames)
        {
            StatusUpdate("Removing Firewall Rules...", NotificationTypeId.Information);

            firewallService.RemoveRules(serviceNames.Select(x => x.ToUpper()).ToArray());
        }

        /// <summary>
        /// Collects a set of TCP ports and a set of UDP ports for each service, then passes both
        /// maps to firewallService.AddRules in one call. Ports come from certificate entries,
        /// listen-port overrides and a fixed set of service-specific rules. Later lookups index the
        /// maps by ServiceNamesEnum.ToString(), so they need ServiceConfig.ServiceName to equal the
        /// enum name.
        /// </summary>
        private void UpdateFireWall(IEnumerable<ServiceNamesEnum> availableServices)
        {
            StatusUpdate("Adding Firewall Rules...", NotificationTypeId.Information);


            // HashSet removes duplicate ports. If a certificate entry and an override both give
            // 443, the rule gets 443 once.
            Dictionary<string, HashSet<int>> portsListenedByComponentByComponentNameOnTcp = new();
            Dictionary<string, HashSet<int>> portsListenedByComponentByComponentNameOnUdp = new();

            foreach (ServiceNamesEnum component in availableServices)
            {
                ServiceConfig serviceConfig = configurations.ServiceConfigs[component];
                string serviceNameUpperCase = serviceConfig.ServiceName;
                // Dictionary.Add throws ArgumentException if two services share a ServiceName. The
                // indexer on the line above throws KeyNotFoundException if a service has no
                // config.
                portsListenedByComponentByComponentNameOnTcp.Add(serviceNameUpperCase, []);
                portsListenedByComponentByComponentNameOnUdp.Add(serviceNameUpperCase, []);
                
                if (serviceConfig.CertificatesToImport != null)
                foreach (var certToImport in serviceConfig.CertificatesToImport)
                {
                    // We add it regardless of whether the certificate mode makes it so that we actually bind the port
                    if (!string.IsNullOrEmpty(certToImport.Port))
                    {
                        // Null or empty ports are skipped, but a non-numeric port such as "abc"
                        // makes Convert.ToInt32 throw FormatException and stops the whole firewall
                        // update.
                        portsListenedByComponentByComponentNameOnTcp[serviceNameUpperCase].Add(Convert.ToInt32(certToImport.Port));
                    }
                }

                // Both the file overrides and the database overrides are scanned, and only entries
                // that IsAListenPort accepts add a port.
                foreach (var overrideConfigEntry in serviceConfig.ConfigOverrides.Concat(serviceConfig.ConfigInDbOverrides))
                {
                    if (IsAListenPort(overrideConfigEntry, out int listenPortFromOverrideConfig))
                    {
                        portsListenedByComponentByComponentNameOnTcp[serviceNameUpperCase].Add(listenPortFromOverrideConfig);
                    }
                }
            }
     
            // The management server always gets its default HTTPS port, whatever its overrides
            // say.
            if (availableServices.Contains(ServiceNamesEnum.SOTICONNECTMS))
            {
                portsListenedByComponentByComponentNameOnTcp[ServiceNamesEnum.SOTICONNECTMS.ToString()].Add(MsHttpsDefaultPort);
            }
            // The file store HTTPS and HTTP ports come from its database overrides. A missing key
            // leaves the string null, TryParse fails, and that port is skipped rather than
            // defaulted.
            if (availableServices.Contains(ServiceNamesEnum.SOTICONNECTFSS))
            {
                var fsConfigUpdate = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
                fsConfigUpdate.ConfigInDbOverrides.TryGetValue("PortHttps", out string portHttps);
                if (int.TryParse(portHttps, out int portHttpsInt))
                {
                    portsListenedByComponentByComponentNameOnTcp[ServiceNamesEnum.SOTICONNECTFSS.ToString()].Add(portHttpsInt);
                }

                fsConfigUpdate.ConfigInDbOverrides.TryGetValue("PortHttp", out string portHttp);
                if (int.TryParse(portHttp, out int portHttpInt))
                {
                    portsListenedByComponentByComponentNameOnTcp[ServiceNamesEnum.SOTICONNECTFSS.ToString()].Add(portHttpInt);
                }
            }
            // The SNMP trap port is the one port this method opens on UDP. An unparsable value
            // opens nothing.
            if (availableServices.Contains(ServiceNamesEnum.SOTICONNECTPASNMP) && int.TryParse(configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTPASNMP].SnmpTrapPort, out int snmpTrapPort))
            {
                portsListenedByComponentByComponentNameOnUdp[ServiceNamesEnum.SOTICONNECTPASNMP.ToString()].Add(snmpTrapPort);
            }
            if (availableServices.Contains(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
            {
                var gtsConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL];
                gtsConfig.ConfigOverrides.TryGetValue("Port", out string gtsPortStr);
                // A missing or non-numeric Port falls back to the simulator default. If the key
                // exists with a bad value such as "abc", it is also rewritten to the default so
                // the service listens on the port the firewall opens. If the key is absent, no
                // override is added.
                if (!int.TryParse(gtsPortStr, out int gtsPort))
                {
                    gtsPort = GenericThermalSimulatorDefaultPort;
                    if (gtsConfig.ConfigOverrides.ContainsKey("Port"))
                    {
                        gtsConfig.ConfigOverrides["Port"] = GenericThermalSimulatorDefaultPort.ToString();
                    }
                }
                portsListenedByComponentByComponentNameOnTcp[ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL.ToString()].Add(gtsPort);
            }
            // Same fallback and rewrite rule as the thermal simulator, using the MQTT simulator
            // default port.
            if (availableServices.Contains(ServiceNamesEnum.SOTICONNECTSIMMQTT))
            {
                var MQTTConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTT];
                MQTTConfig.ConfigOverrides.TryGetValue("Port", out string mqttPortStr);
                if (!int.TryParse(mqttPortStr, out int mqttPort))
                {
                    mqttPort = MQTTSimulatorDefaultPort;
                    if (MQTTConfig.ConfigOverrides.ContainsKey("Port"))
                    {
                        MQTTConfig.ConfigOverrides["Port"] = MQTTSimulatorDefaultPort.ToString();
                    }
                }
                portsListenedByComponentByComponentNameOnTcp[ServiceNamesEnum.SOTICONNECTSIMMQTT.ToString()].Add(mqttPort);
            }

            if (availableServices.Contains(ServiceNamesEnum.SOTICONNECTMS))
            {
                configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].ConfigOverrides.TryGetValue("whr_url", out string whrUrlConfigIfAny);
                if (Uri.TryCreate(whrUrlConfigIfAny ?? string.Empty, UriKind.Absolute, out Uri bindInfoUri))
                {
                    int port = bindInfoUri.IsDefaultPort ? 5551 : bindInfoUri.Port;

                    portsListenedByComponentByComponentNameOnTcp[ServiceNamesEnum.SOTICONNECTMS.ToString()].Add(port);
                }
            }

            // Every service in availableServices gets a key even with an empty port set. So this
            // early return happens only when availableServices is empty.
            if (!portsListenedByComponentByComponentNameOnTcp.Any() && !portsListenedByComponentByComponentNameOnUdp.Any())
            {
                Log.Debug("Firewall: no ports need opening");
                return;
            }

            // Keys are upper-cased to match CloseFireWall, and each port set becomes an array.
            firewallService.AddRules(portsListenedByComponentByComponentNameOnTcp.ToDictionary(kvp => kvp.Key.ToUpper(), kvp => kvp.Value.ToArray()),
                                     portsListenedByComponentByComponentNameOnUdp.ToDictionary(kvp => kvp.Key.ToUpper(), kvp => kvp.Value.ToArray()));
        }



        /// <summary>
        /// Windows only; on other systems nothing is removed. Works only on configs with Install
        /// set, deletes old certificates from the store first, and then deletes SSL port bindings.
        /// </summary>
        private void RemoveCertsFromStoreAndBindings()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            var configsForSelectedComponents = configurations.ServiceConfigs.Select(x => x.Value).Where(x => x.Install).ToArray();


            var selectedServiceNames = configsForSelectedComponents
                .Select(x => x.ServiceName)
                .ToArray();

            // Existing admin trust certificates are removed only when trust store clean-up is
            // enabled and the management server is among the selected services.
            bool removeExistingAdminTrustCerts = configurations.RootCertificateTrustStoreCleanUp && selectedServiceNames.Contains(ServiceNamesEnum.SOTICONNECTMS.ToString());

            string[] certificateHashesToKeepOnlyIfPresent = [];

            // On uninstall the keep list stays empty, so no certificate is spared. Otherwise,
            // hashes of certificates in UsePreInstalled mode are passed on so DeleteCertsFromStore
            // can leave them in place. Blank hashes are dropped and repeats are removed.
            if (configurations.SetupMethod != InstallMode.Uninstall)
            {
                certificateHashesToKeepOnlyIfPresent = configsForSelectedComponents.Where(x => x.CertificatesToImport != null)
                                                    .SelectMany(x => x.CertificatesToImport!)
                                                    .Where(x => x != null && x.Mode == ServerCertificateMode.UsePreInstalled)
                                                    .Select(x => x.CertHash)
                                                    .Where(x => !string.IsNullOrWhiteSpace(x))
                                                    .Distinct().ToArray();
            }

            StatusUpdate("Removing Previous Certificates...", NotificationTypeId.Information);
            // Runs before the binding clean-up below.
            certificateHelper.DeleteCertsFromStore(selectedServiceNames, removeExistingAdminTrustCerts, certificateHashesToKeepOnlyIfPresent);


            StatusUpdate("Removing Previous Port Bindings...", NotificationTypeId.Information);

            // Like the hash query above, this skips a null CertificatesToImport. A port
            // binding is deleted only when the certificate has a non-default mode and a port.
            configsForSelectedComponents.Where(x => x.CertificatesToImport != null)
                .SelectMany(x => x.CertificatesToImport!)
                .Where(x => x.Mode != default && !string.IsNullOrEmpty(x.Port))
                .ToList()
                .ForEach(x => CertificateHelper.DeleteSSLConfig(x.Port));
        }

        /// <summary>
        /// Visits every service config. Each call filters out components that are not installed,
        /// file stores, and the management server in failover.
        /// </summary>
        private void SetupComponentEncryptionCertificates(bool isFreshInstall, bool isFailoverCase)
        {
            StatusUpdate("Setting up encryption certificates for components...", NotificationTypeId.Information);

            foreach (var serviceConfigWithKey in configurations.ServiceConfigs)
            {
                var config = serviceConfigWithKey.Value;
                var serviceConfigKey = serviceConfigWithKey.Key;

                SetupComponentEncryptionCertificateForComponent(config, serviceConfigKey, isFreshInstall, isFailoverCase);

            }
        }

        /// <summary>
        /// Creates or reuses the encryption certificate for one component, then writes its secured
        /// key and certificate path into ConfigOverrides. An optional path override replaces the
        /// derived certificate location.
        /// </summary>
        private void SetupComponentEncryptionCertificateForComponent(ServiceConfig config, ServiceNamesEnum serviceConfigKey, bool isFreshInstall, bool isFailoverCase, string? encryptionCertFilePathOverride = null)
        {
            if (!config.Install || !config.UsesCertificateEncryption)
            {
                return;
            }

            if (serviceConfigKey == ServiceNamesEnum.SOTICONNECTFSS)
            {
                return; // do not create encryption certificates for File Stores anymore
            }

            // In case of DB change scenario, do not do this override for Management Server, as it needs access to the Secondary update f from the primary
            if (isFailoverCase && serviceConfigKey == ServiceNamesEnum.SOTICONNECTMS)
            {
                return;
            }

            Log.Information("Setting up component certificate encryption for {ServiceConfigKey}", serviceConfigKey);

            // Without an override, the path is built from the component's app settings folder and
            // the shared component certificate file name.
            string encryptionCertFilePath = encryptionCertFilePathOverride ?? Dratavo.Connect.Common.LocalSettings.Paths.GetCertificateFilePath(config.AppSettingsDestinationPath, ComponentCertEncryptionFileName);

            (X509Certificate2 encryptionCert, string encryptionCertPass) = (null!, null!);

            // A new certificate is made on a fresh install, when no secured key is stored, or when
            // the certificate file is missing. For example, an update with a stored key but a
            // deleted file gets a new certificate, and the new secured key replaces RSAKeySecured.
            if (isFreshInstall || string.IsNullOrWhiteSpace(config.RSAKeySecured) || !File.Exists(encryptionCertFilePath))
            {
                Log.Information("Generating new component certificate encryption for {ServiceConfigKey}", serviceConfigKey);

                (encryptionCert, encryptionCertPass) = certificateHelper.GenerateEncryptionCertForComponent(serviceConfigKey.ToString(), out string encryptionKeySecured, out byte[] encryptionKey, out string dataKeySecured, out byte[] dataKey);

                // The new certificate is exported to encryptionCertFilePath, protected with the
                // password returned together with it, through userInteractor under the label
                // "Export component certificate".
                userInteractor.RunLogicInteractWithUserIfRequired("Export component certificate",
                                                                  () => certificateHelper.ExportComponentCert(encryptionCert, encryptionCertFilePath, encryptionCertPass, false, false));

                if (serviceConfigKey == ServiceNamesEnum.SOTICONNECTMS)
                {
                    // Only the management server seeds installerEncryptor with the new encryption
                    // and data keys. Other components keep only the secured key in their config.
                    installerEncryptor.InitializeMsEncryptionByNewCertificate(encryptionKeySecured, encryptionKey, dataKeySecured, dataKey);
                }

                // Stored so a later run can take the reuse branch.
                config.RSAKeySecured = encryptionKeySecured;
            }
            else
            {
                Log.Information("Using existing component certificate encryption for {ServiceConfigKey}", serviceConfigKey);
            }

            // Both branches end here, so the two overrides are set whenever the method gets this
            // far. EncryptSensitiveConfigForServiceInServiceConfigs later reads the certificate
            // setting.
            config.ConfigOverrides[EncryptionKeySettingKey] = config.RSAKeySecured;
            config.ConfigOverrides[EncryptionCertificateSettingKey] = encryptionCertFilePath;
        }

        /// <summary>
        /// Sets up file store encryption around one shared key-encryption certificate (KEK), which
        /// wraps a data key (DEK). If the file store is not installed, it hands off to the
        /// management-server-only path. Otherwise it finds the installation case, gets or makes the
        /// KEK, writes a local copy, and then creates or recovers the DEK according to the case.
        /// </summary>
        private void SetupFileStoreCertificateEncryption(bool isFreshInstall)
        {
            var fsConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];

            if (!fsConfig.Install)
            {
                CreateFileStoreEncryptorForMsInstallation();
                return;
            }


            var migrationDetector = new FileStoreMigrationDetector(configurations);

            var fsMigrationInfo = migrationDetector.DetectFileStoreMigration(productVersion, isFreshInstall);

            var (fsKekCert, fsKekPass, fsKekSecured) = DownloadOrGenerateFsEncryptionSharedInfo(fsMigrationInfo.FsDbExists);

            // The KEK comes back from certificateHelper's current state rather than from the
            // values fetched or generated here.
            if (fsKekCert == null)
            {
                throw new Exception("Global instance of File store encryption certificate is not defined");
            }

            var certificateFileName = ComponentCertEncryptionFileName;
            // The local copy is written before the switch because the second-instance case opens
            // this file to decrypt the stored DEK.
            var certificateFilePath = CreateLocalCopyFsKekEncryptionCert(fsKekCert, fsKekPass, ComponentCertEncryptionFileName, fsConfig.AppSettingsDestinationPath);

            switch (fsMigrationInfo.FileStoreInstallationCaseId)
            {
                case FileStoreInstallationCaseId.FreshInstall:
                    // Fresh install: a new DEK is generated under the KEK. Unlike other
                    // components, the config stores only the certificate file name, not the full
                    // path.
                    certificateHelper.GenerateDekByEncryptionCertForComponent(fsKekCert, fsKekSecured, out var newDekSecured, out var newDek);

                    fsConfig.RSAKeySecured = fsKekSecured;
                    fsConfig.ConfigOverrides[EncryptionKeySettingKey] = fsKekSecured;
                    fsConfig.ConfigOverrides[EncryptionCertificateSettingKey] = certificateFileName;

                    installerEncryptor.InitializeDatabaseFsDataProtector(newDekSecured, newDek);
                    break;

                case FileStoreInstallationCaseId.SecondInstanceOrUpdateNoMigrations:
                    // Existing installation: the stored DEK is base64-decoded and decrypted with
                    // the KEK, using the secured KEK and the local certificate copy. A null
                    // DekSecured makes Convert.FromBase64String throw ArgumentNullException.
                    var encryptor = new NgAESDataProtector("encrypt config values and decrypt FS files", fsKekSecured, certificateFilePath, log: Log.Wrap());
                    var encryptedDataDek = Convert.FromBase64String(fsMigrationInfo.DekSecured!);
                    var dek = encryptor.Decrypt(encryptedDataDek);

                    fsConfig.RSAKeySecured = fsKekSecured;
                    fsConfig.ConfigOverrides[EncryptionKeySettingKey] = fsKekSecured;
                    fsConfig.ConfigOverrides[EncryptionCertificateSettingKey] = certificateFileName;

                    // installerEncryptor receives the same secured DEK that is already stored, so
                    // the existing DEK is kept.
                    installerEncryptor.InitializeDatabaseFsDataProtector(fsMigrationInfo.DekSecured!, dek);
                    break;

                case FileStoreInstallationCaseId.MigrationFrom23To24:
                    // This upgrade case is rejected outright.
                    throw new Exception("Can not Migrate from 2.3 to 2.4");

                default:
                    // Any other case stops the install. The message shows the installed version
                    // ("-" when none) and the new one.
                    throw new Exception($"Unknown File store installation case ({fsMigrationInfo.FileStoreInstallationCaseId}): installed version = {fsMigrationInfo.From?.ToString() ?? "-"}, new version = {fsMigrationInfo.To}");
            }
        }

        /// <summary>
        /// Recovers the file store DEK so installerEncryptor can use it when the management server
        /// is installed without the file store. The KEK and DEK are read from the file store
        /// database, and the KEK certificate is exported into the file store's certificate folder
        /// to build the decryptor.
        /// </summary>
        private void CreateFileStoreEncryptorForMsInstallation()
        {
            // Needed for the case when MS 2.4 is installed and FS is not, which does not have fsEncryptor created anywhere
            if (!previouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTFSS) || !configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                // Does nothing unless the file store was installed before and the management
                // server is being installed now.
                return;
            }

            // Passing true makes DownloadOrGenerateFsEncryptionSharedInfo look up the KEK in the
            // database first.
            var (fsKekCert, fsKekPass, fsKekSecured) = DownloadOrGenerateFsEncryptionSharedInfo(true);

            var fsConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
            var certificateFilePath = CreateLocalCopyFsKekEncryptionCert(fsKekCert, fsKekPass, ComponentCertEncryptionFileName, fsConfig.AppSettingsDestinationPath);
            var encryptor = new NgAESDataProtector("encrypt config values and decrypt FS files", fsKekSecured, certificateFilePath, log: Log.Wrap());

            // Reads the secured DEK stored under "FS_DEK" in the file store database. A null
            // result makes Convert.FromBase64String throw ArgumentNullException.
            var _dekSecured = SQLHelperSync.FetchSecuredDataEncryptionKey(GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService").Item1, "FS_DEK");
            var encryptedDataDek = Convert.FromBase64String(_dekSecured);
            var dek = encryptor.Decrypt(encryptedDataDek);

            installerEncryptor.InitializeDatabaseFsDataProtector(_dekSecured, dek);
        }

        /// <summary>
        /// Returns the file store KEK certificate, its password and its secured key. It loads them
        /// from the database when one exists and holds an FS_KEK; otherwise it generates a new KEK.
        /// Either way the result is registered with certificateHelper, and the return values are
        /// read back from there.
        /// </summary>
        private (X509Certificate2? fsKekCert, string? fsKekPass, string fsKekSecured) DownloadOrGenerateFsEncryptionSharedInfo(bool fsDbExists)
        {
            // Getting previously set shared cert if any
            X509Certificate2? fsKekCert = null;
            string? fsKekPass = null;
            try
            {
                // When fsDbExists is false, or no FS_KEK is stored, fsKekCert stays null and a new
                // KEK is generated below.
                if (fsDbExists)
                {
                    (string fsDbConnectionString, _) = GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService");
                    var fsKekSecured = SQLHelperSync.FetchSecuredDataEncryptionKey(fsDbConnectionString, "FS_KEK");

                    if (!string.IsNullOrEmpty(fsKekSecured))
                    {
                        // The certificate password is derived from the stored secured KEK. It is
                        // then used to load the certificate serialized in the
                        // "CacheConfigSerialized" app config.
                        fsKekPass = certificateHelper.BuildEncryptionCertPassword(fsKekSecured);
                        fsKekCert = FetchCertFromAppConfigs(fsDbConnectionString, "CacheConfigSerialized", fsKekPass);
                        // A KEK loaded from the database is registered with false, and a newly
                        // generated one is registered with true.
                        certificateHelper.DefineFileStoreKekInfo(fsKekCert, fsKekPass, fsKekSecured, false);
                    }
                }
            }
            catch
            {
                Log.Information("Failed to fetch from DB and to deserialize a File store service encryption certificate");
                // Any database or certificate loading error is logged and rethrown with its
                // original stack trace.
                throw;
            }

            // Sharing a new FS's KEK calculated at the very beginning
            if (fsKekCert == null)
            {
                (fsKekCert, fsKekPass) = certificateHelper.GenerateEncryptionCertForComponent(ServiceNamesEnum.SOTICONNECTMS.ToString(), out string newFsKekSecured, out _, out _, out _);
                // The new KEK is generated under the management server's service name, and the
                // extra encryption and data key outputs are discarded.
                certificateHelper.DefineFileStoreKekInfo(fsKekCert, fsKekPass, newFsKekSecured, true);
            }

            (fsKekCert, fsKekPass, string fsKekSecuredDecrypted) = certificateHelper.GetCurrentFileStoreKekInfo(out _);

            // Returns the values read back from certificateHelper, not the locals set above.
            return (fsKekCert, fsKekPass, fsKekSecuredDecrypted);
        }

        /// <returns>certificateFilePath</returns>
        private string CreateLocalCopyFsKekEncryptionCert(X509Certificate2 sharedCert, string? sharedCertPass, string encryptionCertificateFileName, string certificateDirectoryName)
        {
            // Creates the certificate folder if needed, then exports the certificate into it.
            // Export errors are rethrown with the target path and the original exception as the
            // inner one.
            var certificateDirectory = Dratavo.Connect.Common.LocalSettings.Paths.GetCertificateDirectoryPath(certificateDirectoryName);
            if (!Directory.Exists(certificateDirectory))
            {
                Directory.CreateDirectory(certificateDirectory);
            }

            var certificateFilePath = Path.Combine(certificateDirectory, encryptionCertificateFileName);

            try
            {
                certificateHelper.ExportComponentCert(sharedCert, certificateFilePath, sharedCertPass, false, false);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create a local copy (" + certificateFilePath + ") of a File store encryption certificate", ex);
            }

            return certificateFilePath;
        }




        /// <summary>
        /// Fills in config values that depend on install settings. It sets the file store database
        /// name, ensures each listed component has an ID, points the management server at the web
        /// root and tenant, and sets the database host address.
        /// </summary>
        private void SetValuesInAppConfigs()
        {
            // Set the File store database name
            var fileStoreConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
            if (fileStoreConfig.Install)
            {
                // This is the same database name that the key lookups above pass to
                // GetConnectionStringFromConfig.
                fileStoreConfig.ConfigOverrides["dbName"] = "DratavoConnectFileStoreService";
            }

            // Make sure the component ID is configured
            foreach (var serviceKey in new ServiceNamesEnum[]
            {
                ServiceNamesEnum.SOTICONNECTMS,
                ServiceNamesEnum.SOTICONNECTFSS,
                ServiceNamesEnum.SOTICONNECTMS,
                ServiceNamesEnum.SOTICONNECTSIMMQTT,
                ServiceNamesEnum.SOTICONNECTPAREST,
                ServiceNamesEnum.SOTICONNECTPASNMP,
                ServiceNamesEnum.SOTICONNECTMS
            })
            {
                // A new GUID is set only when the component is installed and has no ID yet.
                // Existing IDs survive reinstalls, and a service listed more than once keeps the
                // ID from its first pass.
                if (configurations.ServiceConfigs.TryGetValue(serviceKey, out var config) && config.Install && !config.ConfigOverrides.ContainsKey(ComponentIdSettingKey))
                {
                    config.ConfigOverrides[ComponentIdSettingKey] = Guid.NewGuid().ToString();
                }
            }

            // Update web root value (point to the new directory)
            // Update tenant_id from install vars (only if component intalled & tenantID defined + cluster/singleTenant flags do not request an empty tenantId)
            var msconfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
            if (msconfig.Install)
            {
                // The web root is rebuilt from InstallDir on every run, so a changed install
                // folder is picked up.
                msconfig.ConfigOverrides["webServerRoot"] = Dratavo.Connect.Common.LocalSettings.Paths.BuildPathWebServerRoot(configurations.InstallDir);

                // tenant_id is written only when a tenant ID is set and GetTenantIdRequired does
                // not return NOTREQUIRED.
                if (!string.IsNullOrEmpty(configurations.TenantId) && GetTenantIdRequired(configurations) != EnumTenantIdRequired.NOTREQUIRED)
                {
                    if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var brokerServiceConfig) && brokerServiceConfig.Install)
                        brokerServiceConfig.ConfigOverrides["tenant_id"] = configurations.TenantId;
                    if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var brokerServerConfig) && brokerServerConfig.Install)
                        brokerServerConfig.ConfigOverrides["tenant_id"] = configurations.TenantId;
                }
            }

            // Update database_host_address from install vars
            var msconfigHelper = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
            if (msconfigHelper.Install)
            {
                // Written to the database overrides, not the file overrides.
                msconfigHelper.ConfigInDbOverrides["hostaddress"] = configurations.ClusterHostName;
            }
        }

        /// <summary>
        /// Encrypt Sensitive Config through certificate for the services that have certificates - Also update own strings.
        /// </summary>
        private void SetSensitiveConfigInServiceConfigs()
        {
            // Each listed service gets the plain SQL password encrypted into dbPasswordSecured;
            // services that are not installed are skipped. Repeat entries encrypt the same plain
            // password again, and the last result stays.
            foreach (var serviceConfToEncrypt in new ServiceNamesEnum[]
            {
                ServiceNamesEnum.SOTICONNECTMS,
                ServiceNamesEnum.SOTICONNECTMS,
                ServiceNamesEnum.SOTICONNECTFSS,
                ServiceNamesEnum.SOTICONNECTMS
            }
            )
            {
                EncryptSensitiveConfigForServiceInServiceConfigs(serviceConfToEncrypt,
                                                                new Dictionary<string, string>() { ["dbPasswordSecured"] = configurations.SQLPassword });
            }

            // The current override values are read as plain text (a missing one becomes an empty
            // string) and replaced by their encrypted form. Running this a second time would
            // encrypt values that are already encrypted.
            if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTSIMMQTT, out var mqttSimConfig) && mqttSimConfig.Install)
            {
                EncryptSensitiveConfigForServiceInServiceConfigs(ServiceNamesEnum.SOTICONNECTSIMMQTT,
                    new Dictionary<string, string>
                    {
                        ["mqttServer.mqttPasswordSecured"] = mqttSimConfig.ConfigOverrides.GetValueOrDefault("mqttServer.mqttPasswordSecured", string.Empty),
                        ["mqttServer.mqttCertPasswordSecured"] = mqttSimConfig.ConfigOverrides.GetValueOrDefault("mqttServer.mqttCertPasswordSecured", string.Empty),
                        ["mqttServer.mqttCaCertPasswordSecured"] = mqttSimConfig.ConfigOverrides.GetValueOrDefault("mqttServer.mqttCaCertPasswordSecured", string.Empty)
                    });
            }

            // Same read-then-replace pattern for the thermal simulator password.
            if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL, out var genericThermalSimConfig) && genericThermalSimConfig.Install)
            {
                var configOverrides = genericThermalSimConfig.ConfigOverrides;
                EncryptSensitiveConfigForServiceInServiceConfigs(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL,
                    new Dictionary<string, string>
                    {
                        ["PasswordSecured"] = configOverrides.GetValueOrDefault("PasswordSecured", string.Empty)
                    });
            }
        }

        /// <summary>
        /// Replaces each given key in ConfigOverrides with the value encrypted using the service's
        /// certificate and RSAKeySecured. Services that are not installed are skipped. An installed
        /// service without certificate encryption throws. Without a path override, the certificate
        /// setting key must already be in ConfigOverrides, or a KeyNotFoundException is thrown. So
        /// certificate setup must run first.
        /// </summary>
        private void EncryptSensitiveConfigForServiceInServiceConfigs(ServiceNamesEnum serviceConfToUpdate, Dictionary<string, string> configsToEncrypt, string? encryptionCertFilePathOverride = null)
        {
            var serviceConfig = configurations.ServiceConfigs[serviceConfToUpdate];

            if (!serviceConfig.Install)
            {
                return;
            }

            if (serviceConfig.UsesCertificateEncryption)
            {
                var encryptionCertFilePath = encryptionCertFilePathOverride
                                             ?? Dratavo.Connect.Common.LocalSettings.Paths.GetCertificateFilePath(serviceConfig.AppSettingsDestinationPath, serviceConfig.ConfigOverrides[EncryptionCertificateSettingKey]);

                // One utility instance, built from the secured key and the certificate file,
                // encrypts all values for this service.
                var encryptionUtility = new ConfigEncryptionUtility(serviceConfig.RSAKeySecured!, encryptionCertFilePath);

                foreach (var (key, value) in configsToEncrypt)
                {
                    serviceConfig.ConfigOverrides[key] = encryptionUtility.EncryptConfigValue(value);
                }
            }
            else
            {
                throw new Exception($"{serviceConfig} does not use Certificate Encryption");
            }
        }
    }
}
