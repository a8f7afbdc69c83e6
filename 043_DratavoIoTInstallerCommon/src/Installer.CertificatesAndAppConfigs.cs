/*
 * Prepares certificates, encryption keys and per-service configuration values while the product is
 * installed, and then writes those values into each service's settings files. For the File Store,
 * a shared key-encryption certificate is read from the File Store database or newly generated,
 * copied to a local file, and used to obtain the data encryption key, which is cached in
 * installerEncryptor. The other methods fill the ConfigOverrides and ConfigInDbOverrides
 * dictionaries on each ServiceConfig held by configurations. ModifyAppConfigs later writes
 * ConfigOverrides into the settings files, and RemoveKeysFromAppConfigs prunes keys from them.
 * Because of this, the methods that fill the dictionaries must run before ModifyAppConfigs.
 * SetDatabasePasswordForServiceInServiceConfigs also needs the File Store certificate settings
 * that SetupFileStoreCertificateEncryption writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;

using Serilog;

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.FileStore;
using Dratavo.IoT.Installer.Common.UserInteraction;
using Dratavo.IoT.LoggingService.Models;

namespace Dratavo.IoT.Installer.Common
{
    public partial class Installer
    {
        /// <summary>
        /// Resolves the File Store key-encryption certificate and data encryption key for this
        /// install. The result is recorded in the File Store ServiceConfig and in
        /// installerEncryptor. isFreshInstall is only passed on to the migration detector, which
        /// decides the installation case.
        /// </summary>
        private void SetupFileStoreCertificateEncryption(bool isFreshInstall)
        {
            var fsServiceConf = configurations.ServiceConfigs[ServiceNamesEnum.FileStore];

            // When File Store is not being installed, the only work left is the Management Service
            // stand-alone case, and that method returns early when it does not apply.
            if (!fsServiceConf.Install)
            {
                CreateFileStoreEncryptorForMsInstallation();
                return;
            }

            var detector = new FileStoreMigrationDetector(configurations);

            // The detector reports whether the File Store database already exists, which
            // installation case applies, the installed and new versions, and any stored secured
            // DEK.
            FileStoreMigrationInfo fsMigrationInfo = detector.DetectFileStoreMigration(productVersion, isFreshInstall);
            // An existing File Store database makes the helper look for a stored FS_KEK first;
            // without one a new certificate is generated.
            var fsKekSharedInfo = DownloadOrGenerateFsEncryptionSharedInfo(fsMigrationInfo.FsDbExists);
            // The helper returns whatever certificateHelper currently holds, so a null certificate
            // here means neither the database lookup nor generation defined one.
            if (fsKekSharedInfo.cert == null)
            {
                throw new Exception("Global instance of File store encryption certificate is not defined");
            }

            // Create File store encryption private key file copy in the Local storage folder (always exists in new local storage folder)
            var encryptionCertificateFileName = ComponentCertEncryptionFileName;
            // The local copy is written before the case switch because the update case needs the
            // private key file path to build its data protector.
            string privateKeyFilePath = CreateLocalCopyFsKekEncryptionCert(fsKekSharedInfo.cert, fsKekSharedInfo.certPass,
                ComponentCertEncryptionFileName,
                fsServiceConf.AppSettingsDestinationPath);

            // Only the fresh-install and second-instance-or-update cases complete; the 2.3-to-2.4
            // migration and any unknown case throw after the local certificate copy has been
            // written.
            switch (fsMigrationInfo.FileStoreInstallationCaseId)
            {
                case FileStoreInstallationCaseId.FreshInstall:
                    {
                        // A new DEK is created and protected with the shared certificate, yielding
                        // both the secured form for storage and the clear form for immediate use.
                        certificateHelper.GenerateDekByEncryptionCertForComponent(fsKekSharedInfo.cert, fsKekSharedInfo.certPassSecured, out var generatedDekSecured,
                            out var generatedDekClear);

                        // Update config data
                        fsServiceConf.RSAKeySecured = fsKekSharedInfo.certPassSecured;
                        // These overrides end up in the File Store settings file, so the service
                        // can find its encryption certificate file and the secured password for
                        // it.
                        fsServiceConf.ConfigOverrides[EncryptionKeySettingKey] = fsKekSharedInfo.certPassSecured;
                        fsServiceConf.ConfigOverrides[EncryptionCertificateSettingKey] = encryptionCertificateFileName;

                        // Cache the clear ref key in the installer encryptor for use with config services
                        installerEncryptor.InitializeDatabaseFsDataProtector(
                            generatedDekSecured,
                            generatedDekClear);
                        break;
                    }

                // An existing File Store already has a DEK, so it is recovered by decrypting the
                // stored value rather than generating a new one.
                case FileStoreInstallationCaseId.SecondInstanceOrUpdateNoMigrations:
                    {
                        // The protector is built from the local private key file written above,
                        // together with the secured certificate password.
                        var dataProtectorBasedOnPrivateKeyFile
                            = new NgAESDataProtector("encrypt config values and decrypt FS files", fsKekSharedInfo.certPassSecured, privateKeyFilePath, Log.Wrap());

                        // DekSecured is expected as Base64; a malformed string makes
                        // Convert.FromBase64String throw a FormatException and stops the install.
                        var encryptedDek = Convert.FromBase64String(fsMigrationInfo.DekSecured);
                        var dek = dataProtectorBasedOnPrivateKeyFile.Decrypt(encryptedDek);

                        // The same three settings as in the fresh-install case are written, so
                        // both cases leave the ServiceConfig in the same shape.
                        fsServiceConf.RSAKeySecured = fsKekSharedInfo.certPassSecured;
                        fsServiceConf.ConfigOverrides[EncryptionKeySettingKey] = fsKekSharedInfo.certPassSecured;
                        fsServiceConf.ConfigOverrides[EncryptionCertificateSettingKey] = encryptionCertificateFileName;

                        // The already-stored secured DEK is cached unchanged next to its decrypted
                        // form, keeping the database value and the installer's copy in agreement.
                        installerEncryptor.InitializeDatabaseFsDataProtector(
                            fsMigrationInfo.DekSecured,
                            dek);
                        break;
                    }
                // This upgrade path is refused outright, stopping the installation.
                case FileStoreInstallationCaseId.MigrationFrom23To24:
                    {
                        throw new Exception("Can not Migrate from 2.3 to 2.4");
                    }
                default:
                    // From is nullable, so a missing installed version is printed as "-" in the
                    // message.
                    throw new Exception($"Unknown File store installation case ({fsMigrationInfo.FileStoreInstallationCaseId}): installed version = {fsMigrationInfo.From?.ToString() ?? "-"}, new version = {fsMigrationInfo.To}");
            }
        }

        /// <summary>
        /// Restores File Store encryption state when the Management Service is installed on its own
        /// while File Store is already present. Without it, installerEncryptor would hold no File
        /// Store DEK in that scenario.
        /// </summary>
        private void CreateFileStoreEncryptorForMsInstallation()
        {
            // It's needed in the case when SF is already installed, but MS is not, and we are in
            // the process of installing MS stand-alone

            if (!previouslyInstalledComponents.Contains(ServiceNamesEnum.FileStore)
                || !configurations.ServiceConfigs[ServiceNamesEnum.ManagementService].Install)
            {
                // Nothing to do unless File Store was installed before and the Management Service
                // is being installed now.
                return;
            }

            // Install FS shared certificates (So that MS can use them later)
            var fsKekSharedInfo = DownloadOrGenerateFsEncryptionSharedInfo(true);
            var cert = fsKekSharedInfo.cert;
            var certPass = fsKekSharedInfo.certPass;
            var certPassSecured = fsKekSharedInfo.certPassSecured;

            // Create FS Encryption Cert local file
            var fsServiceConf = configurations.ServiceConfigs[ServiceNamesEnum.FileStore];
            // The local certificate copy is written first because the data protector below reads
            // the private key from that file path.
            var privateKeyFilePath = CreateLocalCopyFsKekEncryptionCert(cert, certPass,
                ComponentCertEncryptionFileName,
                fsServiceConf.AppSettingsDestinationPath);

            // Get FS DB Initialized DEK from the FS DB
            var dataProtector = new NgAESDataProtector("encrypt config values and decrypt FS files", certPassSecured, privateKeyFilePath, Log.Wrap());
            // The same File Store connection string name is used here as in
            // DownloadOrGenerateFsEncryptionSharedInfo.
            var fsConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations,
                "DratavoConnectFileStoreService");
            // FS_DEK holds the data encryption key as stored by the File Store, encrypted with the
            // shared certificate and Base64 encoded.
            var fsDekSecured = SQLHelperSync.FetchSecuredDataEncryptionKey(fsConnectionString.connectionString, "FS_DEK");
            var fsdekSecuredBytes = Convert.FromBase64String(fsDekSecured);

            // Decryption uses the certificate file just written, so the certificate and the stored
            // DEK must belong together or this call fails.
            var plainText = dataProtector.Decrypt(fsdekSecuredBytes);

            installerEncryptor.InitializeDatabaseFsDataProtector(
                fsDekSecured,
                plainText);
        }

        /// <summary>
        /// Returns the shared File Store certificate, its clear password and its secured password.
        /// The tuple comes from certificateHelper's current File Store KEK state rather than from
        /// the locals, so each path must first call DefineFileStoreKekInfo.
        /// </summary>
        private (X509Certificate2 cert, string certPass, string certPassSecured)
            DownloadOrGenerateFsEncryptionSharedInfo(bool fsDbExists)
        {
            X509Certificate2 cert = null;
            string password = null;
            try
            {
                // Only an existing File Store database can hold a stored FS_KEK; otherwise the
                // method goes straight to generation.
                if (fsDbExists)
                {
                    var connectionString = InstallerExtras.GetConnectionStringFromConfig(configurations,
                        "DratavoConnectFileStoreService").connectionString;

                    // FS_KEK is the secured secret from which the certificate password is rebuilt.
                    var privateKeyEncryptedSecret = SQLHelperSync.FetchSecuredDataEncryptionKey(connectionString, "FS_KEK");

                    // A null or empty secret leaves cert null, which falls through to generating a
                    // new certificate below.
                    if (!string.IsNullOrEmpty(privateKeyEncryptedSecret))
                    {
                        // Get FS encryption certificate
                        password = certificateHelper.BuildEncryptionCertPassword(privateKeyEncryptedSecret);
                        // The certificate is loaded from the CacheConfigSerialized app-config
                        // entry, opened with the password derived just above.
                        cert = FetchCertFromAppConfigs(connectionString, "CacheConfigSerialized", password);
                        certificateHelper.DefineFileStoreKekInfo(cert, password, privateKeyEncryptedSecret);
                    }
                }
            }
            catch
            {
                // Failures are logged and then rethrown with their original stack, so a broken
                // stored certificate stops the install rather than silently generating a
                // replacement.
                Log.Information("Failed to fetch from DB and to deserialize a File store service encryption certificate");
                throw;
            }

            // Reached when there was no database, no stored secret, or the lookup returned no
            // certificate.
            if (cert == null)
            {
                // The new certificate is generated under the Management Service component name,
                // although it becomes the File Store KEK.
                var component = ServiceNamesEnum.ManagementService;
                (cert, password) = certificateHelper.GenerateEncryptionCertForComponent(component.ToString(), out var certPassSecured, out _, out _, out _);
                certificateHelper.DefineFileStoreKekInfo(cert, password, certPassSecured, true);
            }

            // Reads back the values just defined, or the ones defined from the database, in the
            // cert, certPass and certPassSecured shape the callers expect.
            return certificateHelper.GetCurrentFileStoreKekInfo(out _);
        }

        /// <summary>
        /// Writes the shared certificate with its private key to the component's certificate
        /// directory, replacing any existing file, and returns the full file path. Example: a
        /// directory from Paths.GetCertificateDirectoryPath for the File Store destination,
        /// combined with ComponentCertEncryptionFileName, gives the returned path.
        /// </summary>
        private string CreateLocalCopyFsKekEncryptionCert(X509Certificate2 sharedCert, string sharedCertPass,
            string encryptionCertificateFileName,
            string certificateDirectoryName)
        {
            // Get all certificates from ProgramData
            string localCertificateDirectoryPath = Paths.GetCertificateDirectoryPath(certificateDirectoryName);

            // Make sure directory exists
            if (!Directory.Exists(localCertificateDirectoryPath))
            {
                // The directory is created on first install so the export below has somewhere to
                // write.
                Directory.CreateDirectory(localCertificateDirectoryPath);
            }

            // Add/Update Local copy
            var encCertPath = Path.Combine(localCertificateDirectoryPath, encryptionCertificateFileName);
            try
            {
                // export: false is passed through to the helper as given, with the shared
                // certificate password protecting the written file.
                certificateHelper.ExportComponentCert(sharedCert, encCertPath, sharedCertPass,
                    export: false);
            }
            catch (Exception exception)
            {
                // The original exception is kept as the inner exception, and the message names the
                // target path.
                throw new Exception("Failed to create a local copy (" + encCertPath + ") of a File store encryption certificate", exception);
            }

            // Return full path to the copy of the Export
            return encCertPath;
        }

        /// <summary>
        /// Sets few values in AppConfigs.
        /// We calling it in Configure and Migration Sequence.
        /// </summary>
        private void SetValuesInAppConfigs()
        {
            // Fills configuration values that do not depend on certificates: the File Store
            // database name, per-component IDs, Management Service paths, tenant overrides and the
            // notification host address.
            var fileStoreService = configurations.ServiceConfigs[ServiceNamesEnum.FileStore];
            if (fileStoreService.Install)
            {
                // The database name override is set only for an installed File Store.
                fileStoreService.ConfigOverrides["dbName"] = "DratavoConnectFileStoreService";
            }

            // Setup Component IDs
            var idComponents = new[]
            {
                ServiceNamesEnum.NotificationService,
                ServiceNamesEnum.FileStore,
                ServiceNamesEnum.WSPA,
                ServiceNamesEnum.MqttPA,
                ServiceNamesEnum.MQTTTelemetryPA,
                ServiceNamesEnum.CoapPA,
                ServiceNamesEnum.DeviceConsole
            };

            // An ID is assigned only when the component is present, installed and has no ID yet,
            // so running this again keeps existing IDs. TryGetValue lets a missing entry be
            // skipped rather than throw.
            foreach (var id in idComponents)
            {
                if (configurations.ServiceConfigs.TryGetValue(id, out var compConfig) &&
                    compConfig.Install &&
                    !compConfig.ConfigOverrides.ContainsKey(ComponentIdSettingKey))
                {
                    compConfig.ConfigOverrides[ComponentIdSettingKey] = Guid.NewGuid().ToString();
                }
            }

            // The tenant overrides are nested under the Management Service install flag, so they
            // are skipped when the Management Service is not installed, even if WebAccess or CIG
            // are.
            ServiceConfig msServiceConfig = configurations.ServiceConfigs[ServiceNamesEnum.ManagementService];
            if (msServiceConfig.Install)
            {
                msServiceConfig.ConfigOverrides["webServerRoot"] = Paths.BuildPathWebServerRoot(configurations.InstallDir);
                // An empty TenantId leaves the default tenant untouched.
                if (!string.IsNullOrEmpty(configurations.TenantId))
                {
                    var isRequired = InstallerExtras.GetTenantIdRequired(configurations);
                    // Any tenant requirement other than NOTREQUIRED causes the custom tenant to be
                    // written.
                    if (isRequired != InstallerExtras.EnumTenantIdRequired.NOTREQUIRED)
                    {
                        // These Tenant key/values will allow us to change the default DRATAVO Connect Tenant Id to a custom Tenant Id.
                        if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.WebAccess, out var waConfig) && waConfig.Install)
                        {
                            waConfig.ConfigOverrides["tenant_id"] = configurations.TenantId;
                        }

                        if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.CIG, out var cigConfig) && cigConfig.Install)
                        {
                            cigConfig.ConfigOverrides["tenant_id"] = configurations.TenantId;
                        }
                    }
                }
            }

            var notificationServiceConfig = configurations.ServiceConfigs[ServiceNamesEnum.NotificationService];
            if (notificationServiceConfig.Install)
            {
                // The host address goes into ConfigInDbOverrides, the values stored in the
                // database, rather than into the settings file.
                notificationServiceConfig.ConfigInDbOverrides["hostaddress"] = configurations.ClusterHostName;
            }
        }

        /// <summary>
        /// Encrypts the SQL password into the settings of the Management Service, Notification
        /// Service, File Store and Logging Service. Services that are not installed are skipped
        /// inside the called method.
        /// </summary>
        private void SetDatabasePasswordInServiceConfigs()
        {
            var serviceConfsToUpdate = new[]
            {
                ServiceNamesEnum.ManagementService,
                ServiceNamesEnum.NotificationService,
                ServiceNamesEnum.FileStore,
                ServiceNamesEnum.LoggingService
            };

            foreach (ServiceNamesEnum serviceConfToUpdate in serviceConfsToUpdate)
            {
                SetDatabasePasswordForServiceInServiceConfigs(serviceConfToUpdate);
            }
        }

        /// <summary>
        /// Stores configurations.SQLPassword, encrypted, as dbPasswordSecured for one installed
        /// service. Without an override, the certificate file name is read from
        /// ConfigOverrides[EncryptionCertificateSettingKey], so that entry and RSAKeySecured must
        /// already be set, as SetupFileStoreCertificateEncryption does for the File Store.
        /// </summary>
        private void SetDatabasePasswordForServiceInServiceConfigs(ServiceNamesEnum serviceConfToUpdate, string encryptionCertFilePathOverride = null)
        {
            var serviceCfg = configurations.ServiceConfigs[serviceConfToUpdate];
            if (!serviceCfg.Install)
            {
                return;
            }

            NgAESDataProtector appConfigsDataProtector;
            // Certificate encryption is the only supported scheme; any installed service without
            // it stops the install.
            if (serviceCfg.UsesCertificateEncryption)
            {
                var encryptionCertFullFilePath
                    = encryptionCertFilePathOverride
                    ?? Paths.GetCertificateFilePath(serviceCfg.AppSettingsDestinationPath, serviceCfg.ConfigOverrides[EncryptionCertificateSettingKey]);

                // The protector combines the service's secured RSA key with the certificate file
                // on disk to encrypt the password.
                appConfigsDataProtector = new NgAESDataProtector(
                    "encrypt config values", serviceCfg.RSAKeySecured, encryptionCertFullFilePath, Log.Wrap());
            }
            else
            {
                throw new Exception($"{serviceCfg} does not use Certificate Encryption");
            }

            // The encrypted value is a string, so it can be written straight into the settings
            // overrides.
            serviceCfg.ConfigOverrides["dbPasswordSecured"] = appConfigsDataProtector.Encrypt(configurations.SQLPassword);
        }

        /// <summary>
        /// Sets up the root certificate according to RootCertMode, adds it to the root store, then
        /// generates and exports component certificates for each installed service. The
        /// certificate-related settings are recorded in that service's overrides. version, when
        /// given, chooses how the root CA file is exported for the remaining services.
        /// </summary>
        private void ConfigureCertificatesAndPorts(ProductVersion? version = null)
        {
            var statusMessage = configurations.SetupMethod == InstallMode.RestoreBackup
                ? "Restoring Certificates...."
                : "Generating Certificates...";
            StatusUpdate(statusMessage, NotificationTypeId.Information);

            Log.Debug("Root certificate mode: {ConfigurationsRootCertMode}", configurations.RootCertMode);

            // The four modes are mutually exclusive. If RootCertMode matches none of them, no root
            // is imported or generated here, but AddRootCertToRootStore still runs.
            if (configurations.RootCertMode == RootCertificateMode.ImportExisting)
            {
                Log.Debug("Root certificate has been provided by user.");

                ImportRootCertificate();
            }
            else if (configurations.RootCertMode == RootCertificateMode.UseExistingInDb)
            {
                Log.Debug("Use root certificate already present in DB.");

                ImportRootCertificate(useExistingInDb: true);
            }
            else if (configurations.RootCertMode == RootCertificateMode.GenerateNew)
            {
                Log.Debug("Root certificate will be generated (no export).");

                // Generate a Password first
                configurations.RootCertificatePassword = ConnectRootCertificateDefaults.GeneratePassword();
                // The generated password is stored in configurations before generating, so later
                // exports can use it.
                certificateHelper.GenerateRoot(configurations.RootCertificatePassword);
            }
            else if (configurations.RootCertMode == RootCertificateMode.GenerateNewAndExport)
            {
                Log.Debug("Root certificate will be generated (and exported).");

                // Unlike GenerateNew, this mode keeps the RootCertificatePassword already present
                // in configurations and writes the root to RootCertificateFilePath.
                certificateHelper.GenerateRoot(configurations.RootCertificatePassword);
                certificateHelper.ExportRoot(configurations.RootCertificateFilePath, configurations.RootCertificatePassword);
            }

            // Runs after every mode, so whichever root is now held by the helper is registered
            // before component certificates are made.
            certificateHelper.AddRootCertToRootStore();

            // Services in this set still get their CertificatesToImport processed below, but they
            // skip component certificate export and the encryption-key check.
            var servicesThatDontUseCerts = new HashSet<ServiceNamesEnum>()
            {
                ServiceNamesEnum.FileStore,
                ServiceNamesEnum.WebAccess,
                ServiceNamesEnum.CIG,
                ServiceNamesEnum.ManagementWeb,
                ServiceNamesEnum.MqttBroker,
                ServiceNamesEnum.RedisCache,
                ServiceNamesEnum.LoggingService,
                ServiceNamesEnum.Bootstrapper
            };

            foreach (var serviceConf in configurations.ServiceConfigs)
            {
                // Services that are not installed get no certificates at all.
                if (!serviceConf.Value.Install)
                {
                    continue;
                }

                // Build all the needed names
                var relevantDataDictionaryToUpdate = serviceConf.Key switch
                {
                    ServiceNamesEnum.ManagementService => serviceConf.Value.ConfigInDbOverrides,
                    ServiceNamesEnum.NotificationService => serviceConf.Value.ConfigInDbOverrides,
                    ServiceNamesEnum.FileStore => serviceConf.Value.ConfigInDbOverrides,
                    _ => serviceConf.Value.ConfigOverrides,
                };
                // The subject CN and alternate names may come from the chosen dictionary, which is
                // the database overrides for the Management Service, Notification Service and File
                // Store, and the file overrides for every other service.
                var subjectAlternativeName = CertificateHelper.BuildCertSubjectNames(serviceConf.Key,
                    relevantDataDictionaryToUpdate, configurations.ClusterHostName);

                // A failover node joining an existing cluster uses the certificates created by the primary host.
                if (!(serviceConf.Key == ServiceNamesEnum.ManagementService && IsFailoverInstallOrUpdate(configurations.SetupMethod) && !configurations.FailoverConfigInstallAsMigration))
                {
                    // Each import-and-bind entry generates its certificate and records its
                    // settings into the same dictionary chosen above.
                    foreach (var certificateImportAndBindInfo in serviceConf.Value.CertificatesToImport)
                    {
                        certificateHelper.GenerateCertsFromImportAndBindInfo(configurations,
                            installerEncryptor, serviceConf.Key, subjectAlternativeName.subjectCN,
                            subjectAlternativeName.alternateNames, certificateImportAndBindInfo,
                            relevantDataDictionaryToUpdate);
                    }
                }

                if (servicesThatDontUseCerts.Contains(serviceConf.Key))
                {
                    Log.Debug("No Certificate needed for {ServiceNamesEnum}", serviceConf.Key);
                    continue;
                }

                // Every installed service outside the skip set must be listed in
                // servicesThatUseAnEncryptionKey; otherwise the install stops with
                // InvalidOperationException.
                if (!servicesThatUseAnEncryptionKey.Contains(serviceConf.Key))
                {
                    Log.Error("Service {ServiceNamesEnum} does not use an encryption key, unable to configure certificate data", serviceConf.Key);
                    throw new InvalidOperationException($"Service {serviceConf.Key} must use an encryption key");
                }

                NgAESDataProtector serviceAppConfigDataProtector;
                if (serviceConf.Key == ServiceNamesEnum.FileStore)
                {
                    serviceAppConfigDataProtector = installerEncryptor.DatabaseFsDataProtector;
                }
                else if (serviceConf.Value.UsesCertificateEncryption)
                {
                    // The protector uses the fixed ComponentCertEncryptionFileName in the
                    // service's certificate folder, not the name stored in overrides.
                    var encryptionCertFullFilePath = Paths.GetCertificateFilePath(serviceConf.Value.AppSettingsDestinationPath, ComponentCertEncryptionFileName);
                    serviceAppConfigDataProtector = new NgAESDataProtector(
                        "secure service app config", serviceConf.Value.RSAKeySecured, encryptionCertFullFilePath, Log.Wrap());
                }
                else
                {
                    // Services that reach here without certificate encryption stop the install.
                    throw new Exception($"{serviceConf.Key} does not use Certificate Encryption");
                }

                // Now that certificateimports are done see if we need to update some certificate settings
                var isNotificationService = serviceConf.Key == ServiceNamesEnum.NotificationService;
                // The notification flag is passed to GetCertificateFileName, so the Notification
                // Service can get different file names for the same base names.
                var certificateFileName = GetCertificateFileName(serviceConf, "cert.pfx", isNotificationService);
                var caCertificateFileName = GetCertificateFileName(serviceConf, "cacert.pem", isNotificationService);
                // A fresh random GUID serves as the component certificate password on every run;
                // only its encrypted form is kept in settings.
                var componentPasswordClear = Guid.NewGuid().ToString();
                var componentPasswordEncrypted = serviceAppConfigDataProtector.Encrypt(componentPasswordClear);
                // The root CA export reuses the component password, so one secured value serves as
                // both CertPasswordSecuredKey and CaCertPasswordSecured.
                var rootPasswordClear = componentPasswordClear;
                var rootPasswordEncrypted = componentPasswordEncrypted;

                // The export runs through userInteractor, which receives the step name together
                // with the work.
                userInteractor.RunLogicInteractWithUserIfRequired(
                    "Generate Component Certificate",
                    () =>
                    {
                        //Export Certificate Component
                        var exports = certificateHelper.ExportComponent(
                            serviceConf.Key,
                            componentPasswordClear,
                            rootPasswordClear,
                            certificateFileName,
                            caCertificateFileName);
                        var generatedCertificate = exports.ComponentCertificate;

                        // The component certificate and the CA certificate are both written to the
                        // same service certificate folder.
                        var fileLocation = Paths.GetCertificateDirectoryPath(serviceConf.Value.AppSettingsDestinationPath);
                        var fullPathToExportedCert = Path.Combine(fileLocation, certificateFileName);

                        // Make sure ProgramData certificate folder is available before writing to it
                        if (!Directory.Exists(fileLocation))
                        {
                            Directory.CreateDirectory(fileLocation);
                        }

                        // Save component certificate.
                        using (var certFile = File.Create(fullPathToExportedCert))
                        {
                            // File.Create overwrites any previous certificate with the newly
                            // exported bytes.
                            certFile.Write(generatedCertificate, 0, generatedCertificate.Length);
                        }

                        // Remove any Root certificate if present in the program data folder before attempting to export root.
                        string fullPathToExportedCaCert = Path.Combine(fileLocation, caCertificateFileName);
                        if (File.Exists(fullPathToExportedCaCert))
                        {
                            // A stale CA file is deleted first, so if the export carries no root
                            // CA, no old file stays behind under that name.
                            File.Delete(fullPathToExportedCaCert);
                        }

                        var rootCaCertificate = exports.RootCACertificate;
                        if (rootCaCertificate != null)
                        {
                            using (var caCertFile = File.Create(fullPathToExportedCaCert))
                            {
                                caCertFile.Write(rootCaCertificate, 0, rootCaCertificate.Length);
                            }
                        }
                    });

                // These three services export their own self-stored root and record no component
                // certificate settings here.
                if (new[] { ServiceNamesEnum.ManagementService, ServiceNamesEnum.FileStore, ServiceNamesEnum.NotificationService }.Contains(serviceConf.Key))
                {
                    userInteractor.RunLogicInteractWithUserIfRequired(
                        "Export Root certificate",
                        () =>
                        {
                            // The root is exported only when the helper reports that it generated
                            // a self-stored root for this service.
                            if (certificateHelper.GenerateSelfStoredRootCertForComponent(serviceConf.Key))
                            {
                                certificateHelper.ExportRootCertForComponent(serviceConf.Key, serviceConf.Value.AppSettingsDestinationPath);
                            }
                        });
                }
                else if (serviceConf.Key == ServiceNamesEnum.BootstrapService)
                {
                    // The Bootstrap service stores its certificate file name under the upper-case
                    // key and gets no CA certificate setting.
                    serviceConf.Value.ConfigOverrides[CertUppercaseSettingKey] = certificateFileName;
                    serviceConf.Value.ConfigOverrides[CertPasswordSecuredKey] = componentPasswordEncrypted;
                }
                else if (serviceConf.Key == ServiceNamesEnum.DratavoBootstrapUI)
                {
                    // The bootstrap UI records only the secured password, not a file name.
                    serviceConf.Value.ConfigOverrides[CertPasswordSecuredKey] = componentPasswordEncrypted;
                }
                else
                {
                    // A null version, or one at or above 2025.0.0, takes the self-stored root
                    // branch. For example, an upgrade from 2024.3.0 exports the shared root
                    // instead.
                    if (version != null && version < new ProductVersion("2025.0.0"))
                    {
                        userInteractor.RunLogicInteractWithUserIfRequired(
                            "Export Root certificate",
                            () =>
                            {
                                // Update the component's RootCA certificate with the new DRATAVO Root CA generated.
                                var fileLocation = Paths.GetCertificateDirectoryPath(serviceConf.Value.AppSettingsDestinationPath);
                                // The shared root is written under the protected root file name
                                // constant, encrypted with the component password.
                                certificateHelper.ExportRoot(Path.Combine(fileLocation, ConnectRootCertificateDefaults.RootCertificateFilenameProtectedFilenameMember),
                                    rootPasswordClear);
                            });
                        // The CA password setting is written only in this older-version branch.
                        serviceConf.Value.ConfigOverrides[CaCertPasswordSecured] = rootPasswordEncrypted;
                    }
                    else
                    {
                        userInteractor.RunLogicInteractWithUserIfRequired(
                            "Export Root certificate",
                            () =>
                            {
                                if (certificateHelper.GenerateSelfStoredRootCertForComponent(serviceConf.Key))
                                {
                                    certificateHelper.ExportRootCertForComponent(serviceConf.Key, serviceConf.Value.AppSettingsDestinationPath);
                                }
                            });
                    }
                    // All remaining services record the secured password, certificate file name
                    // and CA file name, whichever root branch ran.
                    serviceConf.Value.ConfigOverrides[CertPasswordSecuredKey] = componentPasswordEncrypted;
                    serviceConf.Value.ConfigOverrides[CertSettingKey] = certificateFileName;
                    serviceConf.Value.ConfigOverrides[CaCertSettingKey] = caCertificateFileName;
                }
            }
        }

        /// <summary>
        /// Makes sure the Management Service database holds the File Store API token server
        /// certificate and its public part. It then installs that public part as the File Store
        /// client certificate when File Store is installed or was already present.
        /// </summary>
        private void ConfigureSharedCertificates()
        {
            const string CertPassSecured = "";

            // Create FileStore Client certificate
            var msConfig = configurations.ServiceConfigs[ServiceNamesEnum.ManagementService];
            var msServiceConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").connectionString;
            // The server side of the token certificate belongs to the Management Service, so its
            // install flag decides whether the token certificate is created or refreshed.
            var fsClientWillBeInstalled = msConfig.Install;
            X509Certificate2 cert;

            if (fsClientWillBeInstalled)
            {
                bool certificatesModified = false;

                // The existing token certificate is read from the Management Service database
                // using the installer's database protector.
                var (tokenCert, fsApiCertPass) = certificateHelper.FetchFsTokenCertificateFromMsDb(msServiceConnectionString,
                    installerEncryptor.DatabaseDataProtector);

                if (tokenCert == null)
                {
                    // certificatesModified forces the public part below to be rewritten, so the
                    // client copy matches the newly generated server certificate.
                    certificatesModified = true;
                    (tokenCert, fsApiCertPass) = certificateHelper.GenerateFsTokenCertificate(msServiceConnectionString);

                    certificateHelper.AddComponentCertificate(ServiceNamesEnum.ManagementService, "fs-api-token-server.pfx", tokenCert, fsApiCertPass,
                        Protocol.FileStoreApiToken,
                        Dratavo.IoT.Common.Certificate.CertificateType.Server, ComponentType.FileStore);
                }

                // Get the FS client API token cert from MS database
                {
                    // Test if certificate has been added to ProgramData already
                    cert = FetchCertFromAppConfigs(msServiceConnectionString, "fileStoreClientApiTokenCert", CertPassSecured);

                    // The public part is stored when it is missing or when the server certificate
                    // has just been replaced.
                    if (cert == null || certificatesModified)
                    {
                        // Always save, and no need to encrypt (it's a Public part)
                        cert = certificateHelper.ExportPublicPart(tokenCert);
                        // The false argument stores the public part as given, in line with the
                        // comment above.
                        StoreCertInAppConfigs(cert, msServiceConnectionString, "fileStoreClientApiTokenCert", false);
                    }
                }
            }

            // Install FileStore client certificate
            var fileStoreConfig = configurations.ServiceConfigs[ServiceNamesEnum.FileStore];
            // Installing the Management Service alongside an already present File Store also
            // refreshes the File Store client certificate.
            var reinstallFileStore = msConfig.Install && previouslyInstalledComponents.Contains(ServiceNamesEnum.FileStore);

            if (fileStoreConfig.Install || reinstallFileStore)
            {
                // Get the FS client API token cert from MS database
                cert = FetchCertFromAppConfigs(msServiceConnectionString, "fileStoreClientApiTokenCert", CertPassSecured);

                // A missing entry means the Management Service database has not been prepared yet,
                // and the install stops.
                if (cert == null)
                {
                    throw new Exception("Failed to load File Store client API token encryption certificate from the Management Service database (please make sure Management Service is already installed)");
                }

                // Install FS client certificate
                certificateHelper.AddComponentCertificate(ServiceNamesEnum.FileStore, "fs-api-token-client.pfx", cert, CertPassSecured,
                    Protocol.FileStoreApiToken,
                    Dratavo.IoT.Common.Certificate.CertificateType.Client, ComponentType.FileStore);
            }
        }

        /// <summary>
        /// Keeps the current Management Service JWT signing certificate when it still validates
        /// against the root; otherwise it generates and registers a new one. Nothing happens if the
        /// Management Service is absent or not being installed.
        /// </summary>
        private void ConfigureMsJwtTokenCertificate()
        {
            // Create MS API token certificate
            if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.ManagementService, out var msConfig) && msConfig.Install)
            {
                var msServiceConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").connectionString;
                var tokenCertSubject = ComponentType.ManagementService.ToString();
                var tokenName = tokenCertSubject + "APITOKEN";

                // The active server certificate for the JwtLogin protocol is looked up, with its
                // password decrypted through the installer's database protector.
                var (currentCert, currentCertPass) = SQLHelperSync.FetchActiveCertificateContent(msServiceConnectionString, false,
                    ComponentType.ManagementService, Dratavo.IoT.Common.Certificate.CertificateType.Server, Protocol.JwtLogin, installerEncryptor.DatabaseDataProtector);
                if (currentCert != null)
                {
                    var validationResult = certificateHelper.ValidateMsTokenCertificateWithRoot(currentCert, currentCertPass);
                    // A valid certificate ends the method early, so an update does not replace
                    // working token keys.
                    if (validationResult.IsSuccess)
                    {
                        Log.Information("Continue using existing MS Token Cert {X509Certificate2Thumbprint}", validationResult.X509Certificate2.Thumbprint);
                        return;
                    }
                    // An invalid certificate is logged with its reason, and the method falls
                    // through to generate a replacement.
                    Log.Warning("Existing MS Token Cert {X509Certificate2Thumbprint} no longer valid: {CertificateValidationError}. Generating new one...",
                        validationResult.X509Certificate2?.Thumbprint, validationResult.Error);
                }

                (var cert, var certPass) = certificateHelper.GenerateMsTokenCertificate("DRATAVO Connect MS API token signing", tokenName);

                // The certificate is registered under the Management Service with component type
                // WebAccess, the values this call passes to the helper.
                certificateHelper.AddComponentCertificate(ServiceNamesEnum.ManagementService, "ms-api-token.pfx", cert, certPass,
                    Protocol.JwtLogin, Dratavo.IoT.Common.Certificate.CertificateType.Server, ComponentType.WebAccess);

                Log.Information("Generated new MS Token Cert {CertThumbprint}", cert.Thumbprint);
            }
        }

        /// <summary>
        /// Loads the root certificate into certificateHelper, either from the Management Service
        /// database or from what the user supplied.
        /// </summary>
        private void ImportRootCertificate(bool useExistingInDb = false)
        {
            if (useExistingInDb)
            {
                var connectionString = InstallerExtras.GetConnectionStringFromConfig(configurations,
                    "DratavoConnectManagementServer").connectionString;

                // The stored root and its password come from the Management Service record;
                // validation is then skipped for this import.
                var (rootCert, rootCertPass) = CertificateHelper.GetExistingCertificateFileFromDb(ServiceNamesEnum.ManagementService,
                    connectionString, true, installerEncryptor);
                certificateHelper.ImportRootSkipValidation(rootCert, rootCertPass);
            }
            else
            {
                // An in-memory PFX takes priority; only when none was provided is the root read
                // from RootCertificateFilePath.
                var rootPfx = configurations.ImportedRootCertificatePfx;
                if (rootPfx == null)
                {
                    certificateHelper.ImportRootFromFile(configurations.RootCertificateFilePath, configurations.RootCertificatePassword);
                }
                else
                {
                    certificateHelper.ImportRoot(rootPfx, configurations.RootCertificatePassword);
                }
            }
        }

        /// <summary>
        /// Sets the MQTT protocol adapter's incoming message task count to eight per logical
        /// processor. For example, Environment.ProcessorCount of 4 gives "32".
        /// </summary>
        private void SetMessageQueueTaskCountsForMqttPa()
        {
            if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.MqttPA, out var mqttPaConfig) && mqttPaConfig.Install)
            {
                var numberOfProcessors = Environment.ProcessorCount;
                mqttPaConfig.ConfigOverrides["numIncomingMsgProcessingTasks"] = $"{numberOfProcessors * 8}";
            }
        }

        /// <summary>
        /// Applies each installed service's ConfigOverrides to its settings file, then adjusts
        /// logging sinks in that file. Services with CopyToProgramData get a settings copy in the
        /// ProgramData destination; the others have their installed file edited in place.
        /// </summary>
        private void ModifyAppConfigs()
        {
            StatusUpdate("Customizing Config Files...", NotificationTypeId.Information);

            foreach (var serviceConf in configurations.ServiceConfigs)
            {
                var val = serviceConf.Value;
                if (!val.Install)
                {
                    continue;
                }

                // Services without a settings copy path get no file customization and no logging
                // changes.
                if (string.IsNullOrEmpty(val.AppSettingsCopyPath))
                {
                    Log.Debug("No config customization needed for {Service}", serviceConf.Value.ServiceName);
                    continue;
                }

                string appConfigPath = Path.Combine(configurations.InstallDir, val.AppSettingsCopyPath);
                // For JSON-configured services the copy path itself is edited; for the others the
                // file at RelativePath under the install directory is used.
                string installProperAppConfigPath = val.HasJsonConfig ? appConfigPath : Path.Combine(configurations.InstallDir, val.RelativePath);
                string appConfigPathFromProgramData;
                try
                {
                    if (val.CopyToProgramData)
                    {
                        var destinationPath = Paths.GetPathForAppConfig(val.AppSettingsDestinationPath);

                        // A .json source forces the destination to have a .json extension, so the
                        // copied file keeps its format.
                        if (Path.GetExtension(appConfigPath).Equals(".json", StringComparison.OrdinalIgnoreCase))
                        {
                            destinationPath = Path.ChangeExtension(destinationPath, ".json");
                        }

                        // An empty list is passed as the fourth argument, so no extra entries are
                        // supplied with the copy.
                        CopyAppSettingsToProgramData(appConfigPath, destinationPath, val.ConfigOverrides, new List<string>());
                    }
                    else
                    {
                        AppConfigHelper.UpdateAppSettingsConfig(installProperAppConfigPath, val.ConfigOverrides);
                    }
                }
                catch (ArgumentException exception)
                {
                    // Only ArgumentException is caught here, and it is logged with the path; other
                    // exceptions propagate unchanged.
                    Log.Error(exception, "Error is updating the config file:{AppConfigPath} Please specify the correct path.", installProperAppConfigPath);
                    throw new Exception();
                }

                // Services that ignore logger configuration keep their logging settings as written
                // above.
                if (!val.IgnoreLoggerConfiguration)
                {
                    // All logging can be redirected from Serilog Logger to Logging Service according to LoggingDestination param in configuration file. 
                    // Logger destination will be changed when Installer is run with LoggingDestinationLs parameter.       

                    appConfigPathFromProgramData = val.CopyToProgramData
                        ? Path.Combine(Paths.GetPathConfigDirectory(val.AppSettingsDestinationPath), Path.GetFileName(installProperAppConfigPath))
                        : appConfigPath;

                    if (val.LogServiceIp != null && val.LogServicePort != null)
                    {
                        var loggerSinkDestination = "https://" + val.LogServiceIp + ":" + val.LogServicePort;
                        CustomAppConfigurator.UpdateLoggingServiceSinkAddress(appConfigPathFromProgramData, loggerSinkDestination);
                    }
                    // An empty or unparsable maximum size is passed through as whatever
                    // FileSizeConverter.ParseBytes returns.
                    long? loggerDynamicFileMaxSizeToSwitch = FileSizeConverter.ParseBytes(configurations.OverrideLogMaximumFileSize);
                    // A non-numeric roll-backup count becomes null rather than failing.
                    int? dynamicFileMaxRollBackupsSettings = int.TryParse(configurations.OverrideLogMaxSizeRollBackups, out var rollbacks) ? rollbacks : (int?)null;
                    CustomAppConfigurator.UpdateFileSinkSettings(appConfigPathFromProgramData, loggerDynamicFileMaxSizeToSwitch, dynamicFileMaxRollBackupsSettings);
                }
            }
        }

        /// <summary>
        /// Deletes the obsolete keys listed by InstallerHelper for each installed service from the
        /// AppSettings section of its JSON settings file in the destination folder.
        /// </summary>
        private void RemoveKeysFromAppConfigs()
        {
            foreach (var serviceConf in configurations.ServiceConfigs)
            {
                var val = serviceConf.Value;
                if (!val.Install)
                {
                    continue;
                }

                var keysToRemove = InstallerHelper.GetConfigKeysToRemove(serviceConf.Key);
                // A null or empty key list means the service has nothing to prune.
                if (keysToRemove == null || !keysToRemove.Any())
                {
                    continue;
                }

                string destinationPath = Paths.GetPathForAppConfig(val.AppSettingsDestinationPath);

                // The extension of the source copy path decides whether the destination is treated
                // as JSON, matching what ModifyAppConfigs wrote.
                if (Path.GetExtension(serviceConf.Value.AppSettingsCopyPath)
                    .Equals(".json", StringComparison.OrdinalIgnoreCase))
                {
                    destinationPath = Path.ChangeExtension(destinationPath, ".json");
                }

                // A missing destination file is logged and skipped, so one absent file does not
                // stop the other services.
                if (string.IsNullOrWhiteSpace(destinationPath) || !File.Exists(destinationPath))
                {
                    Log.Error("Cant remove keys from app settings json file as the path is wrong: {DestinationPath}", destinationPath);
                    continue;
                }

                var jsonConfig = Dratavo.IoT.Common.Json.JsonConfig.Create();
                foreach (var key in keysToRemove)
                {
                    // Each key is deleted from the AppSettings section of the file, one call per
                    // key.
                    jsonConfig.DeleteJsonConfigValue(destinationPath, key, "AppSettings");
                }
            }
        }
    }
}
