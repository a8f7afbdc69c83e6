/*
 * Narrows a query of activity initiators by a filter whose first path segment names a related
 * table; the filter is passed on to that table, and an initiator is kept when at least one
 * filtered row links back to it.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
{
	/// <summary>
	/// Only builds the query; the subqueries run in the database when the caller enumerates it.
	/// </summary>
	private IQueryable<ActivityInitiatorEntity> ApplyFilter(ApplicationDbContext context, PagePropertyFilter filter, IQueryable<ActivityInitiatorEntity> query)
	{
    	// Three arms match on ActivityId. The ExternalType arm matches device Id against
    	// ExternalId and keeps only initiators whose type is Device. Any other first segment
    	// matches no arm, so the switch expression throws.
    	return filter.Path[0] switch
    	{
    	    nameof(ActivityInitiatorEntity.ActivityTargets) => query
    	.Where(x => context.ActivityTargets.Filter(filter).Any(y => y.ActivityId == x.ActivityId)),
    	    nameof(ApplicationDbContext.ActivityExecutions) => query
    	.Where(x => context.ActivityExecutions.Filter(filter).Any(y => y.ActivityId == x.ActivityId)),
    	    nameof(ActivityInitiatorEntity.ActivityArtifacts) => query
    	.Where(x => context.ActivityArtefacts.Filter(filter).Any(y => y.ActivityId == x.ActivityId)),
    	    nameof(ActivityInitiatorEntity.ExternalType) => query
    	.Where(x => context.Devices.Filter(filter).Any(y => y.Id == x.ExternalId && x.ExternalType == ExternalObjectTypes.Device)),
    	};
	}
}
