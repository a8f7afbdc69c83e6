/*
 * Scheduler contract: initialize, register a handler for one or more request types, enqueue
 * requests asynchronously, and build a diagnostic report.
 */
using Dratavo.Connect.Common.Diagnostics;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IActionScheduler
{
    void Init();

    void RegisterHandler(object handler, params RequestTypeIds[] requestTypes);

    Task EnqueueAsync(ActionRequestBase actionContainer);
        
    Task<DiagnosticReport> GetDiagnosticReportAsync();
}
