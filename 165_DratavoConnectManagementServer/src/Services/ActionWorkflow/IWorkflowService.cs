/*
 * Runs actions for a set of devices under a collection strategy and payload, returning the
 * collection result as a ValueTask, which should be awaited only once.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IWorkflowService
{
    ValueTask<DeviceCollectionWorkflowResult> RunActionsForDevicesAsync(
        IDeviceCollectionWorkflowStrategy collectionWorkflowStrategy,
        PayloadReadOnly payload,
        CancellationToken cancellationToken);
}
