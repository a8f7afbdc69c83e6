using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dratavo.Connect.Common.Encryption;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Dratavo.Connect.Common.Tests
{
    public class AesDataProtectorTests
    {
        /// <summary>
        /// Writes the component encryption certificate the way the installer leaves it: a pfx whose
        /// password is the SHA-512 of the RSA-wrapped key kept in the settings.
        /// </summary>
        private static (string CertPath, string KeySecured) WriteEncryptionCertificate(byte[] wrappedContent)
        {
            // The key is wrapped with the certificate's own RSA key, using the same padding the
            // protector unwraps with.
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=test encryption", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            var keySecured = Convert.ToBase64String(rsa.Encrypt(wrappedContent, ComponentCertificateDataProtector.EncryptionPadding));
            // A unique file per call so tests cannot collide; each test deletes its file in its
            // finally block.
            var certPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfx");
            // Without the matching encryptionKeySecured setting the pfx cannot be opened, because
            // its password is derived from that setting.
            File.WriteAllBytes(certPath, cert.Export(X509ContentType.Pfx, HashHelper.ComputeSha512Hash(keySecured)));
            return (certPath, keySecured);
        }

        [Fact]
        public void SettingsProtector_UnwrapsKeyFromCertificate_AndRoundTrips()
        {
            var kek = NgEncryptionHelper.CreateEncryptionKeyBytes();
            var (certPath, keySecured) = WriteEncryptionCertificate(kek);
            try
            {
                var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["AppSettings:encryptionKeySecured"] = keySecured,
                    ["AppSettings:encryptionCertificateFileName"] = certPath,
                }).Build().GetSection("AppSettings");

                // The settings path, the file path and the raw key must all produce and read the
                // same ciphertext.
                var secured = settings.GetCertificateBasedAesProtector().Encrypt("db password");

                Assert.Equal("db password", NgEncryptionHelper.GetCertificateBasedAesProtector(certPath, keySecured).Decrypt(secured));
                Assert.Equal("db password", new NgAESDataProtector("p", kek).Decrypt(secured));
                Assert.Equal("cfg", new NgAESDataProtector("p", kek).Decrypt(NgEncryptionHelper.EncryptConfig(kek, "cfg")));
            }
            finally
            {
                File.Delete(certPath);
            }
        }

        [Fact]
        public void OlderKeyForm_IsBase64TextWrappedByCertificate()
        {
            var kek = NgEncryptionHelper.CreateEncryptionKeyBytes();
            // The older form wraps the key's base64 text rather than its raw bytes; both forms
            // must unwrap to the same key.
            var (certPath, keySecured) = WriteEncryptionCertificate(Encoding.UTF8.GetBytes(Convert.ToBase64String(kek)));
            try
            {
                var secured = new NgAESDataProtector("p", kek).Encrypt("x");
                Assert.Equal("x", NgEncryptionHelper.GetCertificateBasedAesProtector(certPath, keySecured).Decrypt(secured));
            }
            finally
            {
                File.Delete(certPath);
            }
        }

        [Fact]
        public void Encrypt_UsesFreshIv_AndWrongKeyGivesNull()
        {
            var protector = new NgAESDataProtector("p", NgEncryptionHelper.CreateEncryptionKeyBytes());
            var first = protector.Encrypt("same text");
            var second = protector.Encrypt("same text");

            // A fresh IV makes the same plaintext encrypt to different ciphertexts.
            Assert.NotEqual(first, second);
            Assert.Equal("same text", protector.Decrypt(second));
            // Text that is already encrypted comes back as the same instance and is not encrypted
            // a second time.
            Assert.Same(first, protector.EnsureIsEncrypted(first));
            Assert.Equal(string.Empty, protector.Decrypt(string.Empty));

            var other = new NgAESDataProtector("p", NgEncryptionHelper.CreateEncryptionKeyBytes());
            // Decrypting with a wrong key gives false and a null output instead of throwing.
            Assert.False(other.TryDecrypt(first, out var plaintext));
            Assert.Null(plaintext);
        }
    }
}
