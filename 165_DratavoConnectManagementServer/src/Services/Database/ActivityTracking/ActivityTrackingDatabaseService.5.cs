/*
 * Serves paged lists of activities and of standalone activity actions from the database context
 * for the activity tracking service interface. Each method applies the caller's property filters,
 * adds conditional cross-entity filters for artefacts or devices only when matching filter names
 * are present, and materialises the query into a view.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

public class ActivityTrackingDatabaseService(ApplicationDbContext context) : IActivityTrackingDatabaseService
{
    /// <summary>
    /// Retrieve list of activity
    /// </summary>
    ActivityView IActivityTrackingDatabaseService.GetActivityList(PagePropertyFilter f)
    {
        var query = context.Activities
            .Filter(f)
            .Where(x => f.Filters.Any(y => y.PropertyName == "ArtefactValue") ? context.ActivityArtefacts.Filter(f).Any(y => y.ActivityId == x.Id) : true)
            .Where(x => f.Filters.Any(y => y.PropertyName == "DeviceId" || y.PropertyName == "AssetTag" || y.PropertyName == "SerialNumber" || y.PropertyName == "Imei") 
                        ? context.Devices.Filter(f).Any(y => x.ActivityTargets.Any(z => z.ExternalId == ((long?)y.Id) && (int)z.ExternalType == 1)) : true);

        context.PaginationHelper(query, f);

        return new ActivityView
        {
            ActivityList = [.. query]
        };
    }

    /// <summary>
    /// Retrieve list of activity actions
    /// </summary>
    ActivityActionListView IActivityTrackingDatabaseService.GetActivityActionList(PagePropertyFilter f)
    {
        var query = context.ActivityTargets
            .Filter(f)
            .Where(x => x.ActivityId == Guid.Empty && x.ActivityActionId != null)
            .Where(x => f.Filters.Any(y => y.PropertyName == "DeviceId" || y.PropertyName == "AssetTag" || y.PropertyName == "SerialNumber" || y.PropertyName == "Imei")
                        ? context.Devices.Filter(f).Any(y => (int)x.ExternalType == 1 && x.ExternalId == y.Id) : true)
            .AsQueryable();

        context.PaginationHelper(query, f);

        return new ActivityActionListView
        {
            ActivityActionList = [.. query.Select(x => new ActivityActionView
            {
                Id = x.ActivityActionId!.Value,
                Status = x.ActivityActionStatus == null ? 0 : x.ActivityActionStatus.Value,
                DeviceId = (long)x.ExternalId,
                Action = x.ActivityActionType == null ? 0 : (ActivityActionType)x.ActivityActionType.Value,

                IsRegisteredDevice = context.Devices.Any(y => y.Id == x.ExternalId),
                CanCancel = context.ActivityExecutions
                            .Where(y => y.ActivityActionId == x.ActivityActionId)
                            .Any(c => ActionExecutionProps.ActiveActionnStatuses.Contains(c.Status.Value)),
                Date = x.TimeStamp,
                RetryCount = x.ActivityExecutions.Count - 1,
            })]
        };
    }
}
