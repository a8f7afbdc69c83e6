/*
 * Validates image upload requests in separate steps: file name, multipart form content type,
 * declared size and decodable image data. Each failing check throws InvalidArgumentException, and
 * the content and size checks also log an error.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Serilog;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.Dependencies;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Helpers
{
    /// <summary>
    /// Represents a class which provides the implementation for validating uploaded images.
    /// </summary>
    public class ImageUploadRequestValidation : IImageUploadRequestValidation
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes, the default limit for ValidateSize.
        /// </summary>
        public const int MaxImageSize = 5 * 1024 * 1024; // 5MB

        public void ValidateName(string? imageName)
        {
            // Rejects null, empty or whitespace-only names and any name longer than 150
            // characters; a 150-character name passes.
            if (string.IsNullOrWhiteSpace(imageName) || imageName.Length > 150)
            {
                throw new InvalidArgumentException(ErrorCode.ImageFileNameInvalid, "imageName");
            }
        }

        public void ValidateContent(HttpRequest? requestContent)
        {
            if (requestContent is null || !requestContent.HasFormContentType)
            {
                Log.Error("Received invalid upload request");
                throw new InvalidArgumentException(ErrorCode.ImageFormContentTypeInvalid, "Uploaded Image", "Request does not contain multipart/form-data");
            }
        }

        public void ValidateSize(HttpRequest requestContent, int maxImageSize = MaxImageSize)
        {
            // ContentLength is a nullable long, so when the header is absent the comparison is
            // false and the check passes; the value covers the whole request body, not only the
            // image.
            if (requestContent.Headers.ContentLength > maxImageSize)
            {
                Log.Error("Received image size  {HeadersContentLength} exceeds maximum size {I}", requestContent.Headers.ContentLength, maxImageSize);
                throw new InvalidArgumentException(ErrorCode.ImageFormContentTypeInvalid, "Uploaded Image", "Image size exceeds maximum size");
            }
        }

        public void ValidateImageFormat(Stream contentStream)
        {
            // Decoding the stream is the check itself: unreadable image data makes
            // Image.FromStream throw, and the loaded image is disposed when the method returns.
            using var image = Image.FromStream(contentStream);
            Log.Information("Loaded image format {ImageRawFormat}", image.RawFormat);
        }
    }
}
