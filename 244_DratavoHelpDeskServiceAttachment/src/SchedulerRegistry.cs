using System.Diagnostics.CodeAnalysis;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Providers;
using FluentScheduler;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi
{
    /// <summary>
    /// Scheduler based on the Fluent Scheduler plugin <see cref="https://github.com/fluentscheduler/FluentScheduler"/>
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SchedulerRegistry : Registry
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SchedulerRegistry(IDownloadProvider downloadProvider)
        {
            // ToRunNow purges once at startup before the fifteen-minute cycle begins. Exceptions
            // thrown by the purge are raised through JobManager.JobException.
            Schedule(() => downloadProvider.DeleteExpiredDownloads()).ToRunNow().AndEvery(15).Minutes();
        }
    }
}
