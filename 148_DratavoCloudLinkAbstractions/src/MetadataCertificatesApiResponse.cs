/*
 * Plain holder for two certificate strings, with no serialization attributes or logic.
 */
namespace Dratavo.CloudLink.Abstractions
{
    public sealed class MetadataCertificatesApiResponse
    {
        public string EncryptionCertificate { get; set; }

        public string SignatureValidationCertificate { get; set; }
    }
}
