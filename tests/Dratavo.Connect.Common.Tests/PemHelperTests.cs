using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.Common.Certificate;
using Xunit;

namespace Dratavo.Connect.Common.Tests
{
    public class PemHelperTests
    {
        [Fact]
        public void ExportWithPassword_WritesEncryptedKey_ThatReadsBackWithThePassword()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=test broker", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            var pemPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pem");
            try
            {
                PemHelper.ExportCert(cert, pemPath, "secret", includePrivateKey: true);

                var pem = File.ReadAllText(pemPath);
                const string begin = "-----BEGIN ENCRYPTED PRIVATE KEY-----";
                var start = pem.IndexOf(begin, StringComparison.Ordinal);
                var end = pem.IndexOf("-----END ENCRYPTED PRIVATE KEY-----", StringComparison.Ordinal);
                Assert.Equal(0, start);
                var keyBytes = Convert.FromBase64String(pem.Substring(begin.Length, end - begin.Length));
                using var key = RSA.Create();
                key.ImportEncryptedPkcs8PrivateKey("secret", keyBytes, out _);
                Assert.Equal(rsa.ExportParameters(false).Modulus, key.ExportParameters(false).Modulus);
            }
            finally
            {
                File.Delete(pemPath);
            }
        }
    }
}
