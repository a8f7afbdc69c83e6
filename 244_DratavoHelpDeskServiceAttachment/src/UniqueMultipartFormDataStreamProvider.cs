using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Providers;
using Dratavo.HelpDesk.Service.Contracts.Attachment;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi
{
    /// <summary>
    ///     This <see cref="MultipartFormDataStreamProvider"/> alters the operation of <see cref="MultipartFormDataStreamProvider"/>.
    ///     Instead of creating a file using the Content-Disposition file name parameter for each file, this provider will create unique
    ///     file names that will prevent one file from overwriting another. The file name is available from <see cref="UniqueFileName"/>
    ///     after the file has been written.
    /// </summary>
    public class UniqueMultipartFormDataStreamProvider : MultipartFormDataStreamProvider
    {
        /// <summary>
        /// Empty means no name has been generated yet. Once set, every later file part in the same
        /// request gets the same name.
        /// </summary>
        private string uniqueFileName = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public UniqueMultipartFormDataStreamProvider() : base(string.Empty)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public UniqueMultipartFormDataStreamProvider(IFolderProvider folderProvider, AttachmentServiceConfig configSettings) : base(folderProvider.GetUploadPath())
        {
            ConfigSettings = configSettings;
        }

        /// <summary>
        /// Configuration settings
        /// </summary>
        public AttachmentServiceConfig ConfigSettings { get; set; }

        /// <summary>
        /// The unique file name that was written by the GetLocalFileName() method.
        /// </summary>
        public virtual string UniqueFileName
        {
            get { return uniqueFileName; }
        }

        /// <summary>
        /// First file content.
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public virtual MultipartFileData GetFirstFile()
        {
            return FileData.First();
        }

        /// <summary>
        /// Transform the request to MultipartFormDataStreamProvider.
        /// </summary>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public virtual Task<UniqueMultipartFormDataStreamProvider> ReadAsMultipartAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentException("Request is null");
            }

           // Completes with this same provider instance, so FileData and UniqueFileName are read
           // from it after the await.
           return request.Content.ReadAsMultipartAsync(this, cancellationToken);
        }

        /// <summary>
        ///     Composes a unique local file name based on the given <see cref="HttpContentHeaders"/>.
        ///     Override this to construct hierarchal location of the temporary file.
        /// </summary>
        /// <param name="headers">The headers provided as part of the request</param>
        /// <returns></returns>
        public override string GetLocalFileName(HttpContentHeaders headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers");
            }

            // The name is generated only once per provider instance. A second file part therefore
            // reuses it and is written to the same path.
            if (string.IsNullOrEmpty(uniqueFileName))
            {
                // The client file name is trimmed of quotes but never used. Stored names do not
                // depend on client input.
                string fileName = headers.ContentDisposition.FileName;
                fileName = string.IsNullOrWhiteSpace(fileName) ? string.Empty : fileName.Trim('\"');

                // A fresh GUID is drawn until no file with that name exists under RootPath, so an
                // existing upload is not overwritten.
                do
                {
                    uniqueFileName = Guid.NewGuid().ToString();
                } while (File.Exists(Path.Combine(RootPath, uniqueFileName)));
            }

            return uniqueFileName;
        }

        
        /// <summary>
        /// Gets the <see cref="Stream"/> to be written to given the parent and headers.
        /// This method can be overridden in extensibility scenarios to replace the default
        /// <see cref="Stream"/> used when writing body parts which do not
        /// contain a filename as given by <see cref="HttpContentDispositionHeaderValue.FileName"/> or
        /// <see cref="HttpContentDispositionHeaderValue.FileNameStar"/>.
        /// </summary>
        /// <param name="parent">The parent <see cref="HttpContent"/>.</param>
        /// <param name="headers">Header fields describing the body part.</param>
        /// <returns>The <see cref="Stream"/> used when writing the body part.</returns>
        [ExcludeFromCodeCoverage]
        public override Stream GetStream(HttpContent parent, HttpContentHeaders headers)
        {
            // MaxFileSize is in megabytes. For example, 10 gives 10 * 1024 * 1024 = 10485760
            // bytes. The long literals keep the product from overflowing int.
            long maxSize = ConfigSettings.MaxFileSize * 1024L * 1024L;

            // Each part's output stream is wrapped so that content beyond maxSize is cut off
            // instead of failing the upload.
            return new TruncatingStream(base.GetStream(parent, headers), maxSize);
        }
    }
}
