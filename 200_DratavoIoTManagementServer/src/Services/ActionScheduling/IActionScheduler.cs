/*
 * The scheduler's entry point: it covers initialization, handler registration for one or more
 * request types, enqueueing of requests, and an async diagnostic report.
 */
using System.Threading.Tasks;
using Dratavo.IoT.Common.Diagnostics;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public interface IActionScheduler
    {
        void Init();
        
        void RegisterHandler(object handler, params RequestTypeIds[] requestTypes);

        Task EnqueueAsync(ActionRequestBase actionContainer);

        Task<DiagnosticReport> GetDiagnosticReportAsync();
    }
}
