/*
 * Contract for a disposable service whose work runs through RunAsync.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.IoT.NGCommon.JobSchedule
{
    public interface IJobSchedulerService : IDisposable
    {
        Task RunAsync();
    }
}
