using Microsoft.AspNetCore.Http;
using System.IO;

namespace Dratavo.Connect.ManagementServer.Services.Helpers;

/// <summary>
/// Checks uploaded images for a valid name, content, size and format before they are stored.
/// </summary>
public interface IImageUploadRequestValidation
{
    /// <summary>
    /// Get a file name, verify its length isn't 0 and the given file has a valid extension.
    /// </summary>
    /// <param name="imageName">The file name</param>
    void ValidateName(string imageName);

    /// <summary>
    /// Get a HttpRequest object, checks if its content length > 0	 and if that's true,
    /// read and return http request's form files.
    /// </summary>
    void ValidateContent(HttpRequest requestContent);
    /// <summary>
    /// Van be used to avoid DoS attack
    /// </summary>
    /// <param name="requestContent">The http request content</param>
    /// <param name="maxImageSize">maximum allowed size for the content. Default is 5 MB</param>
    void ValidateSize(HttpRequest requestContent, int maxImageSize = (5 * 1024 * 1024));

    /// <summary>
    /// Read the stream's header and compares it to imageSavedFormat list to check if the received file is valid.
    /// leaves the Stream at the beginning.
    /// </summary>
    void ValidateImageFormat(Stream contentStream);
}
