/*
 * Root export for versions from 2025.0.0: writes cacert.pem with a null password and records only
 * its relative path, so no caCertPasswordSecured key is set.
 */
#nullable enable
using System.IO;
using Dratavo.IoT.Common.HostAccess;

namespace Dratavo.IoT.Installer.Common.Actions;

public class ConfigurePaCertActionV2 : ConfigurePaCertActionBase
{
    protected override void ExportRoot(
      ServiceConfig serviceConfig,
      CertificateHelper certHelper,
      string certFolderPath,
      string clearPassword,
      string encryptedPassword,
      FileContainer container)
    {
        // Uses the same cacert.pem location under the certificate folder as V1.
        string certPemPath = Path.Combine(certFolderPath, "cacert.pem");
        string absPathToCaPem = container.ResolvePath(certPemPath);

        certHelper.ExportRoot(absPathToCaPem, null, false, false, false);
        serviceConfig.ConfigOverrides["cacert"] = certPemPath;
    }
}
