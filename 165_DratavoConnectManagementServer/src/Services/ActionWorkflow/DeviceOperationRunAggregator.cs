/*
 * Batches device operations arriving within a time frame and fires each batch's action on all its
 * devices in one call to the action firing service. The key overrides treat entries as alike when
 * they share the operation's sequential index and the device type id. The argument overrides
 * instead compare device id and sequential index. Run turns each final action result back into a
 * per-device DeviceActionResult through the base class callback, and reports any error with a null
 * device. initCallback runs at most once.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

internal class DeviceOperationRunAggregator(
    int aggTimeFrameMs,
    IActionFiringService actionFiringService,
    RuleRunCtxOptional ruleRunCtxOptional,
    IWorkflowTeleHub teleHub,
    Action initCallback)
    : TimeFrameAggregatorBase<IWorkflowOperation, IDevice, DeviceActionResult>(aggTimeFrameMs),
        IDeviceOperationRunner
{
    /// <summary>
    /// 0 until the first Run finishes, then 1; set with Interlocked so concurrent batches cannot
    /// both invoke initCallback.
    /// </summary>
    private int isInitialized;

    protected override void Run(IWorkflowOperation operation, IReadOnlyList<IDevice> devices, Func<IDevice, DeviceActionResult, Exception, bool> callback)
    {
        try
        {
            if (teleHub != null)
            {
                teleHub.AddAggregationBatches();
                teleHub.AddNumberOfProcessedDevices(devices.Count);
            }

            // Duplicate device ids make ToDictionary throw, which the outer catch reports as a
            // batch error.
            var dict = devices.ToDictionary(x => x.Id);
            var resultCallback = ActionResultCallback.Create(
                dict.Keys,
                (_, result) =>
            {
                try
                {
                    // Intermediate results are ignored; only a final result completes a device's
                    // entry.
                    if (result.Final)
                    {
                        ActionResponse response = null;
                        if (result.Results.TryGet<ActionResponseResultItem>(out var dataItem) &&
                            dataItem?.ActionResponse != null)
                        {
                            response = dataItem.ActionResponse;
                        }

                        // A result for an id outside this batch cannot be mapped to a device, so
                        // it is reported as an error instead.
                        if (!dict.TryGetValue(result.AssociatedId, out var device))
                        {
                            callback(null, default, new Exception($"Callback returned the id {result.AssociatedId} that was not present in the original payload"));
                        }
                        else
                        {
                            callback(
                                device,
                                new DeviceActionResult(result.Success ? DeviceActionResultStatus.Success : DeviceActionResultStatus.Failure, result.Description, response),
                                null
                                );
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while handling a result go to the callback instead of
                    // escaping into the firing service.
                    callback(null, default, ex);
                }

                return Task.CompletedTask;
            });

            // Per-device outcomes arrive later through resultCallback, not from this call's return
            // value.
            actionFiringService.FireActionFromSequentialRuleAsync(devices, operation.Action, ruleRunCtxOptional, operation.Action.IsDataCollection, resultCallback);
        }
        catch (Exception ex)
        {
            callback(null, default, ex);
        }
        finally
        {
            // Being in finally, initCallback fires after the first batch even when that batch
            // failed.
            if (initCallback != null && Interlocked.Exchange(ref isInitialized, 1) == 0)
            {
                initCallback();
            }
        }
    }

    protected override bool KeyEquals((IWorkflowOperation, IDevice) x, (IWorkflowOperation, IDevice) y)
    {
        return Equals(x.Item1.SequentialIndex, y.Item1.SequentialIndex) && Equals(x.Item2.DeviceTypeId, y.Item2.DeviceTypeId);
    }

    protected override int KeyGetHashCode((IWorkflowOperation, IDevice) obj)
    {
        return HashCode.Combine(obj.Item1.SequentialIndex, obj.Item2.DeviceTypeId);
    }

    protected override bool KeyArgEquals((IWorkflowOperation, IDevice) x, (IWorkflowOperation, IDevice) y)
    {
        return Equals(x.Item2.Id, y.Item2.Id) && Equals(x.Item1.SequentialIndex, y.Item1.SequentialIndex);
    }

    protected override int KeyArgGetHashCode((IWorkflowOperation, IDevice) obj)
    {
        return HashCode.Combine(obj.Item2.Id, obj.Item1.SequentialIndex);
    }
}
