/*
 * Provisions a service's certificate in a fixed order. It makes a random GUID password and
 * encrypts it with the service's encryption certificate, imports the supplied root, and generates
 * the component PFX into a version-specific folder. It then hands off to the subclass's ExportRoot
 * and finally writes the certificate path and encrypted password into the service's app settings
 * JSON. Subclasses supply only ExportRoot, so the component certificate always exists before the
 * hook runs and the config is written after it. Paths are built as the container sees them and
 * turned into host paths with ResolvePath before any file is touched.
 */
using Serilog;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Installer.Common.Configuration;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common.Actions
{
    public abstract class ConfigurePaCertActionBase
    {
        /// <summary>
        /// The reflection runs in this class's static initializer, so the logger context is always
        /// ConfigurePaCertActionBase, even when a subclass is the caller.
        /// </summary>
        protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// Flavor-specific step executed AFTER the component cert has been generated.
        protected abstract void ExportRoot(
            ServiceConfig serviceConfig,
            CertificateHelper certHelper,
            string certFolderPath,
            string clearPassword,
            string encryptedPassword,
            Dratavo.Connect.Common.HostAccess.FileContainer container);

        /// <summary>
        /// Although declared async, the body awaits nothing, so all work finishes synchronously
        /// before the returned task completes.
        /// </summary>
        public async Task ConfigurePaCertsAsync(InstallerConfigs installerConfigs, CertificateHelper certHelper, Dratavo.Connect.Common.Installer.ServiceNamesEnum serviceName, Dratavo.Connect.Common.HostAccess.FileContainer container)
        {
            var serviceConfig = installerConfigs.ServiceConfigs[serviceName];
            var appSettingsDestPath = serviceConfig.AppSettingsDestinationPath;

            // 1. Common Logic: Generation of Password
            var emptyPassword = System.Guid.NewGuid().ToString();

            // 2. Common Logic: Encryption setup
            var encryptionCertificatePath = Dratavo.Connect.Common.LocalSettings.Paths.GetCertificateFilePath(appSettingsDestPath, "encryption-certificate.pfx");
            // ResolvePath maps the container-relative location to where the file sits on the host,
            // because this process opens the certificate file directly.
            var hostEncryptionCertificatePath = container.ResolvePath(encryptionCertificatePath);
            var configEncryptionUtility = new Dratavo.Connect.Common.Encryption.ConfigEncryptionUtility(serviceConfig.RSAKeySecured, hostEncryptionCertificatePath);
            // Only this encrypted form is written to config; the clear GUID goes only to
            // certificate generation and to ExportRoot.
            var emptyPasswordEncrypted = configEncryptionUtility.EncryptConfigValue(emptyPassword);
            Dratavo.Connect.Common.ProductVersion paVersion = VersionHelper.GetPAVersion(appSettingsDestPath, container);
            var (subjectName, alternativeNames) = CertificateHelper.BuildCertSubjectNames(serviceName, serviceConfig.ConfigOverrides);

            // 3. Common Logic: Root Import
            certHelper.ImportRoot(installerConfigs.ImportedRootCertificatePfx, installerConfigs.RootCertificatePassword);

            // 4. Common Logic: Path resolution, generation, and config updates
            string certFolderPath = InstallerHelper.BuildCertFolderPathRelativeToExec(installerConfigs.InstallDir, serviceConfig.RelativePath, paVersion);
            // containerCertPath is the path the service will see and is what goes into the "cert"
            // override; hostCertPath is where the installer writes the file now.
            string containerCertPath = Path.Combine(certFolderPath, "cert.pfx");
            string hostCertPath = container.ResolvePath(containerCertPath);

            // Must run before ExportRoot, which is documented as acting after the component cert
            // has been generated.
            certHelper.GenerateAndExportComponentCertsForPa(
                serviceConfig.ServiceName,
                subjectName,
                alternativeNames,
                emptyPassword,
                hostCertPath);

            // --- THE HOOK ---
            // Common Logic surrendered to the specific flavor
            ExportRoot(serviceConfig, certHelper, certFolderPath, emptyPassword, emptyPasswordEncrypted, container);

            // These assignments replace any existing "cert" and "certPasswordSecured" entries, and
            // the whole override map is then written to the app settings file.
            serviceConfig.ConfigOverrides["cert"] = containerCertPath;
            serviceConfig.ConfigOverrides["certPasswordSecured"] = emptyPasswordEncrypted;
            AppConfigHelper.UpdateAppSettingsConfig(
                container.ResolvePath(Paths.GetPathForAppConfigJson(appSettingsDestPath)),
                serviceConfig.ConfigOverrides);
        }
    }
}
