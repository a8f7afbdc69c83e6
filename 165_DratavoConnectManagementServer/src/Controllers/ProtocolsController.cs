/*
 * Exposes HTTP endpoints that read protocol data (protocol infos, actions across all protocols or
 * for one protocol id, protocols with their adapters, and paged protocol instances) and one POST
 * endpoint that executes a protocol action. Each action hands its work to the injected
 * IProtocolsService and wraps the result in a response. Most calls also pass the DatabaseContext
 * inherited from BaseApiController, while GetProtocols and GetProtocolInstances call the service
 * without it. Each action declares its own ConnectAuthorize permission. Actions marked
 * PublicApiMethod also answer under an api/v1 prefix.
 */
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using System.Net;

namespace Dratavo.Connect.ManagementServer.Controllers
{
  /// <summary>
  ///   API call related with Protocols.
  /// </summary>
  public class ProtocolsController(IProtocolsService protocolsService) : BaseApiController
  {
    /// <summary>
    /// Holds the primary-constructor service in a get-only property, so every action below uses the
    /// same instance.
    /// </summary>
    private IProtocolsService ProtocolsService { get; } = protocolsService;

    /// <summary>
    /// Still served on both routes, but marked obsolete so that compiled callers get a warning
    /// steering them to GetProtocols and GetProtocolInstances.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Protocols, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<WebEntities.ProtocolEntities.ProtocolInfoView>),
      Description = "On success, return list of protocolInfo")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/protocols/info")]
    [Route("api/v1/protocols/info")]
    [PublicApiMethod]
    [HttpGet]
    [Obsolete("Use GetProtocols and GetProtocolInstances instead")]
    public IActionResult GetAllProtocolInfos()
    {
      // Whatever the service returns is sent with status 200; this method has no branch that
      // produces another status.
      return Ok(ProtocolsService.GetAllProtocolInfos(DatabaseContext));
    }

    /// <summary>
    ///   Returns a list of all available protocol actions
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Protocols, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolActionsView>),
      Description = "On success, return list of actions by protocol")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "No protocols found.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/protocols/actions")]
    [Route("api/v1/protocols/actions")]
    [PublicApiMethod]
    [HttpGet]
    public IActionResult GetAllProtocolActions()
    {
      // Collects actions across all protocols in one call, unlike GetProtocolActions, which takes
      // a single id.
      return Ok(ProtocolsService.GetAllProtocolActions(DatabaseContext));
    }

    /// <summary>
    ///   Returns a list of actions for a specified protocol
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Protocols, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ActionFormView>),
      Description = "On success, return list of action")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/protocols/{id:int}/actions")]
    [HttpGet]
    public IActionResult GetProtocolActions([FromRoute(Name = "id")] int id)
    {
      // The int route constraint means a non-numeric id segment never matches this route, so id is
      // always a parsed integer here.
      var getProtocolActions = ProtocolsService.GetProtocolActions(DatabaseContext, id);
      return Ok(getProtocolActions);
    }

    /// <summary>
    ///   Returns a list of protocols and its adapters
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Protocols, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<WebEntities.ProtocolEntities.ProtocolAndAdapterInfoView>),
      Description = "On success, return list of protocols")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/protocols")]
    [HttpGet]
    public IActionResult GetProtocols()
    {
      // Called without DatabaseContext, unlike the info and action lookups above.
      var getProtocols = ProtocolsService.GetProtocols();
      return Ok(getProtocols);
    }

    /// <summary>
    /// Paged listing. ItemsQuery is bound from the query string, and the total row count is
    /// returned in a header rather than in the body.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Protocols, FunctionPermissions.Read)]
    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<WebEntities.ProtocolEntities.ProtocolInstanceView>),
      Description = "On success, return list of Protocol Instances")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol id.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/protocols/{id:int}/instances")]
    [Route("api/v1/protocols/{id:int}/instances")]
    [PublicApiMethod]
    [HttpGet]
    public IActionResult GetProtocolInstances([FromRoute(Name = "id")] int id, [FromQuery] ItemsQuery itemQuery)
    {
      var result = ProtocolsService.GetProtocolInstances(id, itemQuery);

      // Only the current page of items goes into the body. For example, a result with 20 items and
      // TotalCount 120 yields a 20-element body.
      var res = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);

      // Added to Response before returning, so the header travels with the already-built result,
      // e.g. total-count: 120 for the case above.
      Response.Headers.Add("total-count", result.TotalCount.ToString());

      return res;
    }

    /// <summary>
    /// Execution is gated by the Create permission, while every read endpoint in this controller
    /// requires only Read.
    /// </summary>
    [ConnectAuthorize(PermissionTypes.Protocols, FunctionPermissions.Create)]
    [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
    [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol id.")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/protocols/{protocolId:int}/action")]
    [Route("api/v1/protocols/{protocolId:int}/action")]
    [PublicApiMethod]
    [HttpPost]
    public async Task<IActionResult> ExecuteProtocolAction([FromRoute(Name = "protocolId")] int protocolId, [FromBody] WebEntities.ProtocolInstanceActionExecutionView executionView)
    {
      // The caller's user id comes from the request's token and is passed to the service alongside
      // the execution request.
      var userId = TokenUser.UserId;
      // The call is awaited, so an exception from the service propagates out of this action before
      // any 200 is produced.
      await ProtocolsService.ExecuteProtocolActionAsync(DatabaseContext, protocolId, executionView, userId);
      // Success returns an empty 200 body with no execution result.
      return Ok();
    }
  }
}
