/*
 * Exposes the HTTP endpoints under api/CloudLinkAgent, each a thin layer over ICloudLinkService or
 * IJwtService. Every action is marked with a ConnectAuthorize attribute that names a permission
 * type and an operation. Actions that touch stored data pass the inherited DatabaseContext to the
 * service, so the controller itself holds no data state. Configure and metadata work on the client
 * id taken from the caller's token, while the other agent endpoints take a numeric route id. The
 * token certificate and broker address endpoints return what the services hand back.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.Services.CloudLink;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.CloudLink;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using ControllerBase = Microsoft.AspNetCore.Mvc.ControllerBase;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// TokenUser and DatabaseContext are not declared here and come from BaseApiController;
    /// Request, Response, Ok, Created, NoContent and File come from the ASP.NET Core controller
    /// base.
    /// </summary>
    public class CloudLinkAgentController : BaseApiController
    {
        /// <summary>
        /// Both services arrive through constructor injection and are stored without checks, so a
        /// null service would only fail when an action calls it.
        /// </summary>
        public CloudLinkAgentController(ICloudLinkService cloudLinkService, IJwtService jwtService)
        {
            CloudLinkService = cloudLinkService;
            JwtService = jwtService;
        }

        /// <summary>
        /// Used by every action except GetTokenCertificate.
        /// </summary>
        private ICloudLinkService CloudLinkService { get; }

        /// <summary>
        /// Used only to read the public signing certificate bytes.
        /// </summary>
        private IJwtService JwtService { get; }

        [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentResponseWrapper), Description =
                 "On success, return CloudLinkAgentConfigureResponse")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Modify)]
        public async Task<IActionResult> ConfigureCloudLinkAgent(
            [FromBody] CloudLinkAgentConfigureRequest configRequest)
        {
            // The client id comes from the caller's token, not the request body, so a caller can
            // only configure the agent tied to its own client.
            var clientId = TokenUser.ClientId;
            // Both null and "" are rejected here, so the service never receives an empty client
            // id.
            if (string.IsNullOrEmpty(clientId))
            {
                throw new FailedOperationException(ErrorCode.InvalidClientId, "Missing clientId in token");
            }

            // The service gets the database context, the token's client id and the raw request
            // body, and its result is wrapped in the Result property of the response wrapper.
            var data = await CloudLinkService.ConfigureCloudLinkAgentAsync(DatabaseContext,
                     clientId, configRequest).ConfigureAwait(false);
            return Ok(new CloudLinkAgentResponseWrapper { Result = data });
        }

        [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentResponseWrapper), Description =
                 "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent/metadata")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Read)]
        public async Task<IActionResult> GetClaMetadata()
        {
            // Uses the same token client id check as ConfigureCloudLinkAgent, so metadata is read
            // only for the caller's own client.
            var clientId = TokenUser.ClientId;
            if (string.IsNullOrEmpty(clientId))
            {
                throw new FailedOperationException(ErrorCode.InvalidClientId, "Missing clientId in token");
            }

            // Only Read permission is named here, while the configure endpoint names Modify on the
            // same permission type.
            var data = await CloudLinkService.GetClaMetadataAsync(DatabaseContext, clientId).ConfigureAwait(false);
            return Ok(new CloudLinkAgentResponseWrapper { Result = data });
        }

        [SwaggerResponse(HttpStatusCode.Created, typeof(CloudLinkAgentView), Description = "On success, return new Cloud Link Agent")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.CloudLink, FunctionPermissions.Create)]
        public async Task<IActionResult> CreateCloudLinkAgent([FromBody] CloudLinkAgentAddView addView)
        {
            // Only Name from the posted view reaches the service. The returned object supplies the
            // Id that is used to build the Location header.
            var result = await CloudLinkService.CreateCloudLinkApiClientAsync(DatabaseContext, addView.Name)
                .ConfigureAwait(false);
            // Created returns 201 with a Location header. For example, an Id of 7 gives
            // "api/CloudLinkAgent/7", which matches the route of GetCloudLinkAgentById.
            return Created($"api/CloudLinkAgent/{result.Id}", result);
        }

        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CloudLinkAgentView>), Description =
             "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent")]
        [HttpGet]
        [ConnectAuthorize(
                 PermissionTypes.CloudLink, FunctionPermissions.Read,
                 PermissionTypes.BrokerSettings, FunctionPermissions.Modify)]
        public async Task<IActionResult> GetCloudLinkAgents([FromQuery] ItemsPaginateOpt itemsQuery)
        {
            // The paging options are bound from the query string. The returned envelope carries
            // one page of Items plus the TotalCount across all pages.
            var paginationEnvelope = await CloudLinkService.GetCloudLinkAgentsAsync(DatabaseContext, itemsQuery)
                .ConfigureAwait(false);
            // The body holds only the current page's items, not the envelope, so clients read the
            // total from the header instead.
            var result = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, paginationEnvelope.Items);
            // For example, 42 agents viewed in pages of 10 give a body of 10 items and a
            // total-count header of "42". The header is written to Response before the result
            // runs, so it goes out with the body.
            Response.Headers.Add("total-count", paginationEnvelope.TotalCount.ToString());
            return result;
        }

        [SwaggerResponse(HttpStatusCode.NoContent, null, Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent/{id:int}")]
        [HttpDelete]
        [ConnectAuthorize(PermissionTypes.CloudLink, FunctionPermissions.Delete)]
        public async Task<IActionResult> DeleteCloudLinkAgent([FromRoute(Name = "id")] int id)
        {
            // A 204 with no body is returned only when the service call completes without
            // throwing.
            await CloudLinkService.DeleteCloudLinkAgentAsync(DatabaseContext, id).ConfigureAwait(false);
            return NoContent();
        }

        [ConnectAuthorize(PermissionTypes.CloudLink, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentDependencyView), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent/{id:int}/dependencies")]
        [HttpGet]
        public async Task<IActionResult> GetCloudLinkAgentDependencies([FromRoute(Name = "id")] int id)
        {
            // The dependency view from the service is returned unchanged as the 200 body.
            var result = await CloudLinkService.GetDependenciesAsync(DatabaseContext, id);
            return Ok(result);
        }

        [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentView), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent/{id:int}")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.CloudLink, FunctionPermissions.Read)]
        public async Task<IActionResult> GetCloudLinkAgentById([FromRoute(Name = "id")] int id)
        {
            // The service result goes straight back as the 200 body, with no wrapper unlike the
            // configure and metadata endpoints.
            var data = await CloudLinkService.GetCloudLinkAgentByIdAsync(DatabaseContext, id)
                .ConfigureAwait(false);
            return Ok(data);
        }

        [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentView), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent/{id:int}/renew")]
        [HttpPut]
        [ConnectAuthorize(PermissionTypes.CloudLink, FunctionPermissions.Modify)]
        public async Task<IActionResult> RenewCloudLinkAgentCredentials([FromRoute(Name = "id")] int id)
        {
            // Whatever the service returns from renewal goes back as the body, so the caller gets
            // the renewed agent data in one round trip.
            var data = await CloudLinkService.RenewCloudLinkAgentCredentialsAsync(DatabaseContext, id)
                .ConfigureAwait(false);
            return Ok(data);
        }

        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description =
     "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent/token-cert")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.CloudLink, FunctionPermissions.Read)]
        public IActionResult GetTokenCertificate()
        {
            // The certificate comes from the JWT service alone, with no database access and no
            // token client id check.
            var bytes = JwtService.GetSigningPublicCertBytes();

            // File sends the bytes with the PEM media type and a download file name, so browsers
            // save it as connect-token-validation-cert.pem.
            return File(bytes, "application/x-pem-file", "connect-token-validation-cert.pem");
        }

        [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkBrokerView), Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent/broker")]
        [HttpGet]
        [ConnectAuthorize(PermissionTypes.CloudLink, FunctionPermissions.Read)]
        public IActionResult GetBrokerAddress()
        {
            // Reading the broker address is synchronous and takes no database context, whereas
            // setting it at SetBrokerAddress goes through the database context.
            var brokerAddress = CloudLinkService.GetBrokerAddress();
            return Ok(new CloudLinkBrokerView { Address = brokerAddress });
        }

        [SwaggerResponse(HttpStatusCode.OK, null, Description = "On success, return OK")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/CloudLinkAgent/broker")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.CloudLink, FunctionPermissions.Modify)]
        public async Task<IActionResult> SetBrokerAddress([FromBody] CloudLinkBrokerView brokerView)
        {
            // Only the Address property of the posted view is forwarded to the service.
            await CloudLinkService.SetBrokerAddressAsync(DatabaseContext, brokerView.Address)
                .ConfigureAwait(false);
            // Returns 200 with no body once the service call completes.
            return Ok();
        }
    }
}
