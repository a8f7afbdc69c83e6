/*
 * Runs one workflow operation for one device, returning its device action result asynchronously;
 * the token can cancel it.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IDeviceOperationRunner
{
    Task<DeviceActionResult> Enqueue(IWorkflowOperation operation, IDevice arg, CancellationToken cancellation);
}
