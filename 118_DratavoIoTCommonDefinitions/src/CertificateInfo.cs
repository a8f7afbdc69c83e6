/*
 * Groups what is needed to locate and use one certificate: its file-store file, its password and
 * thumbprint, and the certificate type, protocol and component it applies to.
 */
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.NetStandardCommon;
using Dratavo.IoT.NetStandardCommon.Certificate;

namespace Dratavo.IoT.Common.Definitions
{
    public class CertificateInfo
    {
        public FileType Certificate { get; set; }   // file in file store
        public string Password { get; set; }
        public string Thumbprint { get; set; }
        public CertificateType CertificateType { get; set; }
        public Protocol Protocol { get; set; }
        public ComponentType Component { get; set; }
        
    }
}
