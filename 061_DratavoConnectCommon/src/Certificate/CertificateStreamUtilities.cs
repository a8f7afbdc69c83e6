/*
 * Saves a certificate and its encrypted password to two disk files and reports success as a
 * boolean instead of throwing. The directory is ensured first, then the whole stream is buffered
 * in memory, then the certificate file and the password file are written in that order, each
 * replacing any existing file.
 */
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Certificate;

public class CertificateStreamUtilities : ICertificateStreamUtilities
{
    private readonly ILogWrapper Log;

    public CertificateStreamUtilities(ILogWrapper log)
    {
        Log = log;
    }

    public async Task<bool> TryCopyCertificateByteDataToFile(SaveProtectedCertificateDto dto)
    {
        try
        {

            CreatePathForCertificateDirectory(dto.DirectoryName);

            // Reads the entire stream into memory before any file is opened.
            var certBytes = await dto.DataStream.ToArrayAsync();
            var encryptedPasswordBytes = System.Text.Encoding.UTF8.GetBytes(dto.PasswordEncrypted);
            
            Log.Debug($"Certificate file name and password to be stored on disk path {dto.FileName} {dto.PasswordFileName}");

            using (FileStream fileStream = new FileStream(dto.FileName, System.IO.FileMode.Create, FileAccess.Write))
            {
                await fileStream.WriteAsync(certBytes, 0, certBytes.Length).ConfigureAwait(false);
            }

            // If this write fails, the certificate file written above stays on disk while the
            // method returns false.
            using (FileStream fileStream = new FileStream(dto.PasswordFileName, System.IO.FileMode.Create, FileAccess.Write))
            {
                await fileStream.WriteAsync(encryptedPasswordBytes, 0, encryptedPasswordBytes.Length).ConfigureAwait(false);
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Error($"Exception in copying certificate data to disk {e}");
            return false;
        }
    }

    /// <summary>
    /// Creation errors are logged and swallowed, so the caller goes on to the file writes either
    /// way.
    /// </summary>
    private void CreatePathForCertificateDirectory(string directoryName)
    {
        Log.Info($"Certificate directory path {directoryName}");
        // An existing directory is left untouched.
        if (Directory.Exists(directoryName))
        {
            return;
        }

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
