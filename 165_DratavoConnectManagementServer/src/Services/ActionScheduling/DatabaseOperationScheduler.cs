/*
 * Hands an asynchronous database task to one of three scheduling modes of a helper, chosen from
 * flags fixed at construction. Hard maintenance wins over soft maintenance, and with neither flag
 * set the task is scheduled as an ordinary database operation. The stored title and action
 * scheduler are passed to the helper on every call.
 */
using Dratavo.Connect.Common.Databases;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public class DatabaseOperationScheduler : IDatabaseOperationScheduler
{
    private String title;
    private IActionScheduler actionScheduler;
    private Boolean? softMaintenance;
    private Boolean? hardMaintenance;

    public DatabaseOperationScheduler(String title, IActionScheduler actionScheduler, Boolean? softMaintenance = null, Boolean? hardMaintenance = null)
    {
        this.title = title;
        this.actionScheduler = actionScheduler;
        this.softMaintenance = softMaintenance;
        this.hardMaintenance = hardMaintenance;
    }
    public async Task ScheduleAsync(Func<Task> handler)
    {
        // A null flag counts as false, so soft: true with hard: null takes the soft branch, and
        // both null takes the ordinary branch.
        if (hardMaintenance ?? false)
        {
            // The helper's callback argument is discarded; the handler is invoked with no input.
            await DbOperationsScheduleHelper.ScheduleDbHardMaintenanceAsync(actionScheduler,
                title,
                _ =>
                {
                    return handler();
                });
        }
        else if (softMaintenance ?? false)
        {
            await DbOperationsScheduleHelper.ScheduleDbSoftMaintenanceAsync(actionScheduler,
                                                                            title,
                                                                            _ => handler());
        }
        else
        {
            await DbOperationsScheduleHelper.ScheduleDbOperationAsync(actionScheduler,
                                                                                title,
                                                                                _ => handler());
        }
    }
}
