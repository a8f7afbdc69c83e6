/*
 * Runs one workflow operation for one device and returns its device action result as a task; the
 * cancellation token is passed along with the call.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common.Communication.WebSockets;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.ActionScheduling;
using Dratavo.IoT.ProtocolDefinitions.Models;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public interface IDeviceOperationRunner
    {
        Task<DeviceActionResult> Enqueue(
            IWorkflowOperation operation,
            IDevice device,
            CancellationToken cancellation
        );
    }
}
