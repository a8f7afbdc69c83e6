/*
 * Writes a protected certificate to disk. It makes sure the target directory exists, then writes
 * the certificate bytes and the encrypted password to two separate files named in
 * SaveProtectedCertificateDto. Failures come back as a false result and a log entry through the
 * injected ILogWrapper instead of as exceptions.
 */
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateStreamUtilities : ICertificateStreamUtilities
    {
        private readonly ILogWrapper Log;

        public CertificateStreamUtilities(ILogWrapper log)
        {
            Log = log;
        }

        /// <summary>
        /// Creates a file on the disk using the supplied stream and returns True after the successful copy
        /// </summary>
        /// <param name="dto">Stream and directory of the certificate file to be stored on disk</param>
        /// <returns>true or false based on the succesful operation</returns>
        public async Task<bool> TryCopyCertificateByteDataToFile(SaveProtectedCertificateDto dto)
        {
            try
            {

                // A failure to create the directory is only logged here; the file writes below may
                // then fail, and the catch turns that into false.
                CreatePathForCertificateDirectory(dto.DirectoryName);

                byte[] dataStreamBytes = await dto.DataStream.ToArrayAsync();

                // The encrypted password is stored as its UTF-8 bytes.
                byte[] encryptedPasswordBytes = Encoding.UTF8.GetBytes(dto.PasswordEncrypted);
                Log.Debug($"Certificate file name and password to be stored on disk path {dto.FileName} {dto.PasswordFileName}");

                // FileMode.Create overwrites an existing file. The certificate is written before
                // the password, so a failure on the second write leaves a certificate file without
                // its password file.
                using (FileStream fileStream = new FileStream(dto.FileName, FileMode.Create, FileAccess.Write))
                {
                    await fileStream.WriteAsync(dataStreamBytes, 0, dataStreamBytes.Length).ConfigureAwait(false);
                }

                using (FileStream fileStream = new FileStream(dto.PasswordFileName, FileMode.Create, FileAccess.Write))
                {
                    await fileStream.WriteAsync(encryptedPasswordBytes, 0, encryptedPasswordBytes.Length).ConfigureAwait(false);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from reading the stream, is logged and reported as
                // false.
                Log.Error($"Exception in copying certificate data to disk {ex}");
                return false;
            }
        }

        private void CreatePathForCertificateDirectory(string directoryName)
        {
            Log.Info($"Certificate directory path {directoryName}");
            // An existing directory is left as is; only a missing one is created.
            if (!Directory.Exists(directoryName))
            {
                Log.Debug($"Certificate path for {directoryName} does not exist and needs to be created");
                try
                {
                    Directory.CreateDirectory(directoryName);
                }
                catch (Exception ex)
                {
                    Log.Error($"Coundn't create a directory for certificates {ex}");
                }
            }
        }
    }
}
