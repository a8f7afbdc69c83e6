/*
 * Serves certified device image files by content id from the configured device images directory.
 * The id is first checked to resolve inside that directory, then the file is read through
 * CertifiedDeviceImageUtilities and returned as an attachment with a one-year Expires header.
 */
using System.Net;
using System.Net.Http;
using System.ServiceModel.Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.Common.CertifiedDevice;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class ImagesController : BaseApiController
    {
        /// <summary>
        /// Download the specified certified device image file.
        /// </summary>
        /// <param name="imageContentId">Certified device image id.</param>
        /// <returns>Certified device image file.</returns>
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description =
            "Invalid image id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/images/certified-device-image")]
        [HttpGet]
        [ConnectAuthorize]
        public IActionResult GetCertifiedDeviceImage([FromQuery] string imageContentId)
        {
            // Must run before any file access, so an id that resolves outside the images root
            // throws SecurityAccessDeniedException before anything is read.
            EnsurePathIsUnderImagesRoot(imageContentId);

            var (contents, contentType) = CertifiedDeviceImageUtilities.GetImageContentFromPath(
                CertifiedDeviceImageUtilities.GetImagePath(MSParameterInfo.DeviceImagesDir, imageContentId));

            // Expires is set one year from the current local time.
            Response.GetTypedHeaders().Expires = new DateTimeOffset(DateTime.Now.AddYears(1));
            Response.Headers.ContentDisposition = "attachment";

            return File(contents, contentType);
        }

        /// <summary>
        /// Checks that the image path is contained within an expected root
        /// </summary>
        /// <param name="imageContentId">The given content id, as a relative path</param>
        private static void EnsurePathIsUnderImagesRoot(string imageContentId)
        {
            // The root is made full and normalized so it has the same form as the resolved image
            // path it is compared with.
            var imagesRootDir = Path.GetFullPath(MSParameterInfo.DeviceImagesDir).Normalize();

            // GetFullPath collapses ".." segments; for example, root /img with id "../etc/x"
            // resolves to /etc/x, which fails the check below.
            var fullImagePath = Path.GetFullPath(Path.Combine(imagesRootDir, imageContentId))
                .Normalize();

            const string invalidIdMessage = "Invalid image id.";

            // The trailing separator stops a sibling directory such as /img2/a from passing a
            // prefix test against /img.
            var imagesRootPrefix = Path.EndsInDirectorySeparator(imagesRootDir)
                ? imagesRootDir
                : imagesRootDir + Path.DirectorySeparatorChar;

            if (fullImagePath != imagesRootDir && !fullImagePath.StartsWith(imagesRootPrefix))
            {
                throw new SecurityAccessDeniedException(invalidIdMessage);
            }
        }
    }
}
