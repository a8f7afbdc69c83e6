/*
 * Finishes an installation by writing data the installed services read at startup: the initial
 * administrator user and API clients, the root and component certificates, and product version
 * records in the management server (MS) and file store (FS) databases and in local settings
 * folders. It also starts the installed Windows services through the watchdog and loads a failover
 * instance's configuration from an active instance. All methods read the shared `configurations`
 * object, and most branch on its per-service `Install` flags. The instance certificate step
 * fetches one save-certificate action and passes it to the static MS, FS and LS helpers, which
 * share the `DetermineRootThumbprint` rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Dbus;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Common.Services.Failover;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models;
using Serilog;
using Dratavo.Connect.Common.Certificate;

namespace Dratavo.Connect.Installer.Common
{
    public partial class Installer
    {
        #region Add initial user and certificates to DB
        /// <summary>
        /// Runs only when the management server is being installed. The password is hashed before
        /// anything reaches the database, and the username check comes before the first database
        /// write, so a wrong name leaves the database untouched.
        /// </summary>
        private void AddInitialUser()
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                string initialUserUsername = configurations.InitialUserUsername;
                Log.Debug("Adding initial user: {Username}", initialUserUsername);
                string initialUserPassword = configurations.InitialUserPassword;
                PasswordHashingService passwordHashingService = new PasswordHashingService(new PasswordHashingConfig());
                string hashedPassword = passwordHashingService.HashPassword(initialUserPassword);
                (string connectionString, string _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");

                // `Equals` here is ordinal and case-sensitive, so "administrator" is rejected. A
                // null username throws a NullReferenceException on this line instead of the
                // explicit message below.
                if (!initialUserUsername.Equals("Administrator"))
                {
                    Log.Error("Invalid initial user name provided. Initial username needs to be Administrator");
                    throw new Exception("Invalid initial user name provided. Initial username needs to be Administrator");
                }

                // The must-change-password flag from the configuration is passed through
                // unchanged.
                SQLHelperSync.AddUser(connectionString, initialUserUsername, hashedPassword, "Administrator", configurations.InitialUserMustChangePassword);

                // An API client is added only when a client id is configured. A missing secret is
                // passed to `AddApiClient` as it stands, without encryption.
                if (!string.IsNullOrEmpty(configurations.InitialClientId))
                {
                    Log.Debug("Adding initial clientid and secret");
                    if (!string.IsNullOrEmpty(configurations.InitialClientSecret))
                    {
                        // Overwrites the configuration value with its encrypted form, so any later
                        // read of `InitialClientSecret` sees the encrypted text.
                        configurations.InitialClientSecret = installerEncryptor.EncryptDatabaseData(configurations.InitialClientSecret);
                    }
                    // Stored with the label "from installer" and marked as not editable.
                    SQLHelperSync.AddApiClient(connectionString, "from installer", configurations.InitialClientId,
                        configurations.InitialClientSecret, isEditable: false);
                }
            }
        }

        /// <summary>
        /// Runs only for a management server install. `Enum.GetName` turns each enum member into
        /// its member name, so the helper receives plain strings such as "root" and "Http", along
        /// with the protector used for database data.
        /// </summary>
        private void UpdateExistingCertificateData()
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                SQLHelperSync.UpdateEmptyCertificateDataFromInstaller(
                    InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1,
                    Enum.GetName(typeof(CertificateType), CertificateType.root),
                    Enum.GetName(typeof(ComponentType), ComponentType.ManagementServer),
                    Enum.GetName(typeof(Protocol), Protocol.Http),
                    installerEncryptor.DatabaseDataProtector);
            }
        }

        /// <summary>
        /// Works in four stages: MS certificates when MS is installed, FS certificates when FS is
        /// installed, FS component certificates (the helper checks for them itself), and LS
        /// component certificates unless this is a failover install or update that is not a
        /// migration.
        /// </summary>
        private async Task AddCertificatesToDbAsync()
        {
            // A single action instance is used for every certificate write in this method and in
            // the static helpers it calls.
            var saveCertActionDelegate = actionFactory.GetSaveCertificateFromInstallerAction(null);
            // Falls back to "root.pfx" when the configured path is null, blank or ends in a
            // directory separator, because `Path.GetFileName` then yields null or an empty string.
            string certificateFileName = Path.GetFileName(configurations.RootCertificateFilePath);
            if (string.IsNullOrWhiteSpace(certificateFileName))
            {
                certificateFileName = "root.pfx";
            }
            // Loaded before either branch because the FS section needs the root certificate even
            // when MS is not installed in this run.
            var rootCertificate = certificateHelper.GetRootCertificate().Item1;
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                Log.Debug("Adding root certificate to db");

                (string connectionString, string connectionStringLoggable) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
                Log.Debug("{CertificateFileName} to be saved in db {ConnectionStringLoggable}", certificateFileName, connectionStringLoggable);

                // The checks run in order: failover first, then restore from backup, then reuse of
                // the root already in the database. Only when none applies is the full root
                // certificate saved with its configured password.
                if (IsFailoverInstallation())
                {
                    Log.Debug("Skip adding root cert and fs api token cert to db because this is failover installation");
                }
                else if (configurations.SetupMethod == InstallMode.RestoreBackup)
                {
                    Log.Debug($"Skip adding root cert because this is restoring an installation from backup");
                }
                else if (configurations.RootCertMode == RootCertificateMode.UseExistingInDb)
                {
                    Log.Debug($"Skip adding root cert, use the one present in DB");
                }
                else
                {
                    var rootCertType = ConnectRootCertificateDefaults.CertificateType;

                    var saveCertActionExtraArgs = new SaveCertificateFromInstallerActionBase.ExtraArgs()
                    {
                        Component = Enum.GetName(typeof(ComponentType), ConnectRootCertificateDefaults.ComponentType),
                        ComponentId = null,
                        ConnectedTo = Enum.GetName(typeof(ComponentType), ConnectRootCertificateDefaults.ComponentTypeConnectedTo),
                        LinkedRootThumbprint = null,
                    };
                    
                    // The certificate type name is passed both as the type and as the description,
                    // and the root's own thumbprint is recorded as its root thumbprint.
                    await saveCertActionDelegate.SaveCertificateFromInstallerAsync(connectionString,
                        rootCertificate,
                        Enum.GetName(typeof(CertificateType), rootCertType), certificateFileName, configurations.RootCertificatePassword,
                        Enum.GetName(typeof(CertificateType), rootCertType),
                        Enum.GetName(typeof(Protocol), ConnectRootCertificateDefaults.Protocol),
                        rootCertificate.Thumbprint,
                        installerEncryptor.DatabaseDataProtector, saveCertActionExtraArgs);
                }

                // Deactivation of the previous MS HTTP certificate is skipped only for failover.
                // It still runs for restore-from-backup and for reuse of the root in the database.
                if (!IsFailoverInstallation())
                {
                    await SQLHelper.DeactivatePreviousHttpCertificateAsync(connectionString, ComponentType.ManagementServer);
                }

                // MS component certificates are written in every MS branch, including failover.
                await AddMsComponentCertsToDbAsync(configurations, installerEncryptor, certificateHelper, saveCertActionDelegate);
            }

            // Independent of the MS section, so an FS-only install still records the root
            // certificate in the FS database.
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].Install)
            {
                (string connectionString, string _) = InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService");
                // The FS database receives the exported record rather than the full root
                // certificate, saved with an empty password and the FS data protector.
                var rootCertRecord = certificateHelper.ExportPublicPart(rootCertificate);
                await saveCertActionDelegate.SaveCertificateFromInstallerAsync(connectionString,
                    rootCertRecord,
                    Enum.GetName(typeof(CertificateType), CertificateType.root), certificateFileName, string.Empty,
                    Enum.GetName(typeof(CertificateType), CertificateType.root),
                    Enum.GetName(typeof(Protocol), Protocol.Http),
                    rootCertificate.Thumbprint,
                    installerEncryptor.DatabaseFsDataProtector);

                // The out flag decides whether the current FS key certificate and signer token are
                // written. When it is false, both writes below are skipped.
                var (certificate, password, signerTokenApiKey) = certificateHelper.GetCurrentFileStoreKekInfo(out var exists);
                if (exists)
                {
                    Log.Debug("Adding Fs encryption certificates to db");
                    // The certificate goes into the FS app configs entry named
                    // "CacheConfigSerialized", and the signer token is saved as the encryption key
                    // "FS_KEK".
                    StoreCertInAppConfigs(certificate, connectionString, "CacheConfigSerialized", true, password);
                    SQLHelperSync.AddOrUpdateEncryptionKey(connectionString, "FS_KEK", signerTokenApiKey);
                }

                // The first call works on the FS database. The second works on the MS database for
                // the FileStoreService component, and it runs even when MS is not installed in
                // this run.
                await SQLHelper.DeactivatePreviousHttpCertificateAsync(connectionString);
                await SQLHelper.DeactivatePreviousHttpCertificateAsync(
                    InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer").Item1,
                    ComponentType.FileStoreService);
            }

            // Add Fs component certificates
            await AddFsComponentCertsToDbAsync(configurations, installerEncryptor, certificateHelper, saveCertActionDelegate);

            // Example of the condition: a non-failover setup adds LS certificates; a failover
            // install or update with `FailoverConfigInstallAsMigration` true also adds them; a
            // failover install or update with it false skips them.
            if (!(IsFailoverInstallOrUpdate(configurations.SetupMethod) && !configurations.FailoverConfigInstallAsMigration))
            {
                // The LS certificates use a protector built from the logging service connection
                // configuration rather than the installer encryptor.
                BaseDataProtector lsDataProtector =
                    InstallerExtras.GetConnectionStringDataProtector(configurations, "DratavoConnectLoggingService");

                await AddLsComponentCertsToDbAsync(configurations, lsDataProtector, certificateHelper, saveCertActionDelegate);
            }
        }

        /// <summary>
        /// Public and static, so it can be called without an installer instance. The MS entry of
        /// `ComponentCertificates` is indexed directly, so it must exist, unlike the FS and LS
        /// entries, which are looked up with `TryGetValue`.
        /// </summary>
        public static async Task AddMsComponentCertsToDbAsync(
            InstallerConfigs installerConfigs, InstallerEncryptor installerEncryptor, 
            CertificateHelper certificateHelper, SaveCertificateFromInstallerActionBase saveCertActionDelegate)
        {
            var connStr = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectManagementServer")
                .Item1;
            var rootCert = certificateHelper.GetRootCertificate().Item1;

            foreach (var componentCert in certificateHelper.ComponentCertificates[ServiceNamesEnum.SOTICONNECTMS])
            {
                (string componentRootThumbprint, string componentLinkedRootThumbprint) = DetermineRootThumbprint(componentCert, rootCert.Thumbprint);
                Log.Debug("Adding MS component certificate to db: {ComponentCertName}", componentCert.Name);

                // Only MS certificates carry extra arguments: the component id, the component it
                // connects to, and the linked root thumbprint from `DetermineRootThumbprint`.
                var saveCertActionExtraArgs = new SaveCertificateFromInstallerActionBase.ExtraArgs()
                {
                    Component = Enum.GetName(typeof(ComponentType), ComponentType.ManagementServer),
                    ComponentId = componentCert.ComponentId,
                    ConnectedTo = Enum.GetName(typeof(ComponentType), componentCert.ComponentConnectedTo),
                    LinkedRootThumbprint = componentLinkedRootThumbprint,
                };

                // The description is built from enum names with double spaces. For example, an
                // Http server certificate connected to FileStoreService gives "ManagementServer
                // Http server  certificate FileStoreService".
                await saveCertActionDelegate.SaveCertificateFromInstallerAsync(connStr,
                    componentCert.Cert,
                    Enum.GetName(typeof(CertificateType), componentCert.CertificateType),
                    componentCert.Name, componentCert.ClearPassword,
                    $"{Enum.GetName(typeof(ComponentType), ComponentType.ManagementServer)}  {componentCert.Protocol} {componentCert.CertificateType}  certificate {componentCert.ComponentConnectedTo}",
                    Enum.GetName(typeof(Protocol), componentCert.Protocol),
                    componentRootThumbprint,
                    installerEncryptor.DatabaseDataProtector, saveCertActionExtraArgs);
            }
        }

        /// <summary>
        /// Does nothing when no FS component certificates were prepared.
        /// </summary>
        public static async Task AddFsComponentCertsToDbAsync(
            InstallerConfigs installerConfigs, InstallerEncryptor installerEncryptor,
            CertificateHelper certificateHelper, SaveCertificateFromInstallerActionBase saveCertActionDelegate)
        {
            if (certificateHelper.ComponentCertificates.TryGetValue(ServiceNamesEnum.SOTICONNECTFSS, out var fsComponentCertificates))
            {
                var rootCert = certificateHelper.GetRootCertificate().Item1;
                // For the thumbprint below, a root-type certificate among the FS component
                // certificates takes precedence. The system root's thumbprint is used otherwise,
                // and an empty string if that is null.
                var fsConnectionString = InstallerExtras.GetConnectionStringFromConfig(installerConfigs, "DratavoConnectFileStoreService").Item1;

                // Determine the system root thumbprint for Fs cluster certificates
                var fsRootCertThumbprint = fsComponentCertificates.FirstOrDefault(x =>
                    x.CertificateType == CertificateType.root)?.Cert.Thumbprint ?? rootCert.Thumbprint ?? string.Empty;

                // Each FS certificate gets its root thumbprint from `DetermineRootThumbprint`. The
                // linked root value is discarded, and no extra arguments are passed.
                foreach (var fsComponentCert in fsComponentCertificates)
                {
                    Log.Debug("Adding Fs certificates to db: {CertName}", fsComponentCert.Name);
                    var certDescription =
                        $"{Enum.GetName(typeof(ComponentType), ComponentType.FileStoreService)}  {fsComponentCert.Protocol} {fsComponentCert.CertificateType}  certificate {fsComponentCert.ComponentConnectedTo}";

                    (string componentRootThumbprint, _) = DetermineRootThumbprint(fsComponentCert, fsRootCertThumbprint);

                    await saveCertActionDelegate.SaveCertificateFromInstallerAsync(fsConnectionString,
                        fsComponentCert.Cert,
                        Enum.GetName(typeof(CertificateType), fsComponentCert.CertificateType),
                        fsComponentCert.Name, fsComponentCert.ClearPassword,
                        certDescription,
                        Enum.GetName(typeof(Protocol), fsComponentCert.Protocol),
                        componentRootThumbprint,
                        installerEncryptor.DatabaseFsDataProtector);
                }
            }
        }
        
        /// <summary>
        /// Stores at most one LS certificate in the logging service database.
        /// </summary>
        public static async Task AddLsComponentCertsToDbAsync(
            InstallerConfigs installerConfigs, BaseDataProtector lsDataProtector,
            CertificateHelper certificateHelper, SaveCertificateFromInstallerActionBase saveCertActionDelegate)
        {
            // Only handle the client certificate
            if (certificateHelper.ComponentCertificates.TryGetValue(ServiceNamesEnum.SOTICONNECTLS,
                    out var lsComponentCertificates))
            {
                // there should only be one client cert
                var lsComponentCert = lsComponentCertificates.FirstOrDefault(x =>
                    x.CertificateType == CertificateType.server);

                // Returns silently when no certificate of type server is present. A list with only
                // other types is treated the same as no list.
                if (lsComponentCert == null)
                {
                    return;
                }

                var lsConnectionString =
                    InstallerExtras.GetConnectionStringFromConfig(installerConfigs,
                        "DratavoConnectLoggingService").Item1;

                // The system root thumbprint is recorded directly, without
                // `DetermineRootThumbprint`, so the Websocket and external rules do not apply to
                // LS.
                var rootCert = certificateHelper.GetRootCertificate().Item1;

                Log.Debug("Adding Ls certificates to db: {Name}", lsComponentCert.Name);
                var certDescription =
                    $"{Enum.GetName(typeof(ComponentType), ComponentType.LoggingService)}  {lsComponentCert.Protocol} {lsComponentCert.CertificateType}";

                // Unlike the MS and FS helpers, this uses the caller-supplied LS protector.
                await saveCertActionDelegate.SaveCertificateFromInstallerAsync(lsConnectionString,
                    lsComponentCert.Cert,
                    Enum.GetName(typeof(CertificateType), lsComponentCert.CertificateType),
                    lsComponentCert.Name, lsComponentCert.ClearPassword,
                    certDescription,
                    Enum.GetName(typeof(Protocol), lsComponentCert.Protocol),
                    rootCert.Thumbprint,
                    lsDataProtector
                    );
            }
        }
        
        /// <summary>
        /// Determines the root thumbprint and the linked root thumbprint to record for a component certificate.
        /// </summary>
        private static (string componentRootThumbprint, string componentLinkedRootThumbprint) DetermineRootThumbprint(
            CertificateHelper.ComponentCertificate componentCert, string systemRootThumbprint)
        {
            // A null certificate yields no thumbprints at all.
            if (componentCert == null)
            {
                return (null, null);
            }

            // Checked before `IsExternal`, so a Websocket certificate is always recorded against
            // its own thumbprint, even when it is external.
            if (componentCert.Protocol == Protocol.Websocket)
            {
                return (componentCert.Cert.Thumbprint, null);
            }
            
            // An external certificate has no root thumbprint of its own; the system root is kept
            // only as the linked root. For example, with a system root "AB", the result is (null,
            // "AB").
            if (componentCert.IsExternal)
            {
                return (null, systemRootThumbprint);
            }
            
            // An internal non-Websocket certificate is rooted in the system root. With "AB", the
            // result is ("AB", null).
            return (systemRootThumbprint, null);
        }

        /// <summary>
        /// this will update the management server db's productinformation table to accurately show which version is
        /// currently installed. other server components (fs,ls) require this info on startup, and use the MS api to
        /// grab it
        /// </summary>
        private void UpdateProductInformation()
        {
            // The version is read once here and used by both the MS and FS sections.
            string newProductVersion = productVersion;
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                string productHash = productGitHash;
                string clusterHostname = configurations.ClusterHostName;
                (string connectionString, string _) =
                    InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");

                // Component id and cluster port identify this instance's row, which is updated
                // with its host name and the new version.
                string componentId = MsClusterizationHelpers.GetMsComponentId(configurations, false);
                string instanceHostName = configurations.InstanceHostName;
                int clusterPort = MsClusterizationHelpers.GetMsClusterPort(configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS]);

                Log.Debug("Updating instance info in db, componentId: {ComponentId} host: {Host} port: {Port} version: {NewVersion} ", componentId, instanceHostName,clusterPort ,newProductVersion);

                // The instance row is written for every MS install before the scenario check, so
                // the cluster failover update path records it too.
                SQLHelperSync.UpdateInstanceClusterComponent(connectionString, componentId, instanceHostName, clusterPort, newProductVersion);
                
                // The cluster failover MS update only refreshes the FQDN and returns early. The FS
                // version update below is then skipped even when FS is being installed.
                if (configurations.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate)
                {
                    UpdateMsFqdnOnFailoverInstallation();
                    return;
                }
                
                // Version, hash and cluster host name are passed together. Whether a write happens
                // is decided inside the helper.
                SQLHelperSync.UpdateMsProductInformationVersionIfRequired(connectionString, newProductVersion, productHash, clusterHostname);
            }

            // Also reached on an FS-only install, since it does not depend on the MS section.
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS].Install)
            {
                Log.Debug("Updating File Store Product Version in db, new version: {NewVersion} ", newProductVersion);
                SQLHelperSync.UpdateFsProductInformationVersionIfRequired(
                    InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectFileStoreService").Item1,
                    newProductVersion);
            }
        }
        
        /// <summary>
        /// Writes only the cluster host name. Version and hash in the product information are left
        /// as they were.
        /// </summary>
        private void UpdateMsFqdnOnFailoverInstallation()
        {
            var clusterHostname = configurations.ClusterHostName;
            
            (string connectionString, string _) =
                InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
            
            Log.Information("Updating MS Product Information -> FQDN for scenario: {ClusterFailoverMsUpdate}", MsUpdateScenario.ClusterFailoverMsUpdate);
            SQLHelperSync.UpdateMsProductInformationFqdnOnly(connectionString, clusterHostname);
        }

        /// <summary>
        /// This will store the newly installed version on the h drive locally for the different components. once
        /// started, each PA will read this and add RuntimeInstallMode and ProductVersion to the OutboxMessages to
        /// identify themselves when communicating with the management server.
        /// </summary>
        private void StoreProductInformationLocally()
        {
            // The store created without a directory receives the version first. Each installed
            // component in `PAsList` then gets its own copy.
            new ProductVersionStore(Serilog.Log.ForContext<ProductVersionStore>().Wrap()).SetProductVersion(productVersion);
            foreach (var component in configurations.ServiceConfigs
                         .Where(kvp => kvp.Value.Install)
                         .Select(kvp => kvp.Key))
            {
                // Installed services outside `PAsList` get no per-component version file.
                if (PAsList.Contains(component))
                {
                    // The argument is the component's app settings destination directory, not a
                    // service name.
                    StoreProductInformationLocallyForComponent(configurations.ServiceConfigs[component].AppSettingsDestinationPath);
                }
            }
        }

        /// <summary>
        /// This will store the newly installed version on the h drive locally for the given component. once started,
        /// all components will read this and add RuntimeInstallMode and ProductVersion to the OutboxMessages to
        /// identify themselves when communicating with the management server
        /// </summary>
        /// <param name="component">the component we're installing</param>
        private void StoreProductInformationLocallyForComponent(string component)
        {
            // The version file lives in the Settings subfolder of that directory, and the same
            // folder is passed both to the constructor and to the setter.
            var settingsDirectory = Path.Combine(component, "Settings");
            new ProductVersionStore(Serilog.Log.ForContext<ProductVersionStore>().Wrap(), settingsDirectory).SetProductVersionForComponent(productVersion, settingsDirectory);
        }

        /// <summary>
        /// This will sync the newly installed version on the h drive locally for fs and ls if they're on the same
        /// version as ms. once started, each PA will read this and add RuntimeInstallMode and ProductVersion to the
        /// OutboxMessages to identify themselves when communicating with the management server
        /// </summary>
        private async Task SyncProductInformationLocallyForAllPasAsync()
        {
            // We want to handle the edge case where fs or ls are installed or updated independently of ms but
            // synciing their product versions to ms's install settingdir might cause them to be on an incorrect
            // version, and due to ms's lack of patch, be on the wrong version unlockable. To avoid this, we will
            // iterate through all the PAs, see if we can read their versions, and only set a unified ProductVersion if
            // they're all on the same version (consistent lockable statuses within installation).

            var logger = Serilog.Log.ForContext<ProductVersionStore>().Wrap();

            // Iterates every registered service matching "SOTICONNECT", not only those installed
            // in this run, so separately installed components are compared too.
            foreach (var serviceDescription in serviceInstaller.GetServiceInfo("SOTICONNECT"))
            {
                // Service names that do not parse to a `ServiceNamesEnum` member are ignored, as
                // are services that are not in `PAsList`.
                if (!Enum.TryParse(serviceDescription.ServiceName, out ServiceNamesEnum serviceEnum))
                    continue;
                if (!PAsList.Contains(serviceEnum))
                    continue;

                // A PA with no entry in `ServiceConfigs` is skipped without being read, so it
                // never blocks the shared update.
                if (configurations.ServiceConfigs.TryGetValue(serviceEnum, out ServiceConfig config))
                {
                    try
                    {
                        var settingsDirectory = Path.Combine(config.AppSettingsDestinationPath, "Settings");
                        var pVersionString = new ProductVersionStore(logger, settingsDirectory).GetProductVersionForPA();
                        // `string.Equals` is ordinal. The first PA whose stored version differs,
                        // including a null read, ends the method without touching the shared
                        // version.
                        if (!string.Equals(productVersion, pVersionString))
                        {
                            Log.Debug("Found component {ServiceServiceName} is on different version {ComponentVersion}. Shared product version will not be updated.",
                                serviceDescription.ServiceName, pVersionString);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read failure is treated like a version mismatch: it is logged as a
                        // warning and the shared version stays as it is.
                        Log.Warning("Fail to read product version of {ServiceServiceName}: {ExMessage}. Shared product version will not be updated.",
                            serviceDescription.ServiceName, ex.Message);
                        return;
                    }
                }
            }

            // All PAs are at specified product version
            Log.Debug("All PAs of this installation are on same version, setting ProgramData ProductVersion = {ProductVersion}", productVersion);
            // Created without a directory, like the shared store written in
            // `StoreProductInformationLocally`.
            var sharedVersionStore = new ProductVersionStore(logger);

            // Retry if contention detected while writing to shared settings file
            // Design decision is to fail quietly at this stage, as the installation has reached a stable state
            const int maxAttempts = 10;
            // Up to 10 writes, each failure followed by a 100 ms delay, including after the last
            // one. If every attempt fails, the loop ends without throwing after roughly one second
            // of waiting.
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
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
        /// Runs only for MS installs. A new GUID is proposed, and whatever id the helper returns
        /// replaces it before it is written to the front-end file.
        /// </summary>
        private void AddOrFetchFrontEndClientID()
        {
            if (configurations.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                (string connectionString, string _) =
                    InstallerExtras.GetConnectionStringFromConfig(configurations, "DratavoConnectManagementServer");
                string clientId = Guid.NewGuid().ToString();
                // The client is named "Front End", is not editable, has a null secret and uses the
                // configured initial login timeout.
                clientId = SQLHelperSync.AddOrFetchApiClient(connectionString, "Front End", clientId,
                    null, isEditable: false, configurations.InitialFeLoginTimeoutInMin);

                string clientIdFilePath = Path.Combine(configurations.InstallDir, configurations.FrontEndClientIdRelativePath);
                // The JSON is built by string concatenation. A GUID gives, for example,
                // {"clientId":"<guid>"}.
                string fileContent = "{\"clientId\":\"" + clientId + "\"}";
                try
                {
                    // `WriteAllText` replaces any existing file. A failure is logged and rethrown,
                    // so the installation step fails.
                    File.WriteAllText(clientIdFilePath, fileContent);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to write client id to frontend file");
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts only those registered services whose names appear in `updatedServices`. The match
        /// is ordinal, and services start in registry order, not list order.
        /// </summary>
        private void StartServicesSelectivelyUpdated(List<string> updatedServices)
        {
            IEnumerable<ServiceDescription> serviceList = GetConnectServices();
            // The logged count is the number of requested names, which can differ from how many
            // matching services are actually started.
            Log.Debug("Starting {Count} services...", updatedServices.Count());

            foreach (ServiceDescription sc in serviceList)
            {
                if (updatedServices.Contains(sc.ServiceName))
                {
                    StatusUpdate("Starting " + sc.DisplayName + "...", NotificationTypeId.Information);
                    ServiceOperationResult operationResult = watchdogService.StartService(sc.ServiceName);
                    // The first failure throws with the watchdog's message, so services later in
                    // the list are not started.
                    if (!operationResult.Success)
                    {
                        Log.Error("{ScDisplayName} could not be started", sc.DisplayName);
                        throw new Exception(operationResult.FailMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Starts every registered Connect service except those named in `exclude`, stopping with
        /// an exception at the first failure.
        /// </summary>
        private void StartInstalledServices(string[] exclude = null)
        {
            IEnumerable<ServiceDescription> serviceList = GetConnectServices();
            if (exclude != null && exclude.Length > 0)
            {
                // `ExceptBy` compares by service name and also drops later entries that repeat a
                // name already returned.
                serviceList = serviceList.ExceptBy(exclude, x => x.ServiceName);
            }
            Log.Debug("Starting {Count} services...", serviceList.Count());

            foreach (ServiceDescription sc in serviceList)
            {
                StatusUpdate("Starting " + sc.DisplayName + "...", NotificationTypeId.Information);
                ServiceOperationResult operationResult = watchdogService.StartService(sc.ServiceName);
                if (!operationResult.Success)
                {
                    Log.Error("{ScDisplayName} could not be started", sc.DisplayName);
                    throw new Exception(operationResult.FailMessage);
                }
            }
        }

        /// <summary>
        /// Single lookup shared by both start methods; it returns the registered services matching
        /// "SOTICONNECT".
        /// </summary>
        private IEnumerable<ServiceDescription> GetConnectServices()
        {
            const string serviceName = "SOTICONNECT";
            var serviceList = serviceInstaller.GetServiceInfo(serviceName);

            return serviceList;
        }

        /// <summary>
        /// The key must contain both "listen" and "_port" (case-sensitive), and the value must
        /// parse as an Int32. For example, "http_listen_port"="8443" gives true and 8443, while
        /// "listen_port"="abc" gives false and 0.
        /// </summary>
        private bool IsAListenPort(KeyValuePair<string, string> kvp, out int port)
        {
            port = 0;
            // `Int32.TryParse` leaves port at 0 on failure and accepts signed values, so "-1" also
            // returns true.
            if (kvp.Key.Contains("listen") && kvp.Key.Contains("_port") && Int32.TryParse(kvp.Value, out port))
            {
                return true;
            }
            return false;
        }
        
        #region Failover

        /// <summary>
        /// Loads the system configuration from the active instance using the configured base URL,
        /// user and API client credentials and the imported root certificate, then applies it to
        /// this failover instance.
        /// </summary>
        private async Task LoadConfigFromFailoverConfigurationSourceAsync()
        {
            Log.Debug("Failover instance configuration loading");

            var config = configurations;
            var configLoaderService = new FailoverConfigLoaderService(new ActiveInstanceCredentialsDto()
            {
                BaseUrl = config.FailoverConfigSourceBaseUrl,
                UserName = config.FailoverConfigSourceUserName,
                UserPassword = config.FailoverConfigSourceUserPassword,
                ClientId = config.FailoverConfigSourceClientId,
                ClientSecret = config.FailoverConfigSourceClientSecret,
                RootCertificate = config.ImportedRootCertificatePfx,
            });

            // Validation compares against this installer's product version.
            var validationPrams = new FailoverConfigValidationParams()
            {
                ExpectedVersion = productVersion,
            };
            var validationResult = await configLoaderService.GetConfigAndValidateAsync(validationPrams).ConfigureAwait(false);

            var sysConfig = validationResult?.ConfigInformation?.SystemConfiguration;
            // A null result, null config information or null system configuration all end here,
            // before the status is checked.
            if (sysConfig == null)
                throw new Exception("Failover configuration is empty");
            // A configuration that is present but not valid also stops the install, with the
            // loader's failure details in the message.
            if (validationResult.ResultStatus != ConfigValidationStatuses.Valid)
                throw new Exception("Failover configuration is not valid: " +  validationResult.FailDetails);
            
            // Applied only after both checks pass.
            await ApplyConfigForFailoverInstanceAsync(sysConfig).ConfigureAwait(false);
        }
        #endregion
    }
}
