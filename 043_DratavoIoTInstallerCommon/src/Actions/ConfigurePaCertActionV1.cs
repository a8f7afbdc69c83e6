/*
 * Root export for versions before 2025.0.0: writes cacert.pem using the clear password and records
 * both its relative path and the encrypted password as config overrides.
 */
#nullable enable
using System.IO;
using Dratavo.IoT.Common.HostAccess;

namespace Dratavo.IoT.Installer.Common.Actions;

public class ConfigurePaCertActionV1 : ConfigurePaCertActionBase
{
    protected override void ExportRoot(
      ServiceConfig serviceConfig,
      CertificateHelper certHelper,
      string certFolderPath,
      string clearPassword,
      string encryptedPassword,
      FileContainer container)
    {
        string certPemPath = Path.Combine(certFolderPath, "cacert.pem");
        string absPathToCaPem = container.ResolvePath(certPemPath);

        certHelper.ExportRoot(absPathToCaPem, clearPassword, true, false, true);
        serviceConfig.ConfigOverrides["caCertPasswordSecured"] = encryptedPassword;
        // The relative path is stored here, not the container-resolved one used for writing.
        serviceConfig.ConfigOverrides["cacert"] = certPemPath;
    }
}
