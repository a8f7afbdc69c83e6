/*
 * Extension methods that prepare InstallerConfigs for the clone workflows. LoadConfigsFromClone
 * applies a backup manifest to the installer settings for one machine. It restores the management
 * server root certificate and copies the cluster and tenant values. It marks each service for
 * install only when the backup has a component for it on that machine, then passes each such
 * service to ApplyInfoToServiceConfig for type-specific IDs, ports and certificates. The three
 * Configure methods set the install mode plus archive, SQL or key settings; update and restore
 * decode the password from Base64 into the archive key.
 */
using Dratavo.Connect.Common.Logging;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Serilog;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Installer;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

public static class InstallerConfigsCloneExtension
{
    private static readonly ILogger Log = new Dratavo.Connect.Common.Logging.LazyLogger(typeof(InstallerConfigsCloneExtension));

    public static void LoadConfigsFromClone(this InstallerConfigs configurations, string machineName, CloneContext clone)
    {
        configurations.SelectedInstanceToRestore = machineName;

        var manifest = clone.Manifest;

        // Try to rebuild our MS Root in our installer configs
        var msRootCertInfo = manifest.Certificates.FirstOrDefault(
            x => x.Protocol == Protocol.Ssl &&
                 x.CertificateType == CertificateType.root &&
                 x.ComponentType == ComponentType.ManagementServer);
        // The root is imported only when the SSL root entry exists and both its exported PFX and
        // password file are on disk. Otherwise RootCertMode and the related settings are left as
        // they were.
        var (frootFilePath, rootFilePasswordFilePath) = clone.GetTempPathForCert(msRootCertInfo?.Thumbprint);
        if (msRootCertInfo == null || !File.Exists(frootFilePath) || !File.Exists(rootFilePasswordFilePath))
        {
            Log.Warning("MS Root cert not found in the backup");
        }
        else
        {
            var rootFile = File.ReadAllBytes(frootFilePath);
            var rootFilePassword = File.ReadAllText(rootFilePasswordFilePath);
            configurations.RootCertMode = RootCertificateMode.ImportExisting;
            configurations.RootCertificateFilePath = frootFilePath;
            configurations.RootCertificatePassword = rootFilePassword;
            try
            {
                // Exportable and PersistKeySet keep the private key exportable and persisted after
                // loading. A load failure only logs, and the mode, file path and password set
                // above stay in place.
                configurations.ImportedRootCertificatePfx = new X509Certificate2(rootFile, rootFilePassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            }
            catch (Exception e)
            {
                Log.Warning(e, "MS Root cert cannot be opened");
            }
        }

        // Additional domain/hostname settings for UI presentation purpose
        var msComponent = manifest.ConnectComponents.OfType<MsComponentInfo>().FirstOrDefault(); // Expecting atmost one, there is no reason to have multiple MS
        // This is the first MS component in the whole manifest, not only on this machine. When it
        // is null, the PA port override later receives a null value and is skipped.
        if (msComponent == null)
        {
            Log.Warning("This backup does not contains any MS component at all. Default values will be used");
        }
        configurations.ClusterHostName = manifest.MsClusterFqdn;
        // The MS or FS branch below may fill this in from the backup. If neither does, it stays
        // empty for the user to enter.
        configurations.InstanceHostName = string.Empty; // Prompt for new host name
        configurations.TenantId = manifest.TenantId;

        // Time to apply config from backup
        var thisMachineComponents = clone.GetComponentsByMachineName(machineName).ToList();
        foreach (var (serviceName, serviceConfig) in configurations.ServiceConfigs)
        {
            // A component matches a service config when its ServiceName equals the enum member's
            // name. For example, a component with ServiceName "SOTICONNECTFSS" selects the
            // ServiceNamesEnum.SOTICONNECTFSS config.
            var infoFromBackup = thisMachineComponents.FirstOrDefault(x => x.ServiceName == serviceName.ToString());
            // Every service config gets Install assigned here, so a service with no component for
            // this machine in the backup is switched off even if it was enabled before.
            serviceConfig.Install = infoFromBackup != null;
            if (!serviceConfig.Install)
            {
                // We dont have info about presence thus it is not a clone candidate
                continue;
            }

            Log.Information("Service {ServiceNamesEnum} will be installed", serviceName);
            ApplyInfoToServiceConfig(configurations, clone, infoFromBackup, serviceConfig, msComponent);
        }
    }

    /// <summary>
    /// Dispatches on the component's runtime type; a type other than MS, LS, PA or FS changes
    /// nothing. For InstanceHostName, the MS branch always assigns it, while the FS branch fills it
    /// only when it is still empty. An MS on the same machine therefore ends with its FQDN,
    /// whatever order ServiceConfigs is iterated in.
    /// </summary>
    private static void ApplyInfoToServiceConfig(InstallerConfigs configurations,
                                                 CloneContext clone,
                                                 ConnectComponentInfo infoFromBackup,
                                                 ServiceConfig serviceConfig,
                                                 MsComponentInfo? msComponent)
    {
        var manifest = clone.Manifest;

        switch (infoFromBackup)
        {
            case MsComponentInfo msInfo:
            {
                configurations.InstanceHostName = msInfo.Fqdn;
                serviceConfig.LogServiceIp = configurations.InstanceHostName;
                SetConfigOverrideIfExists(serviceConfig, "ms_listenTo_cluster_port", msInfo.ClusterPort.ToString());
                SetConfigOverrideIfExists(serviceConfig, "ms_listenTo_pa_port", msInfo.PaCommPort.ToString());

                // Existing imports are discarded so the list holds only the backed-up HTTPS server
                // certificate. If the manifest has no such entry, loading stops with an exception.
                serviceConfig.CertificatesToImport.Clear();
                var httpsManagementCert = manifest.Certificates.FirstOrDefault(
                    x => x.Protocol == Protocol.Http &&
                         x.CertificateType == CertificateType.server &&
                         x.ComponentType == ComponentType.ManagementServer);
                if (httpsManagementCert == null)
                {
                    throw new InvalidOperationException("Invalid backup. Backup is missing info about ManagementServer HTTP certificates");
                }

                var httpsCertAndBindInfo = CreateCertificateImportBindInfo(clone, httpsManagementCert);
                serviceConfig.CertificatesToImport.Add(httpsCertAndBindInfo);

                break;
            }
            case LsComponentInfo lsInfo:
            {
                // componentId and hostaddress are written directly, so these keys are added even
                // when absent, unlike the guarded overrides. An empty FQDN makes hostaddress fall
                // back to the cluster host name.
                serviceConfig.ConfigOverrides["componentId"] = lsInfo.ComponentId;
                serviceConfig.ConfigInDbOverrides["hostaddress"] = string.IsNullOrEmpty(lsInfo.Fqdn) ? configurations.ClusterHostName : lsInfo.Fqdn;
                // A port of 0 or below counts as not recorded and falls back to 1234. For example,
                // HttpsPort 0 yields "1234", while 8443 yields "8443".
                var listenPort = lsInfo.HttpsPort > 0 ? lsInfo.HttpsPort : 1234;
                SetConfigOverrideIfExists(serviceConfig, "ls_listen_port", listenPort.ToString());
                break;
            }
            case PaComponentInfo paInfo:
                // PA points at the cluster host name and at the PA port of the first MS in the
                // manifest. With no MS, that port value is null and its override is skipped.
                serviceConfig.LogServiceIp = configurations.ClusterHostName;
                serviceConfig.ConfigOverrides["componentId"] = paInfo.ComponentId;
                SetConfigOverrideIfExists(serviceConfig, "pa_connectTo_ms_ip", configurations.ClusterHostName);
                SetConfigOverrideIfExists(serviceConfig, "pa_connectTo_ms_port", msComponent?.PaCommPort.ToString());
                break;
            case FsComponentInfo fsInfo:
            {
                // Fills the instance host only when no MS branch has set it yet.
                if (string.IsNullOrEmpty(configurations.InstanceHostName))
                {
                    configurations.InstanceHostName = fsInfo.Fqdn;
                }

                serviceConfig.LogServiceIp = configurations.ClusterHostName;
                serviceConfig.ConfigOverrides["componentId"] = fsInfo.ComponentId;
                // The root path comes from the manifest-wide value shared by every FS component,
                // not from the component itself.
                SetConfigOverrideIfExists(serviceConfig, "RootFolderName", manifest.FileStoreRootPath);
                SetConfigOverrideIfExists(serviceConfig, "PortHttp", fsInfo.HttpPort.ToString());
                SetConfigOverrideIfExists(serviceConfig, "PortHttps", fsInfo.HttpsPort.ToString());
                SetConfigOverrideIfExists(serviceConfig, "HostName", fsInfo.Fqdn);

                // Both the FS root-type and server-type HTTP certificate entries must exist, or
                // loading stops. The root-type entry is added first, then the server-type one.
                serviceConfig.CertificatesToImport.Clear();
                var httpsFsCert = manifest.Certificates.FirstOrDefault(
                    x => x.Protocol == Protocol.Http &&
                         x.CertificateType == CertificateType.root &&
                         x.ComponentType == ComponentType.FileStoreService);
                var httpsFsCertChainRootCert = manifest.Certificates.FirstOrDefault(
                    x => x.Protocol == Protocol.Http &&
                         x.CertificateType == CertificateType.server &&
                         x.ComponentType == ComponentType.FileStoreService);
                if (httpsFsCert == null || httpsFsCertChainRootCert == null)
                {
                    throw new InvalidOperationException("Invalid backup. Backup is missing info about FileStore HTTP certificates");
                }

                var httpsFsInfo = CreateCertificateImportBindInfo(clone, httpsFsCert);
                serviceConfig.CertificatesToImport.Add(httpsFsInfo);

                var httpsFsChainRootInfo = CreateCertificateImportBindInfo(clone, httpsFsCertChainRootCert);
                serviceConfig.CertificatesToImport.Add(httpsFsChainRootInfo);

                break;
            }
        }
    }

    // Apply these configs only if it creates any meaning
    private static void SetConfigOverrideIfExists(ServiceConfig config, string key, string? value)
    {
        // Null or empty values are skipped, so a missing value never blanks an existing setting.
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        // Only keys that already exist are updated, with ConfigOverrides checked before
        // ConfigInDbOverrides. For example, "PortHttp" present in both is written only to
        // ConfigOverrides, and a key found in neither is ignored.
        var configs = config.ConfigOverrides.ContainsKey(key) ? config.ConfigOverrides :
                      config.ConfigInDbOverrides.ContainsKey(key) ? config.ConfigInDbOverrides : null;
        if (configs != null)
        {
            configs[key] = value;
        }
    }

    private static CertificateImportAndBindInfo CreateCertificateImportBindInfo(CloneContext context, ManifestCertificateInfo infoFromBackup)
    {
        // IsCustomRoot is true only for the FileStore root certificate. Every entry built here
        // skips binding during restore.
        var isCustomRoot = infoFromBackup.ComponentType == ComponentType.FileStoreService && infoFromBackup.CertificateType == CertificateType.root;
        var certAndBindInfo = new CertificateImportAndBindInfo
        {
            IsCustomRoot = isCustomRoot,
            SkipBinding = true // Unless explicitly binding, dont bind during restore
        };

        // ServerCertificateMode
        if (infoFromBackup.InTrustStore)
        {
            // Continue to use store
            certAndBindInfo.Mode = ServerCertificateMode.UsePreInstalled;
            // A certificate still in the trust store is referenced by its thumbprint instead of by
            // a file.
            certAndBindInfo.CertHash = infoFromBackup.Thumbprint;
        }
        else
        {
            var (filePath, passwordPath) = context.GetTempPathForCert(infoFromBackup.Thumbprint);
            if (File.Exists(filePath) && File.Exists(passwordPath))
            {
                certAndBindInfo.Mode = ServerCertificateMode.LoadFromFile;
                certAndBindInfo.FilePath = filePath;
                certAndBindInfo.Password = File.ReadAllText(passwordPath);
            }
            else
            {
                // With neither store nor exported files, Mode keeps its default and no file path
                // or password is set. The entry is still returned and added by the caller.
                Log.Warning("{ManifestCertificateInfo} is missing and cannot be auto-filled", infoFromBackup);
            }
        }

        return certAndBindInfo;
    }


    public static void ConfigureForCreateBackup(this InstallerConfigs configs,
                                                string backupPath,
                                                string description,
                                                bool skipLogs,
                                                string sqlServer,
                                                string sqlUser,
                                                string sqlPass,
                                                bool integratedSec)
    {
        // Sets the install mode, archive folder, description, log-skipping flag and SQL connection
        // details for creating a backup. The SQL user and password are stored as given even when
        // integrated security is chosen.
        configs.SetupMethod = InstallMode.CreateBackup;
        configs.CloneArchiveDescription = description;
        configs.CloneArchivePath = backupPath;
        configs.CloneSkipLogs = skipLogs;

        configs.SQLServerHost = sqlServer;
        configs.SQLIntegratedSecurity = integratedSec;
        configs.SQLUsername = sqlUser;
        configs.SQLPassword = sqlPass;
    }

    public static void ConfigureForUpdateBackup(this InstallerConfigs configs,
                                                string backupPath,
                                                string backupPassword,
                                                string description)
    {
        configs.SetupMethod = InstallMode.UpdateBackup;
        configs.CloneArchiveDescription = description;
        // The backup file path is split so that its folder becomes CloneArchivePath and its file
        // name becomes CloneArchiveName.
        configs.CloneArchivePath = Path.GetDirectoryName(backupPath)!;
        configs.CloneArchiveName = Path.GetFileName(backupPath);

        try
        {
            // The password is the Base64 form of the archive key. Text that is not valid Base64
            // becomes an InvalidClonePassword error with a user-facing message.
            configs.CloneArchiveEncryptionKey = Convert.FromBase64String(backupPassword);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Backup password is in invalid format");
            throw new InstallerBaseException(InstallerErrorCode.InvalidClonePassword, "Please check that the file and password are correct, then try again.");
        }
    }

    public static void ConfigureForRestoreBackup(this InstallerConfigs configs,
                                                 string backupPath,
                                                 string backupPassword,
                                                 string? description)
    {
        // Follows the same steps as the update configuration, except for the install mode, and
        // here the description may be null.
        configs.SetupMethod = InstallMode.RestoreBackup;
        configs.CloneArchiveDescription = description;
        configs.CloneArchivePath = Path.GetDirectoryName(backupPath)!;
        configs.CloneArchiveName = Path.GetFileName(backupPath);

        try
        {
            configs.CloneArchiveEncryptionKey = Convert.FromBase64String(backupPassword);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Backup password is in invalid format");
            throw new InstallerBaseException(InstallerErrorCode.InvalidClonePassword, "Please check that the file and password are correct, then try again.");
        }
    }
}
