using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace Dratavo.Cryptography.Tests
{
    public class CertificatesTests
    {
        private static SignedCms Sign(X509Certificate2 signer, X509Certificate2 extra = null)
        {
            var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes("payload")));
            // EndCertOnly embeds only the signer's own certificate, so FindSigner has to take the
            // CA from the collections it is given.
            var cmsSigner = new CmsSigner(signer) { IncludeOption = X509IncludeOption.EndCertOnly };
            if (extra != null)
            {
                cmsSigner.Certificates.Add(extra);
            }

            cms.ComputeSignature(cmsSigner);
            // Decoding the encoded bytes into a new SignedCms gives FindSigner the message as a
            // receiver would see it, not the object that computed the signature.
            var decoded = new SignedCms();
            decoded.Decode(cms.Encode());
            return decoded;
        }

        private static X509Certificate2 IssueWithKey(X509Certificate2 ca, string subject)
        {
            var csr = TestPki.CreateCsr(subject, out var key);
            return TestPki.Issue(ca, csr).CopyWithPrivateKey(key);
        }

        [Fact]
        public void FindSigner_ReturnsTheIssuerOfTheSigner()
        {
            using var ca = TestPki.CreateCa();
            using var signer = IssueWithKey(ca, "CN=device-7");

            var found = Certificates.FindSigner(Sign(signer), new[] { ca }, new X509Certificate2Collection(ca));

            Assert.Equal(ca.Thumbprint, found?.Thumbprint);
        }

        [Fact]
        public void FindSigner_IgnoresAnEmbeddedCertificateThatDidNotSign()
        {
            using var ca = TestPki.CreateCa();
            using var genuine = IssueWithKey(ca, "CN=device-7");
            using var other = new CertificateRequest("CN=other", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

            // The embedded certificate chains to the CA but did not sign. FindSigner must judge by
            // the actual signer and return null here. The RawData copy carries no private key.
            var found = Certificates.FindSigner(Sign(other, new X509Certificate2(genuine.RawData)), new[] { ca }, new X509Certificate2Collection(ca));

            Assert.Null(found);
        }
    }
}
