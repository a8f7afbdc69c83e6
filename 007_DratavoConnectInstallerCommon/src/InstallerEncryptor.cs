/*
 * Builds and holds the AES data protectors an installer uses for database and installer data,
 * together with the secured (encrypted, base64) forms of their keys. A key protector is set up
 * first, either from raw key bytes or from a secured key plus a certificate file written to disk.
 * That key protector decrypts the secured database key and encrypts a newly created installer key.
 * Both setup paths end by creating the installer protector, so the key protector must exist before
 * that step. The file-store protector is set up separately.
 */
using Serilog;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Installer.Common
{
    public class InstallerEncryptor
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<InstallerEncryptor>();

        /// <summary>
        /// Set by either MS initialization method; InitializeDatabaseInstallerDataProtector
        /// dereferences it, so calling that method first throws a NullReferenceException.
        /// </summary>
        private BaseDataProtector MsKeyProtector { get; set; }

        public BaseDataProtector DatabaseDataProtector { get; private set; }

        public BaseDataProtector DatabaseFsDataProtector { get; private set; }

        public BaseDataProtector DatabaseInstallerDataProtector { get; private set; }

        public string MsKekSecured { get; private set; }
        public string MsDekSecured { get; private set; }

        public string FileStoreDekSecured { get; private set; }

        public byte[] FileStoreDekBytes { get; private set; }

        public string InstallerDekSecured { get; private set; }

        /// <summary>
        /// Writes the certificate to encryption-certificate.pfx under the app settings path and
        /// records the secured key and certificate path in the service config. It then builds the
        /// protectors from them. Invalid base64 throws FormatException before any file is touched.
        /// </summary>
        public async Task InitializeMsEncryptionByActiveMsDataAsync(ServiceConfig msConfig, string kekSecured, string encryptionCertBase64, string dekSecured)
        {
            var encryptionCertBytes = Convert.FromBase64String(encryptionCertBase64);
            var encryptionCertFilePath = Dratavo.Connect.Common.LocalSettings.Paths.GetCertificateFilePath(msConfig.AppSettingsDestinationPath, "encryption-certificate.pfx");

            try
            {
                // The directory is created when missing, and File.Create overwrites an existing
                // certificate file.
                var certDirectory = Path.GetDirectoryName(encryptionCertFilePath)!;
                if (!Directory.Exists(certDirectory))
                {
                    Directory.CreateDirectory(certDirectory);
                }

                await using var file = File.Create(encryptionCertFilePath);
                await file.WriteAsync(encryptionCertBytes, 0, encryptionCertBytes.Length).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Logged with the path and rethrown, so the config is not updated when the
                // certificate could not be saved.
                Log.Error(e, "Failed to save encryption certificate to: {EncryptionCertFilePath}", encryptionCertFilePath);
                throw;
            }

            msConfig.RSAKeySecured = kekSecured;
            msConfig.ConfigOverrides["encryptionKeySecured"] = kekSecured;
            msConfig.ConfigOverrides["encryptionCertificateFileName"] = encryptionCertFilePath;


            InitializeMsEncryptionByExistedKeysAndCert(encryptionCertFilePath, kekSecured, dekSecured);
        }

        /// <summary>
        /// The caller supplies raw key bytes, so nothing is decrypted here; the secured strings are
        /// only kept for later storage.
        /// </summary>
        public void InitializeMsEncryptionByNewCertificate(string kekSecured, byte[] kekBytes, string dekSecured, byte[] dekBytes)
        {
            MsKekSecured = kekSecured;
            MsKeyProtector = new NgAESDataProtector(
                purpose: "key protector",
                entropy: kekBytes,
                log: Log.Wrap());

            MsDekSecured = dekSecured;

            DatabaseDataProtector = new NgAESDataProtector(
                purpose: "data protector",
                entropy: dekBytes,
                log: Log.Wrap());

            InitializeDatabaseInstallerDataProtector();
        }

        public void InitializeMsEncryptionByExistedKeysAndCert(string encryptionCertFilePath, string kekSecured, string dekSecured)
        {
            MsKekSecured = kekSecured;
            MsKeyProtector = new NgAESDataProtector(
                purpose: "keys protector",
                rsaSecuredEncryptionKey: kekSecured,
                componentEncryptionCertPath: encryptionCertFilePath,
                log: Log.Wrap());

            MsDekSecured = dekSecured;
            // The secured data key is base64 of bytes encrypted by the key protector; decrypting
            // it recovers the entropy for the database protector.
            var dekEncrypted = Convert.FromBase64String(dekSecured);
            var dekBytes = MsKeyProtector.Decrypt(dekEncrypted);

            DatabaseDataProtector = new NgAESDataProtector(
            purpose: "data protector",
            entropy: dekBytes,
            log: Log.Wrap());

            InitializeDatabaseInstallerDataProtector();
        }

        /// <summary>
        /// Keeps the file-store key in both forms and returns the new protector; it does not depend
        /// on the key protector.
        /// </summary>
        public BaseDataProtector InitializeDatabaseFsDataProtector(string fileStoreDekSecured, byte[] fileStoreDekBytes)
        {
            FileStoreDekSecured = fileStoreDekSecured;
            FileStoreDekBytes = fileStoreDekBytes;
            DatabaseFsDataProtector = new NgAESDataProtector(
                purpose: "secure app config",
                entropy: fileStoreDekBytes,
                log: Log.Wrap());
            return DatabaseFsDataProtector;
        }

        public BaseDataProtector InitializeDatabaseInstallerDataProtector()
        {
            // Each call gets a new key from EncryptionHelper and replaces both the protector and
            // InstallerDekSecured, so earlier installer data needs the earlier key.
            var encryptionKeyBytes = EncryptionHelper.CreateEncryptionKeyBytes();

            DatabaseInstallerDataProtector = new NgAESDataProtector(
                purpose: "secure data encryption key",
                entropy: encryptionKeyBytes,
                log: Log.Wrap());

            // Only the encrypted, base64 form of the installer key is kept for storage; the plain
            // key lives inside the protector.
            var encryptedKeyBytes = MsKeyProtector.Encrypt(encryptionKeyBytes);
            InstallerDekSecured = Convert.ToBase64String(encryptedKeyBytes);

            return DatabaseInstallerDataProtector;
        }

        /// <summary>
        /// Requires one of the MS initialization methods to have run, otherwise the protector is
        /// null.
        /// </summary>
        public string EncryptDatabaseData(string plaintext) => DatabaseDataProtector.Encrypt(plaintext);

        public byte[] EncryptInstallerData(byte[] data) => DatabaseInstallerDataProtector.Encrypt(data);
    }
}
