/*
 * Persists one CertificateInfo as a file in the certificate directory, using the ObjectPersister
 * base's Write and Read with the supplied data protector.
 */
using System.IO;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.NetStandardCommon.Encryption;
using Dratavo.IoT.NetStandardCommon.LocalSettings;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NGCommon.Certificate
{
    public class CertificateStore : ObjectPersister
    {
        /// <summary>
        /// For example, filename "server" maps to server.cdat under
        /// Paths.GetCertificateDirectoryPath().
        /// </summary>
        public CertificateStore(string filename, BaseDataProtector configDataProtector)
            : base(Path.Combine(Paths.GetCertificateDirectoryPath(), $"{filename}.cdat"), configDataProtector,
                GlobalLogManager.CreateLogWrapper<CertificateStore>())
        {
        }

        public void Save(CertificateInfo data)
        {
            Write(data);
        }

        public CertificateInfo Load()
        {
            return Read<CertificateInfo>();
        }
    }
}
