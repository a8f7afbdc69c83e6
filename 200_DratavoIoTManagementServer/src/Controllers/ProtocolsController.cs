using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.IoT.ManagementServer.WebEntities.ProtocolEntities;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// MVC controller for exposing services about protocols
    /// </summary>
    public class ProtocolsController : BaseApiController
    {
        /// <summary>
        /// The protocols service is injected and held for the lifetime of this controller instance.
        /// </summary>
        public ProtocolsController(IProtocolsService protocolsService)
        {
            ProtocolsService = protocolsService;
        }

        private IProtocolsService ProtocolsService { get; }

        /// <summary>
        /// Return all protocol info
        /// Use GetProtocols and GetProtocolInstances instead
        /// </summary>
        /// <returns>IActionResult in JSON format</returns>
        /// <response code="OK">On success, return list of protocolInfo</response>
        /// <response code="InternalServerError">Internal system errors.</response>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolInfoView>), Description = "On success, return list of protocolInfo")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/protocols/info")]
        [Route("api/v1/protocols/info")]
        [PublicApiMethod]
        [ConnectAuthorize(PermissionTypes.Read, FunctionPermissions.Read)]
        [Obsolete("Use GetProtocols and GetProtocolInstances instead")]
        public IActionResult GetAllProtocolInfos()
        {
            // This obsolete endpoint stays reachable on both the plain and the v1 route; removing
            // it breaks public API callers still using either path.
            var protocolInfos = ProtocolsService.GetAllProtocolInfos(DatabaseContext);
            return Ok(protocolInfos);
        }

        /// <summary>
        /// Retunrs a list of actions per protocol ID.
        /// </summary>
        /// <returns>IActionResult in JSON format</returns>
        /// <response code="OK">On success, return list of actions by protocol</response>
        /// <response code="NotFound">No protocols found.</response>
        /// <response code="InternalServerError">Internal system errors.</response>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolActionsView>), Description = "On success, return list of actions by protocol")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "No protocols found.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/protocols/actions")]
        [Route("api/v1/protocols/actions")]
        [PublicApiMethod]
        [ConnectAuthorize(PermissionTypes.Read, FunctionPermissions.Read)]
        public IActionResult GetAllProtocolActions()
        {
            // Returns the actions grouped by protocol for every protocol in one call, reading
            // through the request's database context.
            var protocolActions = ProtocolsService.GetAllProtocolActions(DatabaseContext);
            return Ok(protocolActions);
        }

        /// <summary>
        /// Retunrs a list of all actions for the given protocol ID.
        /// </summary>
        /// <returns>IActionResult in JSON format</returns>
        /// <response code="OK">On success, return list of action</response>
        /// <response code="NotFound">Invalid protocol id.</response>
        /// <response code="InternalServerError">Internal system errors.</response>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ActionFormView>), Description = "On success, return list of action")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/protocols/{id:int}/actions")]
        [ConnectAuthorize(PermissionTypes.Read, FunctionPermissions.Read)]
        public IActionResult GetProtocolActions([FromRoute(Name = "id")] int id)
        {
            // Unlike the other public endpoints, this one has no v1 route and is not marked as a
            // public API method.
            var protocolActions = ProtocolsService.GetProtocolActions(DatabaseContext, id);
            return Ok(protocolActions);
        }

        /// <summary>
        /// Returns a list of protocol details.
        /// </summary>
        /// <returns>IActionResult in JSON format</returns>
        /// <response code="OK">On success, return list of protocols</response>
        /// <response code="InternalServerError">Internal system errors.</response>
        [HttpGet]
        [Route("api/protocols")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolAndAdapterInfoView>), Description = "On success, return list of protocols")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Read, FunctionPermissions.Read)]
        public IActionResult GetProtocols()
        {
            // No database context is passed here, unlike the info and action lookups, so the
            // protocol list comes from the service alone.
            var protocols = ProtocolsService.GetProtocols();
            return Ok(protocols);
        }

        /// <summary>
        /// Returns a list of instances for the given protocol ID.
        /// </summary>
        /// <returns>IActionResult in JSON format</returns>
        /// <response code="OK">On success, return list of Protocol Instances</response>
        /// <response code="NotFound">Invalid protocol id.</response>
        /// <response code="InternalServerError">Internal system errors.</response>
        [HttpGet]
        [Route("api/protocols/{id:int}/instances")]
        [Route("api/v1/protocols/{id:int}/instances")]
        [PublicApiMethod]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolInstanceView>), Description = "On success, return list of Protocol Instances")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Read, FunctionPermissions.Read)]
        public IActionResult GetProtocolInstances([FromRoute(Name = "id")] int id, [FromQuery] ItemsQuery itemQuery)
        {
            // The id is passed through unchecked here; any not-found outcome for an unknown
            // protocol comes from the service, not from this method.
            var paginatedList = ProtocolsService.GetProtocolInstances(id, itemQuery);
            // The response is built before the header is added, but both act on the same Response
            // object, so the header still reaches the client as long as it is set before this
            // method returns.
            var result = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, paginatedList.Items);
            // The total count travels in a header because the body carries only the current page
            // of items; a client pages by comparing it with the number of items received.
            // Headers.Add throws if a "total-count" header is already present on this response, so
            // this must stay the only place that sets it.
            Response.Headers.Add("total-count", paginatedList.TotalCount.ToString());
            return result;
        }

        /// <summary>
        /// Executes a protocol action on all instances of the protocol.
        /// </summary>
        /// <param name="protocolId">Id of the protocol to execute this action.</param>
        /// <param name="executionView">Action payload</param>
        /// <response code="OK">Return OK on success</response>
        /// <response code="NotFound">Invalid protocol id.</response>
        /// <response code="BadRequest">Invalid input parameters.</response>
        /// <response code="InternalServerError">Internal system errors.</response>
        [HttpPost]
        [Route("api/protocols/{protocolId:int}/action")]
        [Route("api/v1/protocols/{protocolId:int}/action")]
        [PublicApiMethod]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol id.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [ConnectAuthorize(PermissionTypes.Read, FunctionPermissions.Execute)]
        public async Task<IActionResult> ExecuteProtocolAction([FromRoute(Name = "protocolId")] int protocolId, [FromBody] ProtocolInstanceActionExecutionView executionView)
        {
            // The acting user comes from the signed-in token rather than from the request body, so
            // a caller cannot run the action under another user's identity.
            var userId = TokenUser.UserId;
            // The action runs on every instance of the protocol, and it is awaited so that OK is
            // sent only after the service call has finished; an exception from the service skips
            // the OK.
            await ProtocolsService.ExecuteProtocolActionAsync(DatabaseContext, protocolId, executionView, userId);
            return Ok();
        }
    }
}
