/*
 * Web API controller that returns rule histories as a filtered page. Its single GET action
 * forwards rule id, history type, time window, search text and paging to IRuleHistoryService with
 * the inherited DatabaseContext. It then writes the page items to the response body and the
 * overall count to a total-count header. Reading requires View permission on Rules.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services.Rules;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using Swagger = Swashbuckle.Swagger.Annotations;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    public class RuleHistoryController : BaseApiController
    {
        public RuleHistoryController(IRuleHistoryService ruleHistoryService)
        {
            RuleHistoryService = ruleHistoryService;
        }

        private IRuleHistoryService RuleHistoryService { get; }

        /// <summary>
        /// Gets a list of rule histories.
        /// </summary>
        /// <attribute>
        ///     <remarks>Gets a list of rule histories if they all belong to one rule. If no rule is specified, then all rule histories are returned.
        ///     </remarks>
        /// </attribute>
        /// <returns>The rule histories.</returns>
        [ConnectAuthorize(PermissionTypes.Rules, FunctionPermissions.View)]
        [Route("api/rule-history")]
        [Swagger.SwaggerResponse(HttpStatusCode.OK, "On success, return the list of rule histories", typeof(IEnumerable<RuleHistoryView>))]
        [Swagger.SwaggerResponse(HttpStatusCode.NotFound, "Invalid rule id.", typeof(ErrorView))]
        [Swagger.SwaggerResponse(HttpStatusCode.InternalServerError, "Internal system errors.", typeof(ErrorView))]
        [HttpGet]
        public IHttpActionResult GetRuleHistories(
            [FromUri] int? ruleId,
            [FromUri] RuleHistoryType? type,
            [FromUri] DateTimeOffset? startTime = null,
            [FromUri] DateTimeOffset? endTime = null,
            [FromUri] string query = null,
            [FromUri] int skip = 0,
            [FromUri] int take = 100)
        {
            // Type is passed before the time bounds to match the service signature; a null ruleId
            // means no rule filter, and paging defaults to skip 0, take 100.
            var ruleHistories = RuleHistoryService.GetRuleHistories(DatabaseContext, ruleId, type, startTime, endTime, query, skip, take);

            var response = Request.CreateResponse(HttpStatusCode.OK, ruleHistories.Items);
            // The body carries only the page items, so this header is how callers learn the size
            // of the whole filtered result.
            response.Headers.Add("total-count", ruleHistories.TotalCount.ToString());

            return ResponseMessage(response);
        }
    }
}
