using System.Collections.Generic;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.IoT.ManagementServer.Filters;
using Dratavo.IoT.ManagementServer.Services.Charts;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.ChartEntities;
using NSwag.Annotations;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// Provide API to get retrieve information of charts
    /// </summary>    
    public class ChartsController : BaseApiController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartsController"/> class.
        /// </summary>
        public ChartsController(IChartsService chartsService)
        {
            ChartsService = chartsService;
        }

        /// <summary>
        /// Assigned only in the constructor, so the injected service stays fixed for this
        /// controller instance.
        /// </summary>
        private IChartsService ChartsService { get; }

        /// <summary>
        /// Gets chart buckets 
        /// </summary>
        /// <param name="chartsQuery">Query contain chart widget name, device id and sensor </param>
        /// <param name="cancellationToken">A cancellation token can be used by other objects or threads to receive notice of cancellation.
        /// More information on cancellation tokens can be found at http://msdn.microsoft.com/en-us/library/dd997396(v=vs.110).aspx </param>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ChartDataView>), Description = "On success, return chart buckets")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/charts")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> GetCharts([FromBody] ChartsQuery chartsQuery,
           CancellationToken cancellationToken = default)
        {
            // DatabaseContext is taken from BaseApiController and passed on, so the service works
            // against the context owned by this request. The request's cancellation token is
            // forwarded, so an aborted client call can stop the chart query. ConfigureAwait(false)
            // resumes without the captured context.
            var result = await ChartsService.GetChartsAsync(DatabaseContext, chartsQuery, cancellationToken: cancellationToken).ConfigureAwait(false);
            // The service result is returned as it comes back, with no null or empty check; an
            // empty set of buckets still answers 200.
            return Ok(result);
        }
    }
}
