/*
 * Declares a single asynchronous query that turns a ChartsQuery into a list of chart data views.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.ChartEntities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Charts;

public interface IChartsService
{
	/// <summary>
	/// externalNow lets the caller supply the reference time. When it is null, the implementation
	/// decides what now is. Cancellation is optional and defaults to none.
	/// </summary>
	Task<List<ChartDataView>> GetChartsAsync(ApplicationDbContext context, ChartsQuery chartsQuery, DateTimeOffset? externalNow = null, CancellationToken cancellationToken = default);
}
