/*
 * Strategy hooks that shape a workflow run over a collection of devices. OnStart may hand back a
 * payload other than the one it receives. The strategy builds an operation runner from the action
 * firing service and an aggregation time frame in milliseconds. It also builds a per-device
 * context that binds a device, its operations and that runner. Per-device hooks receive the final
 * result, which is nullable, and timeouts given a start time and minutes. OnComplete receives the
 * collection result along with the payload.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public interface IDeviceCollectionWorkflowStrategy
{
    ValueTask<PayloadReadOnly> OnStart(PayloadReadOnly payload);

    IDeviceOperationRunner CreateDeviceOperationRunner(IActionFiringService actionFiringService, int aggTimeFrameMs);

    IDeviceWorkflowContext CreateDeviceWorkflowContext(IDevice device,
                                                       IReadOnlyList<IWorkflowOperation> operations,
                                                       IDeviceOperationRunner operationRunner);

    ValueTask OnDeviceWorkflowFinalAsync(IDeviceWorkflowContext deviceWorkflowContext, DeviceWorkflowResult? result);

    void OnDeviceWorkflowTimeout(IDeviceWorkflowContext deviceWorkflowContext, DateTime startTime, int timeoutInMinutes);

    void OnComplete(DeviceCollectionWorkflowResult result,
                    PayloadReadOnly payload);
}
