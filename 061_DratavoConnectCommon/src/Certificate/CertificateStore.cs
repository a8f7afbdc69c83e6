using System.IO;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.LocalSettings;
using Serilog;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Certificate
{
    /// <summary>
    /// A class that can store a certificate, its password, and its thumbprint onto local disk
    /// </summary>
    public class CertificateStore : ObjectPersister
    {
        /// <summary>
        /// The file path is the certificate directory joined with filename plus ".cdat", e.g.
        /// "http" becomes "http.cdat". configDataProtector goes to ObjectPersister.
        /// </summary>
        public CertificateStore(string filename, BaseDataProtector configDataProtector)
            : base(Path.Combine(Paths.GetCertificateDirectoryPath(), $"{filename}.cdat"), configDataProtector, GlobalLogManager.CreateLogWrapper<CertificateStore>())
        {
            
        }

        public void Save(CertificateInfo data)
        {
            Write(data);
        }

        /// <summary>
        /// Reads back the same file that Save writes.
        /// </summary>
        public CertificateInfo Load()
        {
            return Read<CertificateInfo>();
        }
    }
}
