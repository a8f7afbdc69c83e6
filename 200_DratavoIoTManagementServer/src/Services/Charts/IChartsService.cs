/*
 * Builds chart data for a query; externalNow optionally replaces the current time, and
 * cancellation is supported.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities.ChartEntities;

namespace Dratavo.IoT.ManagementServer.Services.Charts
{
    public interface IChartsService
    {
        Task<List<ChartDataView>> GetChartsAsync(ApplicationDbContext context, ChartsQuery chartsQuery, DateTimeOffset? externalNow = null, CancellationToken cancellationToken = default);
    }
}
