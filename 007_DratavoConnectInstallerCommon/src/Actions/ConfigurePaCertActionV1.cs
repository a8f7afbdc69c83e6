/*
 * Exports the root certificate as cacert.pem in the certificate folder, with the path resolved
 * through the file container. It exports with the clear password, with CRL and PEM output on and
 * P12 off, then records the encrypted password and the path in the service's ConfigOverrides.
 */
using System.IO;
using Dratavo.Connect.Common.HostAccess;

namespace Dratavo.Connect.Installer.Common.Actions
{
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
            var caCertPathRelative = Path.Combine(certFolderPath, "cacert.pem");
            var caCertPathResolved = container.ResolvePath(caCertPathRelative);
            certHelper.ExportRootPem(caCertPathResolved, clearPassword, exportCrl: true, exportP12: false, exportPem: true);
            serviceConfig.ConfigOverrides["caCertPasswordSecured"] = encryptedPassword;
            // The relative path is stored, not the resolved one.
            serviceConfig.ConfigOverrides["cacert"] = caCertPathRelative;
        }
    }
}
