/*
 * Exports the root certificate to cacert.pem in the certificate folder, with no password and with
 * CRL, P12 and PEM output all off.
 */
using System.IO;
using Dratavo.Connect.Common.HostAccess;

namespace Dratavo.Connect.Installer.Common.Actions
{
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
            var caCertPathRelative = Path.Combine(certFolderPath, "cacert.pem");
            var caCertPathResolved = container.ResolvePath(caCertPathRelative);
            certHelper.ExportRootPem(caCertPathResolved, clearPassword: null, exportCrl: false, exportP12: false, exportPem: false);
            // Only the relative cacert path goes into ConfigOverrides, and no password entry is
            // written, although both password arguments are passed in.
            serviceConfig.ConfigOverrides["cacert"] = caCertPathRelative;
        }
    }
}
