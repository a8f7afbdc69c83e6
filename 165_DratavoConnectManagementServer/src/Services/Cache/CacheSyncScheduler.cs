/*
 * Runs a caller-supplied cache flush as a database operation scheduled through the action
 * scheduler, with the class name as the request title. The scheduled action request passed to the
 * lambda is ignored, and the method awaits the scheduling helper's task.
 */
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Cache
{
    internal class CacheSyncScheduler : ICacheSyncScheduler
    {
        private IActionScheduler actionScheduler;
        private const string ActionRequestTitle = nameof(CacheSyncScheduler);
        public CacheSyncScheduler(IActionScheduler actionScheduler)
        {
            this.actionScheduler = actionScheduler;
        }

        public async Task ScheduleCacheFlushingAsync(Func<Task> flushingLogic)
        {
            await DbOperationsScheduleHelper.ScheduleDbOperationAsync(actionScheduler, ActionRequestTitle, async (actionRequest) =>
            {
                await flushingLogic.Invoke();
            });
        }
    }
}
