/*
 * Generates and wires up the certificates for one service. A random password is encrypted for the
 * config. A component certificate is written as cert.pfx under a versioned folder. Exporting the
 * root is handed to a subclass through the abstract ExportRoot. The resulting relative paths and
 * the encrypted password go into the service's ConfigOverrides, which are then written into its
 * app settings JSON.
 */
#nullable enable

using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Installer.Common.Configuration;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.IoT.Installer.Common.Actions;

public abstract class ConfigurePaCertActionBase
{
    protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public async Task ConfigurePaCertsAsync(
      InstallerConfigs installerConfigs,
      CertificateHelper certHelper,
      ServiceNamesEnum serviceName,
      FileContainer container)
    {
      var serviceConfig = installerConfigs.ServiceConfigs[serviceName];
      string appSettingsDestinationPath = serviceConfig.AppSettingsDestinationPath;
      // A fresh GUID string is the clear password for the exported certificate files on each call;
      // only its encrypted form is placed in ConfigOverrides by this method.
      string clearPassword = Guid.NewGuid().ToString();
      string relativePathForEncryptionNodeFile = Paths.GetCertificateFilePath(appSettingsDestinationPath, "encryption-certificate.pfx");
      string absolutePathForEncryptionNodeFile = container.ResolvePath(relativePathForEncryptionNodeFile);
      // Encryption uses the service's RSAKeySecured together with encryption-certificate.pfx,
      // resolved through the container from the service's settings path.
      string passwordEnc = new ConfigEncryptionUtility(serviceConfig.RSAKeySecured, absolutePathForEncryptionNodeFile).EncryptConfigValue(clearPassword);
      var version = VersionHelper.GetPAVersion(appSettingsDestinationPath, container);
      var (certSubject, certSan) = CertificateHelper.BuildCertSubjectNames(serviceName, serviceConfig.ConfigOverrides);
      certHelper.ImportRoot(installerConfigs.ImportedRootCertificatePfx, installerConfigs.RootCertificatePassword);

      string certFolderPath = InstallerHelper.BuildCertFolderPathRelativeToExec(
                                installerConfigs.InstallDir,
                                serviceConfig.RelativePath,
                                version);

      // certPfxPath stays relative and is what goes into config, while absPathToCertPfx, resolved
      // through the container, is where the file is written.
      string certPfxPath = Path.Combine(certFolderPath, "cert.pfx");
      string absPathToCertPfx = container.ResolvePath(certPfxPath);
      certHelper.GenerateAndExportComponentCertsForPa(serviceConfig.ServiceName, certSubject, certSan, clearPassword, absPathToCertPfx);

      ExportRoot(serviceConfig, certHelper, certFolderPath, clearPassword, passwordEnc, container);

      // Any keys ExportRoot added, plus these two, are all in ConfigOverrides before the JSON
      // update below, so that update has to stay last.
      serviceConfig.ConfigOverrides["cert"] = certPfxPath;
      serviceConfig.ConfigOverrides["certPasswordSecured"] = passwordEnc;

      AppConfigHelper.UpdateAppSettingsConfig(
          container.ResolvePath(Paths.GetPathForAppConfigJson(appSettingsDestinationPath)),
          serviceConfig.ConfigOverrides,
          null);
    }

    /// <summary>
    /// Subclasses write the root certificate into certFolderPath and record its keys in
    /// serviceConfig.ConfigOverrides; both the clear and the encrypted password are passed so each
    /// subclass can choose what it needs.
    /// </summary>
    protected abstract void ExportRoot(
      ServiceConfig serviceConfig,
      CertificateHelper certHelper,
      string certFolderPath,
      string clearPassword,
      string encryptedPassword,
      FileContainer container);
}
