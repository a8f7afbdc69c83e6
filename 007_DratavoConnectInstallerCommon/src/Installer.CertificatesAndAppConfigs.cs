/*
 * Sets up the root and per-service certificates for an install or update, then writes each
 * service's app settings. ConfigureCertificatesAndPorts sets up the root according to the
 * configured root certificate mode. It then gives each installed service a component certificate
 * protected by a fresh password, and records the certificate file names and encrypted passwords in
 * that service's ConfigOverrides. ConfigureSharedCertificates and ConfigureMsJwtTokenCertificate
 * reuse or create the token certificates held behind the main database connection string.
 * ModifyAppConfigs writes ConfigOverrides into the files, so the overrides only reach disk if the
 * certificate steps have run first. Other helpers move files out of older program data locations,
 * clean up after migrations and prepare a rollback temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Exceptions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.UserInteraction;

namespace Dratavo.Connect.Installer.Common;

public partial class Installer
{
    /// <summary>
    /// The optional version only matters for the default branch below. Null, or any version from
    /// 2025.0.0 upward, takes the path that does not store a CA certificate password override.
    /// </summary>
    private void ConfigureCertificatesAndPorts(ProductVersion version = null)
    {
        var certSetupStatusMsg = configurations.SetupMethod == InstallMode.RestoreBackup ? "Restoring Certificates...." : "Generating Certificates...";

        // Shows "Restoring Certificates...." when the setup method is RestoreBackup and
        // "Generating Certificates..." otherwise; the certificate work that follows is the same in
        // both cases.
        StatusUpdate(certSetupStatusMsg, NotificationTypeId.Information);
        Log.Debug("Root certificate mode: {ConfigurationsRootCertMode}", configurations.RootCertMode);
        switch (configurations.RootCertMode)
        {
            case RootCertificateMode.ImportExisting:
            {
                Log.Debug("Root certificate has been provided by user.");

                ImportRootCertificate();
                break;
            }
            case RootCertificateMode.UseExistingInDb:
            {
                Log.Debug("Use root certificate already present in DB.");

                // Imports the root certificate stored under SOTICONNECTMS in the main database
                // instead of one supplied by file or memory.
                ImportRootCertificate(useExistingInDb: true);
                break;
            }
            case RootCertificateMode.GenerateNew:
                Log.Debug("Root certificate will be generated (no export).");

                // The freshly generated password is written back into configurations, so
                // GenerateRoot and any later reader of RootCertificatePassword all use the same
                // value.
                configurations.RootCertificatePassword = ConnectRootCertificateDefaults.GeneratePassword();

                certificateHelper.GenerateRoot(configurations.RootCertificatePassword, true);
                break;
            case RootCertificateMode.GenerateNewAndExport:
                Log.Debug("Root certificate will be generated (and exported).");
                //we have configurations.rootCertificatePassword at this point, we need to use it for both generation and exporting, so it is only asked for once
                certificateHelper.GenerateRoot(configurations.RootCertificatePassword, true);
                // Writes the new root to RootCertificateFilePath with the same password that was
                // used to generate it.
                certificateHelper.ExportRoot(configurations.RootCertificateFilePath, configurations.RootCertificatePassword, true, false, true);
                break;
        }

        // Runs after whichever mode branch ran, so the root that was just imported or generated is
        // the one placed in the root store.
        certificateHelper.AddRootCertToRootStore();

        // These services still have their CertificatesToImport processed below. They skip only the
        // component certificate, protector and override steps that follow that import loop.
        var servicesThatDoNotUseCertificates = new HashSet<ServiceNamesEnum>
        {
            ServiceNamesEnum.SOTICONNECTFSS,
            ServiceNamesEnum.SOTICONNECTMS,
            ServiceNamesEnum.SOTICONNECTDATABASE,
        };
        foreach (var serviceConf in configurations.ServiceConfigs)
        {
            // Services not marked for install get no certificates and no overrides.
            if (!serviceConf.Value.Install)
            {
                continue;
            }
            // SOTICONNECTMS and SOTICONNECTFSS build their names and imports from
            // ConfigInDbOverrides; every other service uses ConfigOverrides. The chosen dictionary
            // is passed both to BuildCertSubjectNames and to the import helper.
            var configOverrides = serviceConf.Key switch
            {
                ServiceNamesEnum.SOTICONNECTMS => serviceConf.Value.ConfigInDbOverrides,
                ServiceNamesEnum.SOTICONNECTFSS => serviceConf.Value.ConfigInDbOverrides,
                _ => serviceConf.Value.ConfigOverrides,
            };


            // The subject CN and alternate names are derived from the service, its chosen
            // overrides and the cluster host name, and are reused for the imported certificates
            // and the generated component certificate.
            var (subjectCN, alternateNames) = CertificateHelper.BuildCertSubjectNames(serviceConf.Key, configOverrides, configurations.ClusterHostName);

            // Imports are skipped only for SOTICONNECTMS during a failover install or update that
            // is not flagged as a migration. For example, SOTICONNECTMS in a failover update with
            // FailoverConfigInstallAsMigration false imports nothing, while the same update with
            // the flag true imports as usual.
            if (serviceConf.Key is not ServiceNamesEnum.SOTICONNECTMS || !IsFailoverInstallOrUpdate(configurations.SetupMethod) || configurations.FailoverConfigInstallAsMigration)
            {
                foreach (var certImportAndBindInfo in serviceConf.Value.CertificatesToImport)
                {
                    certificateHelper.GenerateCertsFromImportAndBindInfo(configurations, installerEncryptor, serviceConf.Key, subjectCN, alternateNames, certImportAndBindInfo,
                        configOverrides);
                }
            }

            if (servicesThatDoNotUseCertificates.Contains(serviceConf.Key))
            {
                Log.Debug("No Certificate needed for {ServiceNamesEnum}", serviceConf.Key);
                continue;
            }
            // Any service that still needs a certificate must be in
            // servicesThatUseAnEncryptionKey. If it is not, the exception ends the whole loop,
            // leaving the services already processed configured and the rest untouched.
            if (!servicesThatUseAnEncryptionKey.Contains(serviceConf.Key))
            {
                Log.Error("Service {ServiceNamesEnum} does not use an encryption key, unable to configure certificate data", serviceConf.Key);
                throw new InvalidOperationException($"Service {serviceConf.Key} must use an encryption key");
            }

            // The protector chosen here encrypts the component certificate password before it is
            // stored in the overrides. The file store uses the installer's database file store
            // protector; other services need certificate encryption, or the method throws.
            BaseDataProtector serviceAppConfigDataProtector;
            if (serviceConf.Key == ServiceNamesEnum.SOTICONNECTFSS)
            {
                serviceAppConfigDataProtector = installerEncryptor.DatabaseFsDataProtector;
            }
            else if (serviceConf.Value.UsesCertificateEncryption)
            {
                // The component's encryption certificate file lives in the certificate folder of
                // the service's app settings destination, and is opened together with the
                // service's RSAKeySecured value.
                var componentEncCertificatePath =
                    Paths.GetCertificateFilePath(serviceConf.Value.AppSettingsDestinationPath, ComponentCertEncryptionFileName);
                serviceAppConfigDataProtector =
                    new NgAESDataProtector("secure service app config", serviceConf.Value.RSAKeySecured, componentEncCertificatePath, Log.Wrap());
            }
            else
            {
                throw new Exception($"{serviceConf.Key} does not use Certificate Encryption");
            }

            // The file store, the only service with layered certificate file names, takes no
            // component certificate here (it is skipped above).
            var certFileName = "cert.pfx";
            var cacertFileName = "cacert.pem";
            var certificateDirectory = Paths.GetCertificateDirectoryPath(serviceConf.Value.AppSettingsDestinationPath);

            // Each service run gets a new GUID string as its password. The clear form protects the
            // exported PFX, and the encrypted form is what goes into the app settings.
            var componentPasswordClear = Guid.NewGuid()
                .ToString();
            var componentPasswordSecured = serviceAppConfigDataProtector.Encrypt(componentPasswordClear);

            //prepare root password
            var rootPasswordClear = componentPasswordClear;
            // The root export reuses the component password in both forms, so one secured value
            // covers both files.
            var rootPasswordSecured = componentPasswordSecured;

            // The action runs inside RunLogicInteractWithUserIfRequired under the given label. The
            // PFX is written as cert.pfx in the service's certificate directory.
            userInteractor.RunLogicInteractWithUserIfRequired("Generate Component Certificate", () =>
            {
                certificateHelper.GenerateAndExportComponentCertsForPa(serviceConf.Value.ServiceName, subjectCN, alternateNames, componentPasswordClear,
                    Path.Combine(certificateDirectory, certFileName));
            });

            // For SOTICONNECTMS the root is registered as a component certificate named cacert.pem
            // (Ssl protocol, root type) through the certificate helper, instead of being exported
            // to a file here. No certificate overrides are set for this branch.
            if (new[] { ServiceNamesEnum.SOTICONNECTMS, ServiceNamesEnum.SOTICONNECTFSS, ServiceNamesEnum.SOTICONNECTFSS }.Contains(serviceConf.Key))
            {
                userInteractor.RunLogicInteractWithUserIfRequired("Export Root certificate", () =>
                {
                    certificateHelper.AddComponentCertificate(serviceConf.Key, cacertFileName, certificateHelper.GetRootCertificate().Item1, rootPasswordClear, Protocol.Ssl, CertificateType.root);
                });
            }
            else
            {
                switch (serviceConf.Key)
                {
                    default:
                    {
                        // Both branches export the root's public part in PEM form to cacert.pem in
                        // the service's certificate directory. Only versions below 2025.0.0 also
                        // store the secured root password under CaCertPasswordSecured. For
                        // example, a 2024 version sets that key, while null or 2025.0.0 leaves it
                        // unset.
                        if (version is not null && version < new ProductVersion("2025.0.0"))
                        {
                            userInteractor.RunLogicInteractWithUserIfRequired("Export Root certificate", () =>
                            {
                                certificateHelper.ExportRoot(
                                    Path.Combine(certificateDirectory, cacertFileName),
                                    rootPasswordClear,
                                    includePrivateKey: false,
                                    includePEMFormat: true
                                );
                            });

                            serviceConf.Value.ConfigOverrides[CaCertPasswordSecured] = rootPasswordSecured;
                        }
                        else
                        {
                            userInteractor.RunLogicInteractWithUserIfRequired("Export Root certificate", () =>
                            {
                                certificateHelper.ExportRoot(
                                    Path.Combine(certificateDirectory, cacertFileName),
                                    rootPasswordClear,
                                    includePrivateKey: false,
                                    includePEMFormat: true
                                );
                            });
                        }

                        // These three overrides point the service at cert.pfx and cacert.pem and
                        // give it the encrypted password. ModifyAppConfigs later writes them into
                        // the service's app settings.
                        serviceConf.Value.ConfigOverrides[CertPasswordSecuredKey] = componentPasswordSecured;
                        serviceConf.Value.ConfigOverrides[CertSettingKey] = certFileName;
                        serviceConf.Value.ConfigOverrides[CaCertSettingKey] = cacertFileName;

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the file store API token certificate pair consistent. The server certificate and its
    /// public "fileStoreClientApiTokenCert" copy live in the main database, and the file store
    /// service receives that public copy as its client certificate.
    /// </summary>
    private void ConfigureSharedCertificates()
    {
        // Right now, we only need to deal with FS stuff here.
        // If need to handle PP and other components that incorporate Suite-wide certificates,
        // we need to expand the following logic to individually accept appropriate Suite-wide certificate pairs.
        var passwordClear = string.Empty;
        var mServiceConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
        string mDatabaseConnectionString = null;
        if (mServiceConfig.Install)
        {
            // Only the connection string (Item1) is used. It is computed here only when
            // SOTICONNECTMS is being installed, and is reused by the file store block below.
            mDatabaseConnectionString = InstallerExtras.GetConnectionStringFromConfig(configurations, ConnectDbs.Main).Item1;
            var generatedNewCertificate = false;

            // Always fetch FS API Token Certificate from new connection string (MS DB) if MS is being overwritten.
            var (fsiiCert, fsiiPassword) = certificateHelper.FetchFsTokenCertificateFromMsDb(mDatabaseConnectionString,
                installerEncryptor.DatabaseDataProtector);

            // If no FS API Token Cert is found in the DB, generate a default one.
            if (fsiiCert == null)
            {
                // The flag forces the stored client copy below to be replaced, so it always
                // matches a newly generated server certificate.
                generatedNewCertificate = true;
                (fsiiCert, fsiiPassword) = certificateHelper.GenerateFsTokenCertificate();
                // The new server certificate is registered for SOTICONNECTMS as
                // fs-api-token-server.pfx, with the FsApiToken protocol and a link to the file
                // store service.
                certificateHelper.AddComponentCertificate(ServiceNamesEnum.SOTICONNECTMS,
                    "fs-api-token-server.pfx",
                    fsiiCert,
                    fsiiPassword,
                    protocol: Protocol.FsApiToken,
                    type: CertificateType.server,
                    connectedTo: ComponentType.FileStoreService);
            }

            var clientFsTokenCert = FetchCertFromAppConfigs(mDatabaseConnectionString, "fileStoreClientApiTokenCert", passwordClear);

            // The public part is rebuilt and stored when no client copy exists yet or when the
            // server certificate was just regenerated. Otherwise the existing copy is kept.
            if (clientFsTokenCert == null || generatedNewCertificate)
            {
                clientFsTokenCert = certificateHelper.ExportPublicPart(fsiiCert);
                StoreCertInAppConfigs(clientFsTokenCert, mDatabaseConnectionString, "fileStoreClientApiTokenCert", false, passwordClear);
            }
        }

        var fssConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
        // An already installed file store counts only when SOTICONNECTMS is part of this run,
        // because only then can the server certificate above have changed.
        var isFileStoreExtensionAlreadyInstalled = mServiceConfig.Install && previouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTFSS);
        if (fssConfig.Install || isFileStoreExtensionAlreadyInstalled)
        {
            // The connection string is fetched here only if the SOTICONNECTMS block above did not
            // already fetch it.
            mDatabaseConnectionString ??= InstallerExtras.GetConnectionStringFromConfig(configurations, ConnectDbs.Main).Item1;

            var fsc = FetchCertFromAppConfigs(mDatabaseConnectionString, "fileStoreClientApiTokenCert", passwordClear);
            // The file store cannot proceed without the client certificate from the main database,
            // so a missing entry aborts the step.
            if (fsc == null)
            {
                throw new Exception("Failed to load File Store client API token encryption certificate from the Management Service database (please make sure Management Service is already installed)");
            }

            certificateHelper.AddComponentCertificate(ServiceNamesEnum.SOTICONNECTFSS,
                "fs-api-token-client.pfx",
                fsc,
                passwordClear,
                protocol: Protocol.FsApiToken,
                type: CertificateType.server,
                connectedTo: ComponentType.FileStoreService
            );
        }
    }

    /// <summary>
    /// If active non-expired MS Token Cert exists in the DB, continue using it, otherwise generate a new one and use it from now on.
    /// </summary>
    private void ConfigureMsJwtTokenCertificate()
    {
        // Does nothing unless SOTICONNECTMS is present in ServiceConfigs and marked for install.
        if (!configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out var serviceConfig) || !serviceConfig.Install)
        {
            return;
        }


        // This is the connection string what MS will use - not the one we used to run this installer
        var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, ConnectDbs.Main);

        var type = ComponentType.ManagementServer;
        const CertificateType certificateType = CertificateType.server;
        const Protocol protocol = Protocol.MsApiToken;
        // Looks up the active server certificate for ManagementServer with the MsApiToken protocol
        // in the main database, decrypting its password with the database protector.
        var (msTokenCertContent, msTokenPasswordSecured) = SQLHelperSync.FetchActiveCertificateContent(
            connectionString,
            false,
            type,
            certificateType,
            protocol,
            installerEncryptor.DatabaseDataProtector);

        if (msTokenCertContent is not null)
        {
            // A stored certificate that validates against the root is kept and the method ends.
            // Any other result, or no stored certificate, leads to generating a new one.
            var certValidationResult = certificateHelper.ValidateMsTokenCertificateWithRoot(msTokenCertContent, msTokenPasswordSecured);
            if (certValidationResult.IsSuccess)
            {
                Log.Information("Continue using existing MS Token Cert {X509Certificate2Thumbprint}", certValidationResult.X509Certificate2.Thumbprint);
                return;
            }

            // The thumbprint is read with ?. because a failed validation may not carry a
            // certificate.
            Log.Warning(
                "Existing MS Token Cert {X509Certificate2Thumbprint} no longer valid: {CertificateValidationError}. Generating new one...",
                certValidationResult.X509Certificate2?.Thumbprint,
                certValidationResult.Error);
        }

        // The second argument is built from the component type name followed by APITOKEN.
        var (msTokenCertificate, password) =
            certificateHelper.GenerateMsTokenCertificate("DRATAVO Connect MS API token signing", $"{type}APITOKEN");

        // The export happens only when an export path is set and that directory already exists.
        // Otherwise the certificate is still generated and registered, but no PEM file is written.
        if (!configurations.MsApiTokenSigningCertExportPath.IsNullOrEmpty())
        {
            if (Directory.Exists(configurations.MsApiTokenSigningCertExportPath))
            {
                var filePath = Path.Combine(configurations.MsApiTokenSigningCertExportPath, configurations.MsApiTokenSigningCertExportName);
                PemHelper.ExportCert(msTokenCertificate, filePath);
                Log.Information("Exported new MS Token Cert {CertThumbprint}", msTokenCertificate.Thumbprint);
            }
        }

        // Registers the new certificate for SOTICONNECTMS as ms-api-token.pfx, so it becomes the
        // certificate that the lookup above finds on later runs.
        certificateHelper.AddComponentCertificate(ServiceNamesEnum.SOTICONNECTMS, "ms-api-token.pfx",
            msTokenCertificate, password, protocol, certificateType);
        Log.Information("Generated new MS Token Cert {CertThumbprint}", msTokenCertificate.Thumbprint);
    }

    /// <summary>
    /// Either imports a root certificate from file or uses an existing one from the database.
    /// </summary>
    private void ImportRootCertificate(bool useExistingInDb = false)
    {
        if (useExistingInDb)
        {
            var (connectionString, _) = InstallerExtras.GetConnectionStringFromConfig(configurations, ConnectDbs.Main);
            // The async database lookup runs on the thread pool, and the call blocks until it
            // finishes, because this method is synchronous.
            var (certificate, certificatePassword) = Task.Run(() => CertificateHelper.GetExistingCertificateFileFromDbAsync(ServiceNamesEnum.SOTICONNECTMS, connectionString, true, installerEncryptor))
                .ConfigureAwait(false).GetAwaiter().GetResult();

            // A root taken from the database is imported without validation, whereas the file and
            // in-memory paths below go through the helper's normal import.
            certificateHelper.ImportRootSkipValidation(certificate, certificatePassword);
            return;
        }

        // An in-memory PFX in configurations takes priority. The file path is used only when none
        // was provided. Both use RootCertificatePassword.
        var importedCert = configurations.ImportedRootCertificatePfx;
        if (importedCert == null)
        {
            certificateHelper.ImportRootFromFile(configurations.RootCertificateFilePath, configurations.RootCertificatePassword);
        }
        else
        {
            certificateHelper.ImportRoot(importedCert, configurations.RootCertificatePassword);
        }
    }

    private void SetMessageQueueTaskCountsForMqttPa()
    {
        // Runs only when SOTICONNECTPAMQTT is configured and marked for install.
        if (configurations.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTPAMQTT, out var serviceConfig) && serviceConfig.Install)
        {
            var procCount = Environment.ProcessorCount; //logical
            // Sets the incoming message task count to eight per logical processor. For example, 4
            // logical processors give "32", stored as a string override.
            serviceConfig.ConfigOverrides["numIncomingMsgProcessingTasks"] = $"{procCount * 8}";
        }
    }

    private void ModifyAppConfigs()
    {
        StatusUpdate("Customizing Config Files...", NotificationTypeId.Information);
        // Applies ConfigOverrides to each installed, non-deprecated service's app settings, then
        // adjusts the logging settings unless the service opts out.
        foreach (var (serviceNamesEnum, serviceConfig) in configurations.ServiceConfigs)
        {
            if (!serviceConfig.Install || DeprecatedComponents.Contains(serviceNamesEnum))
            {
                continue;
            }

            // Services without an AppSettingsCopyPath have no settings template and are left as
            // they are.
            if (string.IsNullOrEmpty(serviceConfig.AppSettingsCopyPath))
            {
                Log.Debug("No config customization needed for {Service}", serviceConfig.ServiceName);
                continue;
            }

            var pathToCustomizeAppSettings = Path.Combine(configurations.InstallDir, serviceConfig.AppSettingsCopyPath);

            // JSON-configured services are edited at their copy path, and the rest at their
            // RelativePath; both are relative to InstallDir.
            var appConfigPath = serviceConfig.HasJsonConfig ? pathToCustomizeAppSettings : Path.Combine(configurations.InstallDir, serviceConfig.RelativePath);

            try
            {
                // Services copied to program data get a merged file at their destination. The
                // destination takes a .json extension when the source template is JSON.
                if (serviceConfig.CopyToProgramData)
                {
                    var outputDestinationPath = Paths.GetPathForAppConfig(serviceConfig.AppSettingsDestinationPath);
                    if (Path.GetExtension(pathToCustomizeAppSettings).Equals(".json", StringComparison.OrdinalIgnoreCase))
                    {
                        outputDestinationPath = Path.ChangeExtension(outputDestinationPath, ".json");
                    }

                    CopyAppSettingsToProgramData(pathToCustomizeAppSettings, outputDestinationPath, serviceConfig.ConfigOverrides, new List<string>());
                }
                else
                {
                    // Services that are not copied to program data have their overrides written in
                    // place in the install directory.
                    AppConfigHelper.UpdateAppSettingsConfig(appConfigPath, serviceConfig.ConfigOverrides, null);
                }
            }
            catch (ArgumentException ex)
            {
                // A bad path is logged with its value and replaced by a new exception, which ends
                // the loop for the remaining services.
                Log.Error(ex, "Error is updating the config file:{AppConfigPath} Please specify the correct path.", appConfigPath);
                throw new Exception();
            }

            if (serviceConfig.IgnoreLoggerConfiguration)
            {
                continue;
            }

            // Logging changes go to the file that the service will read: the program data copy
            // (same file name as appConfigPath) or the in-place file.
            var customizeConfigAppSettingsPath = serviceConfig.CopyToProgramData ? Path.Combine(Paths.GetPathConfigDirectory(serviceConfig.AppSettingsDestinationPath),
                Path.GetFileName(appConfigPath)) : pathToCustomizeAppSettings;

            CustomAppConfigurator.UpdateLoggingServiceSinkNamespace(customizeConfigAppSettingsPath);

            if (serviceConfig.LogServiceIp != null && serviceConfig.LogServicePort != null)
            {
                var newLogServiceSinkAddress = "https://" + serviceConfig.LogServiceIp + ":" + serviceConfig.LogServicePort;
                CustomAppConfigurator.UpdateLoggingServiceSinkAddress(customizeConfigAppSettingsPath, newLogServiceSinkAddress);
            }

            var actualFileSize = FileSizeConverter.ParseBytes(configurations.OverrideLogMaximumFileSize);
            // A backup count that does not parse as an integer becomes null, which is passed on
            // as-is to UpdateFileSinkSettings.
            int? rollingFileRollBackups = int.TryParse(configurations.OverrideLogMaxSizeRollBackups, out var backups) ? backups : null;
            CustomAppConfigurator.UpdateFileSinkSettings(customizeConfigAppSettingsPath, actualFileSize, rollingFileRollBackups);
        }
    }

    private void RemoveKeysFromAppConfigs()
    {
        // Deletes the keys that InstallerHelper lists for each installed, non-deprecated service
        // from that service's program data JSON file.
        foreach (var (serviceNamesEnum, serviceConfig) in configurations.ServiceConfigs)
        {
            if (!serviceConfig.Install || DeprecatedComponents.Contains(serviceNamesEnum))
            {
                continue;
            }

            var overriddenKeysToRemove = InstallerHelper.GetConfigKeysToRemove(serviceNamesEnum);
            // A null or empty key list means there is nothing to remove for this service.
            if (overriddenKeysToRemove == null || overriddenKeysToRemove.Count() == 0)
            {
                continue;
            }

            var destinationPath = Paths.GetPathForAppConfig(serviceConfig.AppSettingsDestinationPath);
            // The JSON extension is decided from the template's copy path, the same rule that
            // CopyAppSettingsToProgramData's caller uses when choosing the destination.
            if (Path.GetExtension(serviceConfig.AppSettingsCopyPath).Equals(".json", StringComparison.OrdinalIgnoreCase))
            {
                destinationPath = Path.ChangeExtension(destinationPath, ".json");
            }

            // A missing destination file is logged and skipped instead of failing the run.
            if (string.IsNullOrWhiteSpace(destinationPath) || !File.Exists(destinationPath))
            {
                Log.Error("Cant remove keys from app settings json file as the path is wrong: {DestinationPath}", destinationPath);
                continue;
            }

            var jsonConfig = JsonConfig.Create();
            // Each key is deleted with its own call on the same file.
            foreach (var key in overriddenKeysToRemove)
            {
                jsonConfig.DeleteJsonConfigValue(destinationPath, key);
            }
        }
    }

    private void MoveOldToNewProgramDataLocationAndDeleteOldFolder()
    {
        // Any exception is logged and not rethrown, so an error ends the remaining moves without
        // failing the install.
        try
        {
            foreach (var (serviceNamesEnum, serviceConfig) in configurations.ServiceConfigs)
            {
                switch (serviceNamesEnum)
                {
                    case ServiceNamesEnum.SOTICONNECTMS:
                        // SOTICONNECTMS runs the certificate copy twice with the same component
                        // type. The first call leaves the old folders, and the second copies again
                        // and then deletes the old config directory.
                        PerformMoveOfCertificatesFolder(ComponentType.ManagementServer, serviceConfig); //Old Path is MgmtRemote
                        PerformMoveOfCertificatesFolder(ComponentType.ManagementServer, serviceConfig, true);
                        PerformMoveAndDeleteOfAppConfigFolder(ComponentType.ManagementServer, serviceConfig);
                        break;
                    case ServiceNamesEnum.SOTICONNECTPAMQTT:
                        PerformMoveOfCertificatesFolder(ComponentType.MqttPA, serviceConfig);
                        PerformMoveAndDeleteOfAppConfigFolder(ComponentType.MqttPA, serviceConfig);
                        break;
                    case ServiceNamesEnum.SOTICONNECTFSS:
                        // For the file store, only certificates are moved, and its old config
                        // directory is deleted after the copy.
                        PerformMoveOfCertificatesFolder(ComponentType.FileStoreService, serviceConfig, true);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not delete duplicate folders and copy the existing AppConfig to the new path in program data");
        }
    }

    private void PerformMoveAndDeleteOfAppConfigFolder(ComponentType componentType, ServiceConfig config)
    {
        // Despite its name, appConfigSourcePath is the target: the app config path at the new
        // program data destination.
        var appConfigSourcePath = Paths.GetPathForAppConfig(config.AppSettingsDestinationPath);
        var componentOldAppConfigPath = Paths.GetOldAppConfigPath(componentType.ToString());
        // With no old app config file there is nothing to copy. A leftover old config directory is
        // deleted, and the method returns.
        if (!File.Exists(componentOldAppConfigPath))
        {
            // This has already been done before
            if (Directory.Exists(Paths.GetOldConfigDirectory(componentType.ToString())))
            {
                Directory.Delete(Paths.GetOldConfigDirectory(componentType.ToString()), true);
            }

            return;
        }

        var componentAppConfigDestinationDirectory = Path.GetDirectoryName(appConfigSourcePath);
        if (!Directory.Exists(componentAppConfigDestinationDirectory))
        {
            Directory.CreateDirectory(componentAppConfigDestinationDirectory);
        }

        // File.Copy without overwrite raises an IOException if the target already exists, and the
        // caller catches and logs it. The old file is not removed here.
        File.Copy(componentOldAppConfigPath, appConfigSourcePath);
    }

    private void PerformMoveOfCertificatesFolder(ComponentType componentType, ServiceConfig config, bool deleteFolder = false)
    {
        var componentCertificatesDestinationDirectory = Paths.GetCertificateDirectoryPath(config.AppSettingsDestinationPath);
        var componentOldCertificateDirectory = Paths.GetOldCertificatesPath(componentType.ToString());

        // Returns without doing anything when there is no old certificate directory.
        if (!Directory.Exists(componentOldCertificateDirectory))
        {
            return;
        }

        if (!Directory.Exists(componentCertificatesDestinationDirectory))
        {
            Directory.CreateDirectory(componentCertificatesDestinationDirectory);
        }

        foreach (var file in Directory.GetFiles(componentOldCertificateDirectory))
        {
            // Every file in the old certificate directory is copied with overwrite, so files
            // already at the destination are replaced. Subdirectories are not copied.
            File.Copy(file, Path.Combine(componentCertificatesDestinationDirectory, Path.GetFileName(file)), true);
        }

        if (deleteFolder)
        {
            // The deleted folder is the component's old config directory, obtained from
            // Paths.GetOldConfigDirectory, not the certificate directory read above.
            Directory.Delete(Paths.GetOldConfigDirectory(componentType.ToString()), true);
        }
    }

    private void CopyAppSettingsToProgramData(string sourceFilePath, string destinationFilePath,
                                              Dictionary<string, string> configOverrides, List<string> configKeysToRemove)
    {
        try
        {
            Log.Debug("SourceFilePath for AppSettings {SourceFilePath} destinationFilePath for AppSettings {DestinationFilePath}",
                sourceFilePath, destinationFilePath);

            var destinationDirectory = Path.GetDirectoryName(destinationFilePath);

            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            var jsonAppConfig = JsonConfig.Create();
            // Merges the shipped template into the destination file, passing
            // AppConfigHelper.SettingsToOverwrite. The overrides and key removals are then applied
            // to the merged result.
            jsonAppConfig.MergeJsonConfigFiles(sourceFilePath, destinationFilePath,
                AppConfigHelper.SettingsToOverwrite);
            AppConfigHelper.UpdateAppSettingsConfig(destinationFilePath, configOverrides, configKeysToRemove, true);

            // Permissions are granted on the destination directory only after the file is written.
            // Any failure in these steps is logged and rethrown to ModifyAppConfigs.
            HostAccess.FileSystem.GiveEveryonePermissionToDirectory(destinationDirectory);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception in copying to program data");
            throw;
        }
    }

    /// <summary>
    /// This function is to perform final cleanup of config migration after modifying app settings
    /// We should not use any method from components app settings module because this is called after the new installer finishes
    /// </summary>
    private void FinalizeConfigMigrationAfterModifyingAppConfigs()
    {
        // Each flag in ConfigMigrationInfo triggers its own cleanup, and only for installed,
        // non-deprecated services.
        foreach (var (serviceNamesEnum, serviceConfig) in configurations.ServiceConfigs)
        {
            if (!serviceConfig.Install || DeprecatedComponents.Contains(serviceNamesEnum))
            {
                continue;
            }
#pragma warning disable CS0618 // Type or member is obsolete
            if (serviceConfig.ConfigMigrationInfo.MigrateProgramDataAppSettingsFromXmlToJson)
            {
                CleanUpAppSettingsXmlFile(serviceConfig);
            }
            if (serviceConfig.ConfigMigrationInfo.MigrateComponentIdFromStoreToAppSettings)
            {
                CleanUpComponentIdPersistentFile(serviceConfig);
            }
#pragma warning restore CS0618 // Type or member is obsolete
        }
    }

    /// <summary>
    /// This is an after the installer finishes action to clean up the now unused XML app settings file within program data
    /// It is safe to perform on installs that haven't migrated, it will just log an error that the file is not found
    /// We should not use any method from Component's LocalSettings library because this is run after the new installer finishes running
    /// </summary>
    /// <remarks>
    /// Obsolete - Deprecated along with <see cref="ServiceConfig.ConfigMigrationInfo"/>
    /// </remarks>
    [Obsolete]
    private static void CleanUpAppSettingsXmlFile(ServiceConfig config)
    {
        try
        {
            // The XML file is looked for at the service's app config path in program data.
            var xmlPath = Paths.GetPathForAppConfig(config.AppSettingsDestinationPath);
            Log.Debug("Cleaning up old app settings XML file at {AppConfigXmlPath}", xmlPath);
            if (!File.Exists(xmlPath))
            {
                Log.Error("An app settings migration from XML to JSON was detected, but no app settings XML file was found at {AppConfigXmlPath}", xmlPath);
                return;
            }
            File.Delete(xmlPath);
            Log.Information("Finished cleaning up old app settings XML file at {AppConfigXmlPath}", xmlPath);
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, so one failed cleanup does not stop the others.
            Log.Error(e, "Exception when cleaning up old app settings XML file");
        }
    }

    /// <summary>
    /// This is an after the installer finishes action to clean up the now unused persistent file from component ID migration within program data
    /// It is safe to perform on installs that haven't migrated, the persistent file object will no-op if the file is not found.
    /// We should not use any method from Component's LocalSettings library because this is run after the new installer finishes running
    /// </summary>
    /// <remarks>
    /// Obsolete - Deprecated along with <see cref="ServiceConfig.ConfigMigrationInfo"/>
    /// </remarks>
    [Obsolete]
    private static void CleanUpComponentIdPersistentFile(ServiceConfig config)
    {
        try
        {
            Log.Debug("Cleaning up persistent file from component ID migration to app settings for component {ConfigServiceName}", config.ServiceName);
            // The store is built from the service's destination path only to call Delete on it.
            // Failures are logged and swallowed below.
            var componentIdStore = new ComponentIdStore(config.AppSettingsDestinationPath, Serilog.Log.ForContext<ComponentIdStore>().Wrap(), null);
            componentIdStore.Delete();
            Log.Information("Finished cleaning up persistent file from component ID migration to app settings for component {ConfigServiceName}", config.ServiceName);
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception when cleaning up component ID persistent file");
        }
    }

    /// <summary>
    /// This function is used to verify all AppSettings source files exist in temporary Program Files before we start the rollback procedure
    /// This is to make sure the contents of the installer zip are matching the expectations of this new installer
    /// Installer config is separately verified with <see cref="InstallerHelper.VerifyAgainstNewInstallerConfig"/> prior to this function
    /// </summary>
    /// <remarks>
    /// This function does not cover the LocalSettings source folder or jar files - please add checks as necessary if we add more to the installer zip,
    /// or change how we handle app settings from the zip such that LocalSettings are copied directly
    /// </remarks>
    private void VerifyAppSettingsCopyPathsInTempProgramFiles(string rollbackTempFolder)
    {
        // Deprecated components and SOTICONNECTADMINUTILITY are matched by ServiceName and exempt
        // from the check.
        var ignoredComponentNames = DeprecatedComponentsNames.Concat(["SOTICONNECTADMINUTILITY"]).ToArray();
        foreach (var serviceConfig in configurations.ServiceConfigs.Values)
        {
            // Some components are exempt from this check
            if (!serviceConfig.Install || ignoredComponentNames.Contains(serviceConfig.ServiceName))
            {
                continue;
            }

            // Services that are copied to program data or use a JSON config are checked at
            // AppSettingsCopyPath, and the rest at RelativePath, mirroring the paths that
            // ModifyAppConfigs reads.
            var appSettingsSourcePath = serviceConfig.CopyToProgramData || serviceConfig.HasJsonConfig ? serviceConfig.AppSettingsCopyPath : serviceConfig.RelativePath;

            // The first missing file throws, so every installed service's source must exist under
            // the temp folder before rollback starts.
            if (!File.Exists(Path.Combine(rollbackTempFolder, appSettingsSourcePath)))
            {
                throw new FileNotFoundException($"App settings source file for component {serviceConfig.ServiceName} not found in extracted binaries at relative path {appSettingsSourcePath}. The installer config may be out of date.");
            }
        }
    }

    private void UpdateDBProjectConfigForTemporaryRollbackLocation(string rollbackTempFolder)
    {
        var dbProjectConfig = configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTDATABASE];
        // Does nothing unless SOTICONNECTDATABASE is marked for install. The indexer expects the
        // entry to exist.
        if (dbProjectConfig.Install)
        {
            var dbProjectAppSettingsSourcePath = Path.Combine(rollbackTempFolder, dbProjectConfig.AppSettingsCopyPath);
            // The encryption certificate is placed beside the database project's app settings
            // inside the rollback temp folder, not at its installed location.
            var encryptionCertPath = Path.Combine(Path.GetDirectoryName(dbProjectAppSettingsSourcePath), ComponentCertEncryptionFileName);

            //Setup encryption cert, encrypt sensitive dbpassword, and update the AppSettings file with the new config overrides
            SetupComponentEncryptionCertificateForComponent(dbProjectConfig, ServiceNamesEnum.SOTICONNECTDATABASE, true, false, encryptionCertPath);
            EncryptSensitiveConfigForServiceInServiceConfigs(ServiceNamesEnum.SOTICONNECTDATABASE, new Dictionary<string, string>
            {
                { "dbPasswordSecured", configurations.SQLPassword }
            });

            AppConfigHelper.UpdateAppSettingsConfig(dbProjectAppSettingsSourcePath, dbProjectConfig.ConfigOverrides, null);
        }
    }
}
