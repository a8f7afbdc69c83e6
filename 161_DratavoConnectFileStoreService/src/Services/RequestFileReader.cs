/*
 * Reads a single uploaded file from a multipart request into memory. ReadAsync checks the content
 * type, walks the sections with MultipartReader, takes the file name from the section's
 * Content-Disposition, forces encryption for protected extensions, and copies the section body
 * into a MemoryStream. Afterwards File holds that stream or Stream.Null, and Error gives the
 * reason for a failure. SanitizeFileName works on the FileName that ReadAsync set.
 */
using Microsoft.AspNetCore.WebUtilities;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.FileStoreService.Helpers;
using Dratavo.Connect.FileStoreService.Models;
using System.Reflection;

namespace Dratavo.Connect.FileStoreService.Services
{
    /// <summary>
    /// Reads the file from a multipart form request.
    /// </summary>
    internal class RequestFileReader : IFileProvider
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Counts sections seen; ReadAsync does not reset it.
        /// </summary>
        private int NumberOfFiles;
        public RequestFileError Error { get; private set; }
        public string FileName { get; private set; }
        public bool Overwrite { get; }
        /// <summary>
        /// Starts from the constructor argument; ReadAsync can switch it on for protected
        /// extensions but never switches it off.
        /// </summary>
        public bool Encrypt { get; private set; }
        public Stream File { get; private set; }
        public string Description { get; set; } = string.Empty;

        public RequestFileReader(bool overwrite, bool encrypt)
        {
            Overwrite = overwrite;
            Encrypt = encrypt;
        }

        /// <summary>
        /// Reads the multipart form file.
        /// </summary>
        /// <param name="fileInfo">The incoming file information.</param>
        public async Task ReadAsync(IncomingFileInfo fileInfo)
        {
            Error = RequestFileError.None;
            var fileDataStream = new MemoryStream();
            try
            {
                if (!MultipartRequestHelper.IsMultipartContentType(fileInfo.ContentType))
                {
                    Error = RequestFileError.InvalidContentType;
                    Log.Error("Received invalid upload request");
                    File = Stream.Null;
                    return;
                }

                if (!string.IsNullOrEmpty(fileInfo.Description))
                {
                    Description = fileInfo.Description;
                }

                var boundary = MultipartRequestHelper.GetBoundary(Microsoft.Net.Http.Headers.MediaTypeHeaderValue.Parse(fileInfo.ContentType), 70);
                using var incomingStream = fileInfo.Body;
                var reader = new MultipartReader(boundary, incomingStream);
                var section = await reader.ReadNextSectionAsync();

                while (section is not null)
                {
                    // A request must hold exactly one section. For example, the first section
                    // raises NumberOfFiles to 1, and a second section hits this check and rejects
                    // the whole request, even though the first was read.
                    if (NumberOfFiles > 0)
                    {
                        Error = RequestFileError.MultipleFiles;
                        Log.Error("Error while reading multipart form. Multiple files found");
                        File = Stream.Null;
                        return;
                    }

                    NumberOfFiles++;

                    // A section without a filename parameter, such as a plain form field, is
                    // rejected as EmptyFileName.
                    if (!Microsoft.Net.Http.Headers.ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var contentDisposition) || contentDisposition.FileName == null)
                    {
                        Error = RequestFileError.EmptyFileName;
                        Log.Error("Multipart form section's content disposition is not set");
                        File = Stream.Null;
                        return;
                    }

                    // Surrounding quotes are stripped, so a quoted name "report.pdf" becomes
                    // report.pdf.
                    FileName = contentDisposition.FileName.ToString().Replace("\"", string.Empty);

                    var fileExtension = Path.GetExtension(FileName);
                    // Path.GetExtension includes the dot, for example ".pdf", so the protected
                    // list is matched in that form.
                    if (FileStoreConstants.FileExtensionsToProtect.Contains(fileExtension))
                    {
                        Encrypt = true;
                    }

                    await section.Body.CopyToAsync(fileDataStream).ConfigureAwait(false);

                    //setting the position to the start of the stream as it is read from the beginning
                    fileDataStream.Position = 0;

                    section = await reader.ReadNextSectionAsync();
                }
            }
            catch (Exception ex)
            {
                // Any failure while parsing or copying is reported as InvalidContentType.
                // Execution then falls through to the length check below.
                Error = RequestFileError.InvalidContentType;
                Log.Error(ex, "Could not read multipart form file");
                File = Stream.Null;
            }

            // Also runs after a caught exception. If nothing was copied, Error becomes
            // EmptyContent. The early returns above skip this check.
            if (fileDataStream is null || fileDataStream.Length == 0)
            {
                Error = RequestFileError.EmptyContent;
                Log.Error("Invalid request content. File not present in the request");
                File = Stream.Null;
                return;
            }

            Log.Debug("Successfully completed reading the file");
            // The caller receives the MemoryStream positioned at 0.
            File = fileDataStream;
        }

        public void SanitizeFileName()
        {
            var origFileName = FileName;
            FileName = FileName.SanitizeFileName();
            // Logs only when sanitizing actually changed the name.
            if (origFileName != FileName)
            {
                Log.Debug("Changed Filename to {S} from {OriginalFileName}", FileName, origFileName);
            }
        }
    }
}
