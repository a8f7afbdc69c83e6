/*
 * Exposes HTTP endpoints for listing, querying, renaming and deleting protocol adapters, building
 * clusters from them, reading their protocols and protocol instances, and running protocol or
 * adapter actions. Every action hands its work to the IProtocolAdaptersService given to the
 * constructor, and endpoints that change data also pass the DatabaseContext inherited from
 * BaseApiController. Paged queries put only the items in the body and the total in a "total-count"
 * response header. Each action carries its own ConnectAuthorize permission attribute, and the
 * action endpoints answer 202 Accepted instead of 200 when the service returns extra information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities;
using NSwag.Annotations;

namespace Dratavo.Connect.ManagementServer.Controllers
{
	/// <summary>
	/// Routes are declared on each action rather than on the class, so the same class serves paths
	/// under both "api/protocol-adapters" and "api/protocol-instances".
	/// </summary>
	public class ProtocolAdapterController : BaseApiController
	{
		/// <summary>
		/// The service arrives through the constructor and is kept for the controller's lifetime;
		/// no action creates or replaces it.
		/// </summary>
		public ProtocolAdapterController(IProtocolAdaptersService protocolAdaptersService)
		{
			ProtocolAdaptersService = protocolAdaptersService;
		}

		/// <summary>
		/// Getter-only, so it can be assigned only in the constructor.
		/// </summary>
		private IProtocolAdaptersService ProtocolAdaptersService { get; }

		/// <summary>
		/// Lists both a Devices and a Protocols read permission, while the single-adapter read
		/// below names only the Devices one.
		/// </summary>
		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read, PermissionTypes.Protocols, FunctionPermissions.Read)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolAdapterView>), Description = "On success, return list of protocol adapters")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters")]
		[Route("api/v1/protocol-adapters")]
		[PublicApiMethod(null)]
		[HttpGet]
		public IEnumerable<ProtocolAdapterView> GetAllProtocolAdapters()
		{
			// The service's views are returned as they are and serialized by the framework, with
			// no paging or total-count header.
			return ProtocolAdaptersService.GetAllProtocolAdapters();
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read, PermissionTypes.Protocols, FunctionPermissions.Read)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolAdapterClusterStructureView>), Description = "On success, return list of protocol adapters")]
		[SwaggerResponse(HttpStatusCode.BadRequest, typeof(IEnumerable<ProtocolAdapterClusterStructureView>), Description = "Invalid item query")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/query")]
		[HttpGet]
		public IActionResult GetProtocolAdapters([FromQuery] ItemsQuery itemQuery)
		{
			// ItemsQuery is bound from the query string; the result carries one page in Items and
			// the count of all matches in TotalCount.
			var result = ProtocolAdaptersService.QueryProtocolAdapters(itemQuery);
			// Only the page of items goes into the body, so a client that needs the full size must
			// read the header added next.
			var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result.Items);
			// Adding the header after the response object is built still works, because nothing is
			// written until the returned result executes; Add on the header dictionary throws if
			// "total-count" is already present.
			Response.Headers.Add("total-count", result.TotalCount.ToString());
			return response;
		}

		/// <summary>
		/// The ":int" route constraint means a non-numeric id never reaches this action, so the
		/// service sees only parsed integers.
		/// </summary>
		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(ProtocolAdapterView), Description = "On success, return protocol adapter")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol adapter id.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/{id:int}")]
		[HttpGet]
		public ProtocolAdapterView GetProtocolAdapter([FromRoute(Name = "id")] int id)
		{
			return ProtocolAdaptersService.GetProtocolAdapterViewById(id);
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Create)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(ProtocolAdapterView), Description = "On success, return a clster Protocol Adapter")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/cluster")]
		[HttpPost]
		public async Task<ProtocolAdapterView> BuildClusterFromProtocolAdapterAsync(ClusterBuildView buildInfo)
		{
			// Only ProtocolAdapterSourceId is read from the posted ClusterBuildView; the service
			// builds the cluster and returns the resulting adapter view.
			return await ProtocolAdaptersService.BuildClusterFromProtocolAdapterAsync(DatabaseContext, buildInfo.ProtocolAdapterSourceId).ConfigureAwait(false);
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(ProtocolAdapterView), Description = "On success, return new clster member")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol adapter id.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/clusters/{id:int}")]
		[HttpPost]
		public async Task<ProtocolAdapterView> AddClusterMembersAsync([FromRoute(Name = "id")] int id, [FromBody] IEnumerable<ClusterAddMemberView> membersInfo)
		{
			// The body takes a list, but only its first element is used. For example, a body with
			// two members whose InternalIds are 7 and 9 adds only member 7 to cluster id.
			var memberInfo = membersInfo?.FirstOrDefault();
			// The route id is passed as the cluster to extend, and the member's InternalId picks
			// what is added.
			return await ProtocolAdaptersService.AddClusterMemberAsync(DatabaseContext, id, memberInfo.InternalId).ConfigureAwait(false);
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(string), Description = "On success, return validation data serializad to string")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol adapter id.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/{id:int}/validationData")]
		[HttpGet]
		public async Task<string> GetClusterValidationInfoAsync([FromRoute(Name = "id")] int id)
		{
			// The service returns the validation data already serialized, so the string is passed
			// through without further processing.
			return await ProtocolAdaptersService.GetClusterValidationSerializedDataAsync(DatabaseContext, id).ConfigureAwait(false);
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolView>), Description = "On success, return list of protocols")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol adapter id.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/{id:int}/protocols")]
		[HttpGet]
		public IEnumerable<ProtocolView> GetProtocolsForProtocolAdapter([FromRoute(Name = "id")] int id)
		{
			// The adapter id from the route selects which adapter's protocols are turned into
			// views.
			return ProtocolAdaptersService.GetProtocolsViewsForProtocolAdapterId(id);
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
		[SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol adapter id.")]
		[SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid name.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/{id:int}")]
		[HttpPut]
		[DbContextTransactionFilter]
		public async Task<IActionResult> UpdateProtocolAdapterName([FromRoute(Name = "id")] int id, [FromBody] string name)
		{
			// The new name is bound from a bare JSON string body. This action runs under
			// DbContextTransactionFilter, as does the instance rename below, whereas the delete
			// and cluster endpoints do not carry that filter.
			await ProtocolAdaptersService.UpdateProtocolAdapterNameAsync(DatabaseContext, id, name, true).ConfigureAwait(false);
			return Ok();
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Delete)]
		[SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "One of protocol adapter id is invalid")]
		[SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "One of the protocol adapter is connected and annot be deleted")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system error")]
		[Route("api/protocol-adapters")]
		[HttpDelete]
		public async Task<IActionResult> DeleteProtocolAdapters([FromBody] IList<int> paIds)
		{
			// The whole id list goes to the service in one call, which returns nothing here; if it
			// does not throw, the response is an empty 200.
			await ProtocolAdaptersService.DeleteProtocolAdaptersAsync(DatabaseContext, paIds).ConfigureAwait(false);
			return Ok();
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
		[SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol instance id.")]
		[SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid name.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-instances/{id:int}")]
		[HttpPut]
		[DbContextTransactionFilter]
		public async Task<IActionResult> UpdateProtocolInstanceName([FromRoute(Name = "id")] int id, [FromBody] string name)
		{
			// Although it lives in the adapter controller, this route addresses a protocol
			// instance by its own id, not by an adapter id.
			await ProtocolAdaptersService.UpdateProtocolInstanceNameAsync(DatabaseContext, id, name).ConfigureAwait(false);
			return Ok();
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ProtocolInstanceView>), Description = "On success, return list of Protocol Instances")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol id.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/{id:int}/instances")]
		[HttpGet]
		public IActionResult GetProtocolInstances([FromRoute(Name = "id")] int id, [FromQuery] ItemsQuery itemQuery)
		{
			// Same paging pattern as the adapter query, restricted to instances of the adapter
			// named in the route.
			var queryResult = ProtocolAdaptersService.QueryProtocolInstancesByProtocolAdapterId(id, itemQuery);
			var response = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, queryResult.Items);
			// As with the adapter query, the full count travels in the "total-count" header while
			// the body holds only this page.
			Response.Headers.Add("total-count", queryResult.TotalCount.ToString());
			return response;
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(Dictionary<string, HashSet<string>>), Description = "On success, return collection of unreachable protocol instance addresses, grouped by protocol ID")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid protocol adapter ID")]
		[Route("api/protocol-adapters/{id:int}/instances/unreachable")]
		[HttpGet]
		public async Task<IActionResult> GetUniversallyUnreachableProtocolInstanceAddressesForProtocolAdapterAsync([FromRoute(Name = "id")] int id)
		{
			// The service returns the unreachable addresses keyed by protocol, and Ok serializes
			// that collection as the response body.
			var unreachableAddressesPerProtocol = await ProtocolAdaptersService.GetUnreachableInstanceAddressesByPaIdAsync(id).ConfigureAwait(false);

			return Ok(unreachableAddressesPerProtocol);
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
		[SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
		[SwaggerResponse(HttpStatusCode.Accepted, typeof(Dictionary<string, string>), Description = "On additional oauth workflow, return Accepted")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid input ids.")]
		[SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/{id:int}/protocol/{pid:int}/action")]
		[Route("api/v1/protocol-adapters/{id:int}/protocol/{pid:int}/action")]
		[PublicApiMethod(null)]
		[HttpPost]
		[DbContextTransactionFilter]
		[Obsolete("Use ExecuteProtocolAction instead")]
		public async Task<IActionResult> ExecuteProtocolActionForProtocolAdapter([FromRoute(Name = "id")] int protocolAdapterId, [FromRoute(Name = "pid")] int protocolId, [FromBody] ProtocolActionExecutionView protocolActionExecutionView)
		{
			// The caller's user id comes from the authenticated token, not from the request body,
			// and is handed to the service with the action.
			var userId = TokenUser.UserId;

			// Both the adapter id and the protocol id come from the route; the body describes the
			// action to run.
			var extraInfo = await ProtocolAdaptersService.ExecuteProtocolActionForProtocolAdapterAsync(DatabaseContext, protocolAdapterId, protocolActionExecutionView, userId, protocolId);

			// A non-null result means the service needs a further step from the client, so it goes
			// back as a 202 Accepted body; null means the action is finished and an empty 200 is
			// returned.
			if (extraInfo != null)
			{
				return Accepted(extraInfo);
			}

			return Ok();
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
		[SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
		[SwaggerResponse(HttpStatusCode.Accepted, typeof(Dictionary<string, string>), Description = "On additional oauth workflow, return Accepted")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid input ids.")]
		[SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/protocol/{pid:int}/action")]
		[HttpPost]
		public async Task<IActionResult> ExecuteProtocolAction([FromRoute(Name = "pid")] int protocolId, [FromBody] ProtocolAdapterActionExecutionView protocolActionExecutionView)
		{
			// Unlike the obsolete variant, the route has no adapter id and the body is a
			// ProtocolAdapterActionExecutionView. This action has no transaction filter and no
			// "api/v1" public route.
			var extraInfo = await ProtocolAdaptersService.ExecuteProtocolActionAsync(DatabaseContext, protocolActionExecutionView, TokenUser.UserId, protocolId);

			// Same rule as above: extra information from the service yields 202 with that data,
			// otherwise 200.
			if (extraInfo != null)
			{
				return Accepted(extraInfo);
			}

			return Ok();
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Read)]
		[SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ActionFormView>), Description = "On success, return list of ActionFormView")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/actions")]
		[HttpGet]
		public IActionResult GetProtocolAdapterActions()
		{
			// Returns the full list of adapter-level actions in one response, with no ItemsQuery
			// and no total-count header.
			var result = ProtocolAdaptersService.GetAllProtocolAdapterLevelActions();
			return ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, result);
		}

		[ConnectAuthorize(PermissionTypes.Devices, FunctionPermissions.Update)]
		[SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
		[SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid input ids.")]
		[SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid input parameters.")]
		[SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
		[Route("api/protocol-adapters/action")]
		[HttpPost]
		public async Task<IActionResult> ExecuteProtocolAdapterAction([FromBody] ProtocolAdapterActionExecutionView protocolActionExecutionView)
		{
			// The service's result is not used here, so the endpoint has no 202 path and answers
			// 200 whenever the call completes without throwing.
			await ProtocolAdaptersService.ExecuteProtocolAdapterActionAsync(DatabaseContext, protocolActionExecutionView, TokenUser.UserId);

			return Ok();
		}
	}
}
