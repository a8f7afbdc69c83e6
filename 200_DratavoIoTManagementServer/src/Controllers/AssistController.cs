/*
 * Web API controller for Assist tickets, offering a paged, searchable ticket list per device and a
 * change of a ticket's status to resolved. Each action hands the work to the injected
 * IAssistTicketService, passing the DatabaseContext inherited from BaseApiController, and then
 * shapes the HTTP response. Access is gated by ConnectAuthorize, with View for reading and Update
 * for the status change. Only the read action carries DbContextTransactionFilter.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services;
using Dratavo.IoT.ManagementServer.WebEntities;
using Swashbuckle.Swagger.Annotations;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    public class AssistController : BaseApiController
    {
        /// <summary>
        /// The ticket service arrives by constructor injection and is kept in a get-only property,
        /// so it cannot be replaced after construction.
        /// </summary>
        public AssistController(IAssistTicketService assistTicketService)
        {
            AssistTicketService = assistTicketService;
        }

        private IAssistTicketService AssistTicketService { get; }

        /// <summary>
        /// Get tickets created for a specific device.
        /// </summary>
        [ConnectAuthorize(
            PermissionTypes.Assist,
            FunctionPermissions.View)]
        [SwaggerResponse(HttpStatusCode.OK, "On success, return tickets", typeof(IEnumerable<AssistTicketView>))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Invalid Assist device id.", typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Invalid request parameters.", typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Internal system errors.", typeof(ErrorView))]
        [Route("api/ticket/device/{deviceId:int}")]
        [HttpGet]
        [DbContextTransactionFilter]
        public async Task<IHttpActionResult> GetDeviceTickets(
            int deviceId,
            [FromUri]string query = null,
            [FromUri]string sortProperty = "Status",
            [FromUri]bool sortAsc = true,
            [FromUri]int skip = 0,
            [FromUri]int take = 100)
        {
            // The int route id is turned into a string because the service takes device ids as
            // strings; without query parameters, query is null, sorting is by Status ascending,
            // and paging asks for the first 100 tickets.
            var paginatedTickets = await AssistTicketService.ConnectAndGetTicketsForDevice(DatabaseContext, deviceId.ToString(), query, sortProperty, sortAsc, skip, take);
            // The body holds only the current page's items; the full match count goes in a header,
            // so a total of 250 gives total-count 250 whatever skip and take are.
            var response = Request.CreateResponse(HttpStatusCode.OK, paginatedTickets.Items);
            response.Headers.Add("total-count", paginatedTickets.TotalCount.ToString());
            return ResponseMessage(response);
        }

        /// <summary>
        /// Update a ticket so its status changes to resolved.
        /// </summary>
        [ConnectAuthorize(
            PermissionTypes.Assist,
            FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, "On success, return ticket id", typeof(string))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Invalid Assist ticket id.", typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Invalid request parameters.", typeof(ErrorView))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Internal system errors.", typeof(ErrorView))]
        [Route("api/assist/ticket/{ticketId}/set-status-to-resolved")]
        [HttpPut]
        public async Task<IHttpActionResult> UpdateTicketStatusToResolved(
            [FromUri]string ticketId)
        {
            // The status is always the fixed string resolved, and on success the ticket id from
            // the URI is echoed back as the body.
            await AssistTicketService.ConnectAndSetStatus(DatabaseContext, ticketId, "resolved");
            return Ok(ticketId);
        }
    }
}
