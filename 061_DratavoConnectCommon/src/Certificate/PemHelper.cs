/*
 * Writes X509 certificates as PEM text, either returned as strings or saved to a file, and reads
 * PEM text back into a certificate. Private keys are reached only through the RSA key and exported
 * as PKCS#8, optionally encrypted with a password in the file variant. The methods share only a
 * logger and keep no state.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Serilog;

namespace Dratavo.Connect.Common.Certificate
{
    public class PemHelper
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(PemHelper));

        /// <summary>
        /// The certificate as PEM text, and its unencrypted PKCS#8 private key as PEM when asked
        /// for (null otherwise).
        /// </summary>
        public static (string certificate, string privateKey) ExportCert(X509Certificate2 cert, bool includePrivateKey = false)
        {
            // RawData is the DER encoding, so this yields a single CERTIFICATE PEM block.
            var certificate = new string(PemEncoding.Write("CERTIFICATE", cert.RawData));
            if (!includePrivateKey)
                return (certificate, null);

            // GetRSAPrivateKey gives null when there is no private key or the key is not RSA, and
            // either case ends in this exception.
            var privateRsa = cert.GetRSAPrivateKey() ?? throw new Exception("Could not export private key because the certificate does not have a private key");
            return (certificate, new string(PemEncoding.Write("PRIVATE KEY", privateRsa.ExportPkcs8PrivateKey())));
        }

        /// <summary>
        /// True when the bytes are PEM text holding a certificate.
        /// </summary>
        public static bool TryConstructPemCertificate(byte[] data, out X509Certificate2 certificate)
        {
            try
            {
                // The bytes are read as UTF-8. Only CryptographicException is turned into false,
                // so other exceptions still reach the caller.
                certificate = X509Certificate2.CreateFromPem(System.Text.Encoding.UTF8.GetString(data));
                return true;
            }
            catch (CryptographicException)
            {
                certificate = null;
                return false;
            }
        }

        public static void ExportCert(X509Certificate2 cert, string outputFileName, string password = null, bool includePrivateKey = false)
        {
            Log.Debug("Exporting cert {CertSubject} to {OutputFileName} in PEM format...", cert.Subject, outputFileName);

            var directoryName = Path.GetDirectoryName(outputFileName);
            // A bare file name has no directory part and skips this check. A missing directory is
            // logged, and the method returns without writing or throwing.
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Log.Error("Export failed. Directory does not exist! {OutputFileName}...", outputFileName);
                return;
            }

            var certBytes = cert.RawData;
            var chars = PemEncoding.Write("CERTIFICATE", certBytes);

            // Without a private key, this certificate-only file is the final result.
            using (TextWriter writer = new StreamWriter(outputFileName))
            {
                writer.Write(chars);
                writer.Flush();
            }

            if (includePrivateKey)
            {
                // This is checked before the key is written, but the certificate-only file has
                // already been written at this point.
                if (!cert.HasPrivateKey)
                {
                    throw new Exception("Could not export private key because the certificate does not have a private key");
                }

                var privateRsa = cert.GetRSAPrivateKey();
                var privateKeyBytes = privateRsa.ExportPkcs8PrivateKey();

                // A non-empty password replaces those bytes with encrypted PKCS#8 using 3DES and
                // SHA-1 over 2048 iterations.
                if (!string.IsNullOrEmpty(password))
                {
                    privateKeyBytes = privateRsa.ExportEncryptedPkcs8PrivateKey(
                        password,
                        new PbeParameters(PbeEncryptionAlgorithm.TripleDes3KeyPkcs12, HashAlgorithmName.SHA1, 2048));
                }

                var privateKeyChars = PemEncoding.Write(string.IsNullOrEmpty(password) ? "PRIVATE KEY" : "ENCRYPTED PRIVATE KEY", privateKeyBytes);

                // Opening the same path again truncates it, so the final file holds the key block
                // followed by the certificate block.
                using (TextWriter writer = new StreamWriter(outputFileName))
                {
                    writer.Write(privateKeyChars);
                    writer.Write(chars);
                    writer.Flush();
                }
            }
        }
    }
}
