using System.Drawing;
using Microsoft.AspNetCore.Http;
using Serilog;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;




namespace Dratavo.Connect.ManagementServer.Services.Helpers;

/// <summary>
/// Provides validation methods for image upload requests.
/// </summary>
public class ImageUploadRequestValidation: IImageUploadRequestValidation
{
    /// <summary>
    /// The logger takes the declaring type as its context, so entries carry this class as source.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes.
    /// </summary>
    public const int MaxImageSize = 5 * 1024 * 1024;

    /// <summary>
    /// Validates the name of an uploaded image.
    /// </summary>
    /// <param name="imageName">The name of the image to validate.</param>
    public void ValidateName(string? imageName)
    {
        // Names are required and limited to 150 characters; whitespace-only names are rejected.
        if (string.IsNullOrWhiteSpace(imageName) || imageName.Length > 150)
        {
            throw new InvalidArgumentException(ErrorCode.DeviceTypeInvalidImageName, nameof(imageName));
        }
    }

    /// <summary>
    /// Validates the allowed content types for image uploads.
    /// </summary>
    /// <param name="requestContent">The content of the request to validate.</param>
    public void ValidateContent(HttpRequest? requestContent)
    {
        if (requestContent is null || !requestContent.HasFormContentType)
        {
            Log.Error("Received invalid upload request");
            throw new InvalidArgumentException(ErrorCode.DeviceTypeInvalidUploadedImage, "Uploaded Image", "Request does not contain multipart/form-data");
        }

        var inputFiles = requestContent.Form.Files;
        // Zero files and several files are both rejected, so inputFiles[0] below always exists.
        if (inputFiles.Count != 1)
        {
            Log.Error("Exactly one form file expected. Got {FileCount} files", inputFiles.Count);
            throw new InvalidArgumentException(ErrorCode.DeviceTypeInvalidUploadedImage, "Uploaded Image", "Request must contain exactly one form file");
        }

        var inputFile = inputFiles[0];
        if (!IsValidImageContentType(inputFile.ContentType))
        {
            Log.Error("Invalid content type for image: {ReceivedContentType}", inputFile.ContentType);
            throw new InvalidArgumentException(ErrorCode.DeviceTypeInvalidUploadedImage, "Content type", "Invalid content type for image");
        }
    }


    /// <summary>
    /// Validates the uploaded image size against the maximum content length
    /// </summary>
    /// <param name="requestContent">The HttpRequest containing the image details.</param>
    /// <param name="maxImageSize">The max allowed image content size.</param>
    public void ValidateSize(HttpRequest? requestContent, int maxImageSize = MaxImageSize)
    {
        // ContentLength is the whole request body, including form framing, not just the image
        // bytes. When the header is absent the comparison is false and the request passes this
        // check.
        if (requestContent!.Headers.ContentLength > maxImageSize)
        {
            Log.Error("Received image size  {HeadersContentLength} exceeds maximum size {I}",  requestContent.Headers.ContentLength, maxImageSize);
            throw new InvalidArgumentException(ErrorCode.DeviceTypeInvalidUploadedImage, "Uploaded Image", "Image size exceeds maximum size");
        }
    }
    
    /// <summary>
    /// Validates that the provided image format is supported.
    /// </summary>
    /// <param name="contentStream">The content stream of the image to validate.</param>
    public void ValidateImageFormat(Stream? contentStream)
    {
        //will throw if stream contains invalid image format
        var image = Image.FromStream(contentStream!);
        // The loaded image is only logged, never returned.
        Log.Information("Loaded image format {ImageRawFormat}", image.RawFormat);
        if (contentStream!.CanSeek)
        {
            contentStream.Position = 0;
        }
    }

    private static bool IsValidImageContentType(string? contentType)
    {
        // Supported image content types
        var normalized = contentType?.ToLowerInvariant();
        // The match ignores case because the type is lowercased first; a null type yields null and
        // matches nothing.
        return normalized is "image/jpeg" or "image/png" or "image/gif" or "image/webp";
    }

    
}
