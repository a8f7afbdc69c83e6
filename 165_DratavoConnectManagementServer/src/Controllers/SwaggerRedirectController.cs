/*
 * Sends GET requests on the bare "api" route and the old docs index routes to the Swagger UI at
 * "api/docs", keeping the app's path base so the redirect works when hosted under a sub-path.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.IO;
using System.Net;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    public class SwaggerRedirectController : BaseApiController
    {
        /// <summary>
        /// Redirect to swagger ui
        /// </summary>
        /// <returns>Ok</returns>
        [HttpGet]
        [Route("api/docs/index")]
        [Route("api/docs/index/index.html")]
        [Route("api")]
        [SwaggerResponse(HttpStatusCode.Found, typeof(ErrorView), Description = "On success, redirect to swagger UI.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult RedirectToPublic() {
            // The path base plus "/" is joined with "api/docs", e.g. "/mgmt" gives
            // "/mgmt/api/docs" and an empty base gives "/api/docs"; Replace turns any backslashes
            // into URL slashes.
            var redirectPath = Path.Combine((string)Request.PathBase + "/", "api/docs").Replace("\\", "/");
            // Redirect answers with 302 Found, the status declared above.
            return Redirect(redirectPath);
        }
    }
}
