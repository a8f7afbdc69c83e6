/*
 * Serves chart data: a POSTed ChartsQuery and the request's cancellation token go to the charts
 * service, and the resulting list of chart views is returned as the response body.
 */
using System.Net;

using Microsoft.AspNetCore.Mvc;

using NSwag.Annotations;

using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services.Charts;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ChartEntities;

namespace Dratavo.Connect.ManagementServer.Controllers;

public class ChartsController (IChartsService chartsService) : BaseApiController {
    private IChartsService ChartsService { get; } = chartsService;

    [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ChartDataView>), Description = "On success, return chart buckets")]
    [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid or null input parameters.")]
    [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
    [Route("api/charts")]
    [HttpPost]
    [ConnectAuthorize]
    public async Task<IActionResult> GetCharts ([FromBody] ChartsQuery chartsQuery, CancellationToken cancellationToken = default) {
        // The request's cancellation token is passed by name, so when the client disconnects the
        // service can stop its database work early.
        List<ChartDataView> chartDataViews = await ChartsService.GetChartsAsync(DatabaseContext, chartsQuery, cancellationToken: cancellationToken).ConfigureAwait(false);
        return Ok(chartDataViews);
    }
}
