/*
 * Builds AES data protectors keyed from certificate-protected settings, and generates fresh
 * 32-byte keys. The management server's JSON config supplies the certificate file name and the
 * secured key. GetCertificateBasedAesProtector passes them to NgAESDataProtector, which decrypts
 * that key with the certificate and uses it as the AES key. CreateSecuredDataEncryptionKey chains
 * these steps: the configured protector decrypts a secured key-encryption key, which then encrypts
 * a new random data key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

using Microsoft.Extensions.Configuration;

using Serilog;

using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Common.Encryption
{
    public static class NgEncryptionHelper
    {
        /// <summary>
        /// Instead of SharedFile._logger which cannot be used since Common depends on it :'(
        /// </summary>
        [SuppressMessage("Stylecop", "SA1401:FieldsMustBePrivate", Justification = "Mixed with ilogger static class")]
        private static readonly ILogger Log = new LazyLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One shared generator is reused by every key creation.
        /// </summary>
        private static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        /// <summary>
        /// 32 bytes is a 256-bit AES key; NgAESDataProtector.EntropyFromCertificate compares
        /// against this length to tell a raw decrypted key from a base64-encoded one.
        /// </summary>
        public const int ByteKeyLength = 32;

        /// <summary>
        /// Creates a encryption key, used as Kek or Dek
        /// </summary>
        /// <returns>key bytes to be used as encryption key</returns>
        public static byte[] CreateEncryptionKeyBytes()
        {
            var key = new byte[ByteKeyLength];
            rng.GetBytes(key);
            return key;
        }

        public static BaseDataProtector GetMsJsonConfiguredCertificateBasedAesProtector()
        {
            //  Use most informative log file (Management server) but mainly encryptionCertificateFileName and encryptedEncryptionKey settings
            var appConfigPath = Paths.GetPathForAppConfigJson("ManagementServer");
            // With optional set to false, a missing file throws instead of producing an empty
            // configuration.
            var jsonConfig = new ConfigurationBuilder()
                .AddJsonFile(appConfigPath, optional: false, reloadOnChange: false)
                .Build();

            var configAppSettingsDefaultSection = jsonConfig.GetSection("AppSettings");
            // Both values are read from the AppSettings section and come back null when the key is
            // absent.
            var encryptedEncryptionKey = configAppSettingsDefaultSection.GetValue<string>("encryptionKeySecured");
            var encryptionCertificateFileName = configAppSettingsDefaultSection.GetValue<string>("encryptionCertificateFileName");

            return GetCertificateBasedAesProtector(encryptionCertificateFileName, encryptedEncryptionKey);
        }

        public static BaseDataProtector GetCertificateBasedAesProtector(string encryptionCertificateFileName, string encryptionKeySecured)
        {
            return new NgAESDataProtector("Kek protector", encryptionKeySecured, encryptionCertificateFileName, Log.Wrap());
        }

        /// <summary>
        /// Reads the same two keys from a section the caller has already loaded, so the fixed
        /// management-server file is not opened.
        /// </summary>
        public static BaseDataProtector GetCertificateBasedAesProtector(this IConfigurationSection configAppSettingsDefaultSection)
        {
            var encryptionKeySecured = configAppSettingsDefaultSection.GetValue<string>("encryptionKeySecured");
            var encryptionCertificateFileName = configAppSettingsDefaultSection.GetValue<string>("encryptionCertificateFileName");
            return new NgAESDataProtector(string.Empty, encryptionKeySecured, encryptionCertificateFileName, Log.Wrap());
        }

        public static string CreateSecuredDataEncryptionKey(string kekSecured)
        {
            var encryptionKey = GetMsJsonConfiguredCertificateBasedAesProtector().Decrypt(kekSecured);
            // The decrypted key-encryption key must be non-blank base64; otherwise null is
            // returned before any data key is generated.
            if (string.IsNullOrWhiteSpace(encryptionKey) || !encryptionKey.IsBase64())
            {
                Log.Error("Failed to decrypt base64 encoded key encryption key");
                return null;
            }

            var kekBytes = Convert.FromBase64String(encryptionKey);
            var dataProtector = new NgAESDataProtector("secure ms dek", kekBytes, Log.Wrap());

            byte[] encryptionKeyBytes = CreateEncryptionKeyBytes();
            // The new data key is base64-encoded before encryption, so the text encrypted is 44
            // characters for the 32 random bytes.
            return dataProtector.Encrypt(Convert.ToBase64String(encryptionKeyBytes));
        }

        /// <summary>
        /// Encrypts with the caller's raw key bytes directly, without any certificate step.
        /// </summary>
        public static string EncryptConfig(byte[] kekBytes, string plaintext)
        {
            return new NgAESDataProtector("secure config", kekBytes, Log.Wrap()).Encrypt(plaintext);
        }
    }
}
