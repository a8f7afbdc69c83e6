/*
 * Extension methods that turn clone data into installer settings. LoadConfigsFromClone reads a
 * backup manifest for one machine and imports the Management Server gRPC root certificate from the
 * temp files named by the clone context. It copies the cluster host name and tenant, and marks
 * each service for install only if the backup holds a component with that service name on that
 * machine. It then applies per-component overrides and certificate bindings. The three Configure
 * methods set the install mode and archive fields for creating, updating or restoring a backup.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.LocalSettings;
using InfoFromBackup = Dratavo.IoT.Common.Cloning.ConnectComponentInfo;

// ReSharper disable once CheckNamespace
namespace Dratavo.IoT.Installer.Common.Services.Cloning
{
    public static class InstallerConfigsCloneExtension
    {
        private static readonly ILogger Log = new LazyLogger(typeof(InstallerConfigsCloneExtension));

        public static void LoadConfigsFromClone(this InstallerConfigs configurations, string machineName, CloneContext clone)
        {
            // The machine name selects the instance to restore and, further down, which backed-up
            // components apply.
            configurations.SelectedInstanceToRestore = machineName;

            //extract certificate from clone context
            var manifest = clone.Manifest;
            var msManifestCert = manifest.Certificates.FirstOrDefault(x =>
                x.Protocol == Protocol.Grpc &&
                x.CertificateType == CertificateType.Root &&
                x.ComponentType == ComponentType.ManagementServer);

            // The temp paths are requested even when no certificate entry exists, with a null
            // thumbprint; the check below decides before the files are read.
            var (crtPath, passwordPath) = clone.GetTempPathForCert(msManifestCert?.Thumbprint);

            // A missing manifest entry, certificate file or password file leaves all root
            // certificate settings untouched.
            if (msManifestCert == null || !System.IO.File.Exists(crtPath) || !System.IO.File.Exists(passwordPath))
            {
                Log.Warning("MS Root cert not found in the backup");
            }
            else
            {
                var crtBytes = System.IO.File.ReadAllBytes(crtPath);
                var pfxPassword = System.IO.File.ReadAllText(passwordPath);
                // Mode, path and password are set before the certificate is opened. A file that
                // fails to load therefore still leaves ImportExisting selected, with only
                // ImportedRootCertificatePfx unset.
                configurations.RootCertMode = RootCertificateMode.ImportExisting;
                configurations.RootCertificateFilePath = crtPath;
                configurations.RootCertificatePassword = pfxPassword;
                try
                {
                    // PersistKeySet keeps the private key stored after import, and Exportable
                    // allows it to be exported again.
                    configurations.ImportedRootCertificatePfx = new X509Certificate2(crtBytes, pfxPassword,
                        X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "MS Root cert cannot be opened");
                }
            }

            // Only the first MS component is used, and it may be null. PA services take their MS
            // port from it below.
            var msComponent = manifest.ConnectComponents.OfType<MsComponentInfo>().FirstOrDefault();
            if (msComponent == null)
            {
                Log.Warning("This backup does not contains any MS component at all. Default values will be used");
            }

            configurations.ClusterHostName = manifest.MsClusterFqdn;
            // MS components set this unconditionally and FS components only when it is empty, so
            // an MS FQDN wins whichever service is processed first.
            configurations.InstanceHostName = string.Empty;

            // Set TenantId from manifest
            configurations.TenantId = manifest.TenantId;

            var serviceInBackups = clone.GetComponentsByMachineName(machineName).ToList();
            foreach (var (serviceName, serviceConfig) in configurations.ServiceConfigs)
            {
                // Matching compares the backed-up ServiceName with the enum name of the key; for
                // example, key FileStoreServiceV2 matches a component whose ServiceName is
                // "FileStoreServiceV2".
                var infoFromBackup = serviceInBackups.FirstOrDefault(x => x.ServiceName == serviceName.ToString());
                // Services absent from the backup are switched off, even if they were enabled in
                // these configs before.
                serviceConfig.Install = infoFromBackup != null; //whether we should install service or not

                if (!serviceConfig.Install) continue; //no further config required

                Log.Information("Service {ServiceNamesEnum} will be installed", serviceName);
                ApplyInfoToServiceConfig(configurations, clone, infoFromBackup, serviceConfig, msComponent);
            }
        }

        private static void ApplyInfoToServiceConfig(
            InstallerConfigs configurations,
            CloneContext clone,
            InfoFromBackup infoFromBackup,
            ServiceConfig serviceConfig,
            MsComponentInfo msComponent)
        {
            var manifest = clone.Manifest;
            // Settings depend on the concrete component type; any other type leaves the service
            // config unchanged apart from Install.
            switch (infoFromBackup)
            {
                case MsComponentInfo msInfo:
                {
                    configurations.InstanceHostName = msInfo.Fqdn;
                    // The MS service logs to its own FQDN, while PA and FS services log to the
                    // cluster host name.
                    serviceConfig.LogServiceIp = configurations.InstanceHostName;

                    // Ports are written only when the service config already declares the key,
                    // through SetConfigOverrideIfExists.
                    SetConfigOverrideIfExists(serviceConfig, "ms_listenTo_cluster_port", msInfo.ClusterPort.ToString());
                    SetConfigOverrideIfExists(serviceConfig, "ms_listenTo_pa_port", msInfo.PaCommPort.ToString());

                    // The certificate list is rebuilt from the backup. A missing MS WebApi server
                    // certificate entry makes the whole load fail.
                    serviceConfig.CertificatesToImport.Clear();

                    var manifestCertToUpdate = manifest.Certificates.FirstOrDefault(x =>
                        x.Protocol == Protocol.WebApi &&
                        x.CertificateType == CertificateType.WebProvided &&
                        x.ComponentType == ComponentType.ManagementServer);

                    if (manifestCertToUpdate == null)
                    {
                        throw new InvalidOperationException("Invalid backup. Backup is missing info about ManagementServer HTTP certificates");
                    }

                    var bindInfo = CreateCertificateImportBindInfo(clone, manifestCertToUpdate);

                    serviceConfig.CertificatesToImport.Add(bindInfo);

                    break;
                }
                case LsComponentInfo lsInfo:
                    // componentId and hostaddress are assigned directly, so they are added even
                    // when the keys were not already present.
                    serviceConfig.ConfigOverrides["componentId"] = lsInfo.ComponentId;
                    // An empty LS FQDN falls back to the cluster host name.
                    serviceConfig.ConfigInDbOverrides["hostaddress"] = string.IsNullOrEmpty(lsInfo.Fqdn) ?
                        configurations.ClusterHostName :
                        lsInfo.Fqdn;
                    // A port of 0 or less falls back to 1234; for example, HttpsPort 0 writes
                    // "1234" when ls_listen_port exists.
                    var httpsPort = lsInfo.HttpsPort > 0 ? lsInfo.HttpsPort : 1234;
                    SetConfigOverrideIfExists(serviceConfig, "ls_listen_port", httpsPort.ToString());
                    break;
                case PaComponentInfo paInfo:
                    serviceConfig.LogServiceIp = configurations.ClusterHostName;
                    serviceConfig.ConfigOverrides["componentId"] = paInfo.ComponentId;
                    SetConfigOverrideIfExists(serviceConfig, "pa_connectTo_ms_ip", configurations.ClusterHostName);
                    // Without an MS component the value is null, SetConfigOverrideIfExists skips
                    // it, and the existing port setting stays.
                    SetConfigOverrideIfExists(serviceConfig, "pa_connectTo_ms_port", msComponent?.PaCommPort.ToString());
                    break;
                case FsComponentInfo fsInfo:
                {
                    if (string.IsNullOrEmpty(configurations.InstanceHostName))
                    {
                        configurations.InstanceHostName = fsInfo.Fqdn;
                    }
                    serviceConfig.LogServiceIp = configurations.ClusterHostName; //when dealing with FS
                    serviceConfig.ConfigOverrides["componentId"] = fsInfo.ComponentId;
                    // A null root path, or an empty FQDN for HostName, is skipped, so the
                    // service's existing values stay in place.
                    SetConfigOverrideIfExists(serviceConfig, "RootFolderName", manifest.FileStoreRootPath);
                    SetConfigOverrideIfExists(serviceConfig, "PortHttp", fsInfo.HttpPort.ToString());
                    SetConfigOverrideIfExists(serviceConfig, "PortHttps", fsInfo.HttpsPort.ToString());
                    SetConfigOverrideIfExists(serviceConfig, "HostName", fsInfo.Fqdn);

                    serviceConfig.CertificatesToImport.Clear();

                    var rootCert = manifest.Certificates.FirstOrDefault(x =>
                        x.Protocol == Protocol.WebApi &&
                        x.CertificateType == CertificateType.Root &&
                        x.ComponentType == ComponentType.FileStore);

                    var serverInfo = manifest.Certificates.FirstOrDefault(x =>
                        x.Protocol == Protocol.WebApi &&
                        x.CertificateType == CertificateType.WebProvided &&
                        x.ComponentType == ComponentType.FileStore);

                    // FS needs both its custom root and its server certificate entries; if either
                    // is missing the load aborts.
                    if (rootCert == null || serverInfo == null)
                    {
                        throw new InvalidOperationException("Invalid backup. Backup is missing info about FileStore HTTP certificates");
                    }

                    var rootCertBindInfo = CreateCertificateImportBindInfo(clone, rootCert);

                    serviceConfig.CertificatesToImport.Add(rootCertBindInfo);

                    var serverCertBindInfo = CreateCertificateImportBindInfo(clone, serverInfo);
                    serviceConfig.CertificatesToImport.Add(serverCertBindInfo);
                    break;
                }
            }
        }

        private static void SetConfigOverrideIfExists(ServiceConfig config, string key, string value)
        {
            // Null or empty values are ignored. The key is looked up in file overrides first, then
            // database overrides. A key found in neither is not added, so only settings the
            // service already declares change.
            if (string.IsNullOrEmpty(value)) return;
            var configOverrides = config.ConfigOverrides.ContainsKey(key) ? config.ConfigOverrides :
                config.ConfigInDbOverrides.ContainsKey(key) ? config.ConfigInDbOverrides : null;
            if (configOverrides != null)
            {
                configOverrides[key] = value;
            }
        }

        private static CertificateImportAndBindInfo CreateCertificateImportBindInfo(CloneContext context,
            ManifestCertificateInfo infoFromBackup)
        {
            // Only a File Store root certificate is flagged as a custom root, and binding is
            // skipped for every certificate built here.
            var isCustomRoot = infoFromBackup is
            {
                ComponentType: ComponentType.FileStore,
                CertificateType: CertificateType.Root
            };
            var bindInfo = new CertificateImportAndBindInfo
            {
                IsCustomRoot = isCustomRoot,
                SkipBinding = true
            };

            // A certificate already in the trust store is referenced by thumbprint. Otherwise it
            // is loaded from the extracted temp files. If those files are missing, the bind info
            // is returned without mode, path or password being set, and only a warning is logged.
            if (infoFromBackup.InTrustStore)
            {
                bindInfo.Mode = ServerCertificateMode.UsePreInstalled;
                bindInfo.CertHash = infoFromBackup.Thumbprint;
            }
            else
            {
                var (crtPath, passwordPath) = context.GetTempPathForCert(infoFromBackup.Thumbprint);
                if (System.IO.File.Exists(crtPath) && System.IO.File.Exists(passwordPath))
                {
                    bindInfo.Mode = ServerCertificateMode.LoadFromFile;
                    bindInfo.FilePath = crtPath;
                    bindInfo.Password = System.IO.File.ReadAllText(passwordPath);
                }
                else
                {
                    Log.Warning("{ManifestCertificateInfo} is missing and cannot be auto-filled", infoFromBackup);
                }
            }
            return bindInfo;
        }

        public static void ConfigureForCreateBackup(this InstallerConfigs configs, string backupPath, string description, bool skipLogs, string sqlServer, string sqlUser, string sqlPass, bool integratedSec)
        {
            configs.SetupMethod = InstallMode.CreateBackup;
            configs.CloneArchiveDescription = description;
            configs.CloneArchivePath = backupPath;
            configs.CloneSkipLogs = skipLogs;
            configs.SQLServerHost = sqlServer;
            configs.SQLIntegratedSecurity = integratedSec;
            configs.SQLUsername = sqlUser;
            configs.SQLPassword = sqlPass;
        }

        public static void ConfigureForUpdateBackup(this InstallerConfigs configs, string backupPath, string backupPassword, string description)
        {
            configs.SetupMethod = InstallMode.UpdateBackup;
            configs.CloneArchiveDescription = description;
            // The given path is split into folder and file name; for example, backups\site.bak
            // gives folder backups and name site.bak.
            configs.CloneArchivePath = System.IO.Path.GetDirectoryName(backupPath);
            configs.CloneArchiveName = System.IO.Path.GetFileName(backupPath);
            try
            {
                // The password is the Base64 form of the archive key bytes. Non-Base64 input is
                // logged and rethrown as InvalidClonePassword with a user-facing message.
                configs.CloneArchiveEncryptionKey = Convert.FromBase64String(backupPassword);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Backup password is in invalid format");
                throw new InstallerBaseException(InstallerErrorCode.InvalidClonePassword, "Please check that the file and password are correct, then try again.");
            }
        }

        public static void ConfigureForRestoreBackup(this InstallerConfigs configs, string backupPath, string backupPassword, string description)
        {
            configs.SetupMethod = InstallMode.RestoreBackup;
            configs.CloneArchiveDescription = description;
            configs.CloneArchivePath = System.IO.Path.GetDirectoryName(backupPath);
            configs.CloneArchiveName = System.IO.Path.GetFileName(backupPath);
            try
            {
                // Same Base64 key handling as for updating a backup.
                configs.CloneArchiveEncryptionKey = Convert.FromBase64String(backupPassword);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Backup password is in invalid format");
                throw new InstallerBaseException(InstallerErrorCode.InvalidClonePassword, "Please check that the file and password are correct, then try again.");
            }
        }
    }
}
