/*
 * Exposes HTTP endpoints under api/CloudLinkAgent that manage cloud link agents and the broker
 * address. Each action hands its input and the request's DatabaseContext to ICloudLinkService and
 * wraps the result in an HTTP response. The configure and metadata endpoints identify the agent
 * from the ClientId in the caller's token rather than from the route, and fail with
 * FailedOperationException when that ClientId is null or empty. The other agent endpoints take an
 * id from the route, and the {id:int} constraint means it must parse as an integer before the
 * action is chosen. The token certificate endpoint reads from IJwtService and passes no database
 * context.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;

using NSwag.Annotations;

using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.CloudLink;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.CloudLink;

namespace Dratavo.Connect.ManagementServer.Controllers;

/// <summary>
/// Cloud link agent controller.
/// </summary>
public class CloudLinkAgentController : BaseApiController
{
    /// <summary>
    /// Both services come in through constructor injection and are kept in get-only properties, so
    /// they cannot be replaced after construction.
    /// </summary>
    public CloudLinkAgentController(ICloudLinkService cloudLinkService, IJwtService jwtService)
    {
        CloudLinkService = cloudLinkService;
        JwtService = jwtService;
    }

    private ICloudLinkService CloudLinkService { get; }

    private IJwtService JwtService { get; }

    /// <summary>
    /// Configure the cloud link agent identified by the client id of the token.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentResponseWrapper), Description = "On success, return CloudLinkAgentConfigureResponse")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent")]
    [HttpPut]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Update)]
    public async Task<IActionResult> ConfigureCloudLinkAgent([FromBody] CloudLinkAgentConfigureRequest configRequest)
    {
        // The request body names no agent; the ClientId of the authenticated token alone selects
        // which agent the service configures.
        string clientId = TokenUser.ClientId;
        // An empty string is treated the same as null. Both throw before the service is called, so
        // the service is never handed a missing client id.
        if (string.IsNullOrEmpty(clientId))
        {
            throw new FailedOperationException(ErrorCode.CloudLinkAgentUnknownClientId, "Missing clientId in token");
        }

        // configRequest goes to the service without any checks in this method.
        var response = await CloudLinkService.ConfigureCloudLinkAgentAsync(DatabaseContext, clientId, configRequest).ConfigureAwait(false);

        // The service result is placed in CloudLinkAgentResponseWrapper.Result rather than
        // returned bare, matching the response type declared for this route.
        return Ok(new CloudLinkAgentResponseWrapper { Result = response });
    }

    /// <summary>
    /// Get metadata of the cloud link agent identified by the client id of the token.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentResponseWrapper), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent/metadata")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Read)]
    public async Task<IActionResult> GetClaMetadata()
    {
        // This is the same token-based lookup as ConfigureCloudLinkAgent, so a token without a
        // ClientId fails here with CloudLinkAgentUnknownClientId.
        string clientId = TokenUser.ClientId;
        if (string.IsNullOrEmpty(clientId))
        {
            throw new FailedOperationException(ErrorCode.CloudLinkAgentUnknownClientId, "Missing clientId in token");
        }

        var metadata = await CloudLinkService.GetClaMetadataAsync(DatabaseContext, clientId).ConfigureAwait(false);

        return Ok(new CloudLinkAgentResponseWrapper { Result = metadata });
    }

    /// <summary>
    /// Create a new cloud link agent.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.Created, typeof(CloudLinkAgentView), Description = "On success, return new Cloud Link Agent")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent")]
    [HttpPost]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Create)]
    public async Task<IActionResult> CreateCloudLinkAgent([FromBody] CloudLinkAgentAddView addView)
    {
        // Only Name from the request body reaches the service; nothing else in addView is read
        // here.
        var agent = await CloudLinkService.CreateCloudLinkApiClientAsync(DatabaseContext, addView.Name).ConfigureAwait(false);

        // The Location path is built from the new agent's Id. For example, Id 7 gives
        // api/CloudLinkAgent/7, which is the route served by GetCloudLinkAgentById.
        return Created($"api/CloudLinkAgent/{agent.Id}", agent);
    }

    /// <summary>
    /// Get a page of cloud link agents.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CloudLinkAgentView>), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Read, PermissionTypes.GlobalSettings, FunctionPermissions.Update)]
    public async Task<IActionResult> GetCloudLinkAgents([FromQuery] ItemsPaginateOpt itemsQuery)
    {
        // itemsQuery is bound from the query string. The service result carries Items for the body
        // and TotalCount for a header.
        var agents = await CloudLinkService.GetCloudLinkAgentsAsync(DatabaseContext, itemsQuery).ConfigureAwait(false);

        // Only Items goes into the body, so the body stays a plain list and the count has to
        // travel separately.
        ObjectResult result = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, agents.Items);
        // ToString gives the decimal form, so a TotalCount of 42 becomes the header value "42".
        Response.Headers.Add("total-count", agents.TotalCount.ToString());

        return result;
    }

    /// <summary>
    /// Delete a cloud link agent.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.NoContent, null, Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent/{id:int}")]
    [HttpDelete]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Delete)]
    public async Task<IActionResult> DeleteCloudLinkAgent([FromRoute(Name = "id")] int id)
    {
        // No result is read from the service. Once the call completes, the action answers 204 with
        // no body.
        await CloudLinkService.DeleteCloudLinkAgentAsync(DatabaseContext, id).ConfigureAwait(false);

        return NoContent();
    }

    /// <summary>
    /// Get dependencies of a cloud link agent.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentDependencyView), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent/{id:int}/dependencies")]
    [HttpGet]
    public async Task<IActionResult> GetCloudLinkAgentDependencies([FromRoute(Name = "id")] int id)
    {
        // The service's dependency view is returned as-is, without a response wrapper.
        var dependencies = await CloudLinkService.GetDependenciesAsync(DatabaseContext, id);

        return Ok(dependencies);
    }

    /// <summary>
    /// Get a cloud link agent by id.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentView), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent/{id:int}")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Read)]
    public async Task<IActionResult> GetCloudLinkAgentById([FromRoute(Name = "id")] int id)
    {
        // The agent view is returned directly, unlike the client-id endpoints above, which wrap
        // their result.
        var agent = await CloudLinkService.GetCloudLinkAgentByIdAsync(DatabaseContext, id).ConfigureAwait(false);

        return Ok(agent);
    }

    /// <summary>
    /// Renew the credentials of a cloud link agent.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkAgentView), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent/{id:int}/renew")]
    [HttpPut]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Update)]
    public async Task<IActionResult> RenewCloudLinkAgentCredentials([FromRoute(Name = "id")] int id)
    {
        // Whatever agent view the service returns after renewal is sent back in the body.
        var agent = await CloudLinkService.RenewCloudLinkAgentCredentialsAsync(DatabaseContext, id).ConfigureAwait(false);

        return Ok(agent);
    }

    /// <summary>
    /// Download the public certificate used to validate tokens.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent/token-cert")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Read)]
    public IActionResult GetTokenCertificate()
    {
        // The bytes come from IJwtService rather than the database. They are sent as a file
        // download with the PEM content type and a fixed file name.
        byte[] certificateBytes = JwtService.GetSigningPublicCertBytes();

        return File(certificateBytes, "application/x-pem-file", "connect-token-validation-cert.pem");
    }

    /// <summary>
    /// Get the broker address.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, typeof(CloudLinkBrokerView), Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent/broker")]
    [HttpGet]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Read)]
    public IActionResult GetBrokerAddress()
    {
        // The address is read synchronously with no database context, unlike SetBrokerAddress
        // below, which passes one.
        string address = CloudLinkService.GetBrokerAddress();

        return Ok(new CloudLinkBrokerView { Address = address });
    }

    /// <summary>
    /// Set the broker address.
    /// </summary>
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "On success, return OK")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/CloudLinkAgent/broker")]
    [HttpPost]
    [ConnectAuthorize(PermissionTypes.CloudLinkAgent, FunctionPermissions.Update)]
    public async Task<IActionResult> SetBrokerAddress([FromBody] CloudLinkBrokerView brokerView)
    {
        // brokerView.Address is forwarded as received, and the response is an empty 200.
        await CloudLinkService.SetBrokerAddressAsync(DatabaseContext, brokerView.Address).ConfigureAwait(false);

        return Ok();
    }
}
