using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.Services.Helpers;

/// <summary>
/// Validator class to validate for HTTP based image upload requests
/// </summary>
public interface IImageUploadRequestValidation
{
    /// <summary>
    /// Validate image name in the request
    /// </summary>
    /// <param name="imageName">Expected image name</param>
    void ValidateName(string imageName);

    /// <summary>
    /// Validate http request content is present or not
    /// </summary>
    /// <param name="requestContent">Http request object</param>
    void ValidateContent(HttpRequest requestContent);

    /// <summary>
    /// Validate image size is with in acceptable range <see cref="SoftwareDistributionSettings"/>
    /// </summary>
    /// <param name="requestContent">Http request object</param>
    /// <param name="maxImageSize">Extract <see cref="SoftwareDistributionSettings.MaxImageSize"/> by injecting <see cref="IOptionsSnapshot{TOptions}"/></param>
    void ValidateSize(HttpRequest requestContent, int maxImageSize = 0x500000);

    /// <summary>
    /// Validate the image format
    /// </summary>
    /// <param name="contentStream">Content stream of the file</param>
    void ValidateImageFormat(Stream contentStream);
}
