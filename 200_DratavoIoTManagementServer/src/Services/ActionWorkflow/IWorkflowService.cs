/*
 * Runs a payload of operation lists through a given collection strategy and returns the collection
 * result; the run can be cancelled by token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public interface IWorkflowService
    {
        ValueTask<DeviceCollectionWorkflowResult> RunActionsForDevicesAsync(
            IDeviceCollectionWorkflowStrategy collectionWorkflowStrategy,
            IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>> payload,
            CancellationToken cancellationToken
        );
    }
}
