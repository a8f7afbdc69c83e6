/*
 * Holds the AES data protectors and the secured key strings that the installer uses for management
 * server and file store data. The management server side can be set up in one of three ways: from
 * active server data, which writes the certificate file, updates the service config and then loads
 * the existing keys; from raw key bytes; or from existing keys plus a certificate file. Each of
 * these management server setups ends by creating a fresh installer key and encrypting it with the
 * key protector. The file store protector is set up separately. The Encrypt methods need the
 * matching setup to have run first.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Installer.Common
{
    public class InstallerEncryptor
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(InstallerEncryptor));

        /// <summary>
        /// Built from the kek. It decrypts the management server dek and encrypts the installer
        /// dek, so it must be set before InitializeDatabaseInstallerDataProtector runs.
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
        /// Decodes the base64 certificate and writes it as encryption-certificate.pfx under the
        /// management server's app settings destination. It then records the kek and the
        /// certificate path in msConfig, and loads the keys through that file.
        /// </summary>
        public async Task InitializeMsEncryptionByActiveMsDataAsync(ServiceConfig msConfig, string kekSecured, string encryptionCertBase64, string dekSecured)
        {

            // Decoding happens outside the try, so invalid base64 throws FormatException without
            // the error being logged.
            var encryptionCertBytes = Convert.FromBase64String(encryptionCertBase64);
            string encryptionCertFilePath = LocalSettings.Paths.GetCertificateFilePath(msConfig.AppSettingsDestinationPath, "encryption-certificate.pfx");
            try
            {
                string certDir = Path.GetDirectoryName(encryptionCertFilePath)!;
                // Creating the directory first lets File.Create succeed when it is missing;
                // File.Create also overwrites a certificate that is already there.
                if (!Directory.Exists(certDir))
                {
                    Directory.CreateDirectory(certDir);
                }
                using var file = File.Create(encryptionCertFilePath);
                await file.WriteAsync(encryptionCertBytes, 0, encryptionCertBytes.Length).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to save encryption certificate to: {EncryptionCertFilePath}", encryptionCertFilePath);
                // Rethrowing stops msConfig from being updated to point at a certificate file that
                // was never written.
                throw;
            }

            msConfig.RSAKeySecured = kekSecured;
            msConfig.ConfigOverrides["encryptionKeySecured"] = kekSecured;
            msConfig.ConfigOverrides["encryptionCertificateFileName"] = encryptionCertFilePath;

            // This must come after the file write, because the key protector is built from that
            // certificate path.
            InitializeMsEncryptionByExistedKeysAndCert(encryptionCertFilePath, kekSecured, dekSecured);
        }

        /// <summary>
        /// Uses the raw key bytes directly, with no certificate file. The secured strings are only
        /// stored for later readers and are not checked against the bytes.
        /// </summary>
        public void InitializeMsEncryptionByNewCertificate(string kekSecured, byte[] kekBytes, string dekSecured, byte[] dekBytes)
        {
            MsKekSecured = kekSecured;
            MsKeyProtector = new NgAESDataProtector("key protector", kekBytes, Log.Wrap());
            MsDekSecured = dekSecured;
            DatabaseDataProtector = new NgAESDataProtector("data protector", dekBytes, Log.Wrap());

            InitializeDatabaseInstallerDataProtector();
        }

        public void InitializeMsEncryptionByExistedKeysAndCert(string encryptionCertFilePath, string kekSecured, string dekSecured)
        {
            MsKekSecured = kekSecured;
            MsKeyProtector = new NgAESDataProtector("keys protector", kekSecured, encryptionCertFilePath, Log.Wrap());
            MsDekSecured = dekSecured;
            // dekSecured is base64 ciphertext. It is decoded and then decrypted by the key
            // protector to get the raw dek for the data protector.
            var dekBytes = Convert.FromBase64String(dekSecured);
            var dek = MsKeyProtector.Decrypt(dekBytes);
            DatabaseDataProtector = new NgAESDataProtector("data protector", dek, Log.Wrap());
            InitializeDatabaseInstallerDataProtector();
        }

        /// <summary>
        /// Does not depend on the management server setup. It stores both the secured and the raw
        /// file store dek and returns the new protector.
        /// </summary>
        public BaseDataProtector InitializeDatabaseFsDataProtector(string fileStoreDekSecured, byte[] fileStoreDekBytes)
        {
            FileStoreDekSecured = fileStoreDekSecured;
            FileStoreDekBytes = fileStoreDekBytes;
            DatabaseFsDataProtector = new NgAESDataProtector("secure app config", fileStoreDekBytes, Log.Wrap());

            return DatabaseFsDataProtector;
        }

        /// <summary>
        /// Each call replaces the installer protector and InstallerDekSecured with a new key, so
        /// data encrypted earlier under the previous installer key no longer matches them.
        /// </summary>
        public BaseDataProtector InitializeDatabaseInstallerDataProtector()
        {
            byte[] dekBytes = EncryptionHelper.CreateEncryptionKeyBytes();
            DatabaseInstallerDataProtector = new NgAESDataProtector("secure data encryption key", dekBytes, Log.Wrap());

            // Throws NullReferenceException if no management server setup has set MsKeyProtector.
            byte[] dekEncryptedBytes = MsKeyProtector.Encrypt(dekBytes);
            InstallerDekSecured = Convert.ToBase64String(dekEncryptedBytes);

            return DatabaseInstallerDataProtector;
        }

        /// <summary>
        /// Needs DatabaseDataProtector from a management server setup. UpsertApiClient treats a
        /// null or empty result as an encryption failure.
        /// </summary>
        public string EncryptDatabaseData(string plaintext)
        {
            return DatabaseDataProtector.Encrypt(plaintext);
        }

        public byte[] EncryptInstallerData(byte[] data)
        {
            return DatabaseInstallerDataProtector.Encrypt(data);
        }
    }
}
