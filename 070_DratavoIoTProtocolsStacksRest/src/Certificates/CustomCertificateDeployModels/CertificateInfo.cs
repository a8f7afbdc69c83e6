/*
 * Plain holder for one certificate entry: its type, purpose, index, issuer common name and serial
 * number, all settable without checks.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels
{
    public class CertificateInfo
    {
        public CertificateType Type { get; set; }
        public CertificatePurpose Purpose { get; set; }
        public int Index { get; set; }
        public string? CN { get; set; }                  // IssuerCN
        public string? SerialNumber { get; set; }
    }
}
