/*
 * Lists activity initiators narrowed by a page filter and returns them as job execution DTOs. Each
 * recognised filter key adds a condition that keeps an initiator only when some row of a related
 * table, with the same filter applied, shares its ActivityId or device id.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Database.Common;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Dtos;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking
{
    public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
    {
        public async Task<List<JobExecutionDto>> GetActivity(PagePropertyFilter filter)
        {
            // Stays an unexecuted query; each Where below stacks, so conditions combine with AND.
            var activityExecutions = _context.ActivityInitiators.AsQueryable();

            if (filter.Has("Priority"))
            {
                // The whole filter goes to the related table, not only this key.
                activityExecutions = activityExecutions.Where(x => _context.ActivityTargets.Filter(filter)
                    .Any(q => q.ActivityId == x.ActivityId));
            }

            if (filter.Has("Result"))
            {
                activityExecutions = activityExecutions.Where(x => _context.ActivityExecutions.Filter(filter)
                    .Any(q => q.ActivityId == x.ActivityId));
            }

            if (filter.Has("Artefacts.ArtefactInformation"))
            {
                activityExecutions = activityExecutions.Where(x => _context.ActivityArtefacts.Filter(filter)
                    .Any(q => q.ActivityId == x.ActivityId));
            }

            if (filter.Has("Devices.DeviceName"))
            {
                // Matches only initiators whose ExternalType casts to 1 and whose ExternalId
                // equals a filtered device's Id; a null ExternalId never matches.
                activityExecutions = activityExecutions.Where(x =>
                    _context.Devices.Filter(filter).Any(y =>
                        (long?) y.Id == x.ExternalId && (int) x.ExternalType == 1));
            }

            // The query runs here, loading Targets with each initiator.
            return await activityExecutions.Include("Targets").ToJobExecutionsAsync();
        }
    }
}
