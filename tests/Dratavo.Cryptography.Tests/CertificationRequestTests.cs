using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Cryptography.ASN1;
using Dratavo.Cryptography.PKCS10;
using Xunit;

namespace Dratavo.Cryptography.Tests
{
    public class CertificationRequestTests
    {
        private static byte[] CreateCsr(RSA key)
        {
            var request = new CertificateRequest("CN=device-42, O=Dratavo", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            // This is the challengePassword attribute, which Decode must expose as
            // ChallengePassword.
            request.OtherRequestAttributes.Add(new AsnEncodedData("1.2.840.113549.1.9.7", DER.EncodePrintableString("one-time secret")));
            return request.CreateSigningRequest();
        }

        [Fact]
        public void Decode_ReadsSubjectKeyUsageChallengeAndKey()
        {
            using var key = RSA.Create(2048);

            var request = CertificationRequest.Decode(CreateCsr(key));

            Assert.Equal("CN=device-42, O=Dratavo", request.Subject.Name);
            Assert.Equal(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, request.KeyUsages);
            Assert.Equal("one-time secret", request.ChallengePassword);
            Assert.Equal(key.ExportParameters(false).Modulus, ((RSA)request.PublicKey).ExportParameters(false).Modulus);
        }

        [Fact]
        public void Decode_RejectsATamperedSignature()
        {
            using var key = RSA.Create(2048);
            var csr = CreateCsr(key);
            // The last byte of the DER lies in the signature value. Flipping all its bits keeps
            // the structure parseable, so only signature verification can make Decode throw.
            csr[csr.Length - 1] ^= 0xFF;

            Assert.Throws<CryptographicException>(() => CertificationRequest.Decode(csr));
        }
    }
}
