/*
 * Writes a protected certificate to disk. It ensures the directory exists, reads the whole
 * certificate stream into memory, then writes the certificate bytes and the UTF-8 bytes of the
 * encrypted password to their two files. Every failure is logged and reported as false rather than
 * thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Dratavo.IoT.NetStandardCommon.Certificate;
using Dratavo.IoT.NetStandardCommon.Extensions;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NGCommon.Certificate
{
    public class CertificateStreamUtilities : ICertificateStreamUtilities
    {
        private readonly ILogWrapper Log;


        public CertificateStreamUtilities(ILogWrapper log)
        {
            this.Log = log;
        }

        public async Task<bool> TryCopyCertificateByteDataToFile(SaveProtectedCertificateDto dto)
        {
            try
            {
                // A failure here is only logged; the file writes below then fail and the method
                // returns false.
                CreatePathForCertificateDirectory(dto.DirectoryName);
                var certificateBytes = await dto.DataStream.ToArrayAsync();
                // A null PasswordEncrypted throws here, before either file is touched.
                var encryptedPasswordBytes = Encoding.UTF8.GetBytes(dto.PasswordEncrypted);
                Log.Debug($"Certificate file name and password to be stored on disk path {dto.FileName} {dto.PasswordFileName}");

                // FileMode.Create overwrites an existing file; the paths come from FileName and
                // PasswordFileName as given and are not joined with DirectoryName.
                using (var fileStream = new FileStream(dto.FileName, FileMode.Create, FileAccess.Write))
                {
                    await fileStream.WriteAsync(certificateBytes, 0, certificateBytes.Length).ConfigureAwait(false);
                }

                // If this write fails, the certificate file written above stays on disk while the
                // result is false.
                using (var fileStream = new FileStream(dto.PasswordFileName, FileMode.Create, FileAccess.Write))
                {
                    await fileStream.WriteAsync(encryptedPasswordBytes, 0, encryptedPasswordBytes.Length).ConfigureAwait(false);
                }
                
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in copying certificate data to disk {ex}");
                return false;
            }
        }

        private void CreatePathForCertificateDirectory(string directoryName)
        {
           Log.Info($"Certificate directory path {directoryName}");
            if (Directory.Exists(directoryName))
            {
            }
            else
            {
                Log.Debug($"Certificate path for {directoryName} does not exist and needs to be created");

                try
                {
                    Directory.CreateDirectory(directoryName);
                    
                }
                catch (Exception e)
                {
                    Log.Error($"Coundn't create a directory for certificates {e}");
                }
            }
        
        }

    }

}
