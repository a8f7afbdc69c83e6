/*
 * Holds the settings for importing a server certificate and binding it to a port, from a file with
 * its password or from an already loaded certificate. Set copies every property from another
 * instance onto this one.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Installer.Common
{
    public class CertificateImportAndBindInfo
    {
        public ServerCertificateMode Mode { get; set; }
        public string FilePath { get; set; }
        public string Password { get; set; }
        public string Port { get; set; }
        public string CertHash { get; set; }
        public string AppId { get; set; }
        public bool IsCustomRoot { get; set; } = false;

        public bool SkipBinding { get; set; } = false;
        public X509Certificate2? PreLoadedCertificate { get; set; } = default!;

        /// <summary>
        /// Overwrites all nine properties. The certificate reference is shared with the source, not
        /// cloned.
        /// </summary>
        public void Set(CertificateImportAndBindInfo o)
        {
            Mode = o.Mode;
            FilePath = o.FilePath;
            Password = o.Password;
            Port = o.Port;
            CertHash = o.CertHash;
            AppId = o.AppId;
            IsCustomRoot = o.IsCustomRoot;

            SkipBinding = o.SkipBinding;
            PreLoadedCertificate = o.PreLoadedCertificate;
        }
    }
}
