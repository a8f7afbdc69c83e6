using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.WebEntities;
using NSwag.Annotations;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// Gives OAuth client setup details and handles the authorization code callback.
    /// </summary>
    public class OauthController : BaseApiController
    {
        public OauthController(IOauthService oauthService)
        {
            OauthService = oauthService;
        }

        private IOauthService OauthService { get; }

        /// <summary>
        /// Returns the Management Server information that is needed to create an OAuth client application.
        /// </summary>
        /// <returns>
        /// An <see cref="IActionResult"/> object representing the HTTP response.
        /// </returns>
        [Route("api/oauth/info")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.Oauth, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(OauthManagementServerInfoView), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public IActionResult ReturnServerInfo()
        {
            // All three values come from MSParameterInfo, so the response reflects server
            // configuration and nothing from the request.
            return Ok(new OauthManagementServerInfoView(MSParameterInfo.OauthCallBackUrlImplicit,
                                                        MSParameterInfo.OauthCallBackUrlCode,
                                                        MSParameterInfo.OauthServerName));
        }

        /// <summary>
        /// Processes the authorization code sent by IdS, consumes it and gets access token and
        /// redirects to OAuthProcessFinished URL.
        /// </summary>
        /// <param name="code">authorization code.</param>
        /// <param name="state">state</param>
        /// <returns>
        /// An <see cref="IActionResult"/> object representing the HTTP response.
        /// </returns>
        [AllowAnonymous]
        [Route("api/oauth/callback/code")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.Found, typeof(string), Description = "On success, return direct to protocol adapters page")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid state input.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        public async Task<IActionResult> OauthCallBackCode(
            [FromQuery]string code,
            [FromQuery]string state,
            [FromQuery]string rtoken = null)
        {
            // The endpoint allows anonymous access because the caller is the identity server's
            // redirect, not a signed-in user; the service call takes only the code and state.
            await OauthService.ProcessOauthCallBack(DatabaseContext, code, state);
            // The redirect is sent only after the callback processing has completed without
            // throwing.
            return Redirect(MSParameterInfo.OauthFinishSuccessRedirect);
        }
    }
}
