/*
 * Sends the built-in check-in action to a set of devices, one send per device type, and reports
 * failure for devices that never got it. Devices are grouped by the type id held in the device
 * cache. Each type is checked for a check-in semantic operation, and its devices are sent the
 * action as one batch. A result tracker records which devices were handed off. Init must supply
 * the firing service before any check-in is sent.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.ActionWorkflow;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services;

public class CheckinUtilityService : ICheckinUtilityService
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()?.DeclaringType);

    public CheckinUtilityService(
        ISemanticEngineService semanticEngineService,
        IActionCreationService actionCreationService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        ICacheManager cacheManager,
        IActionResultTracker actionResultTracker)
    {
        SemanticEngineService = semanticEngineService;
        ActionCreationService = actionCreationService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        CacheManager = cacheManager;
        ActionResultTracker = actionResultTracker;
    }

    /// <summary>
    /// The firing service is passed in here rather than through the constructor. Until Init runs,
    /// the property is null and a send would fail.
    /// </summary>
    public void Init(IDeviceActionFiringService deviceActionFiringService) => DeviceActionFiringService = deviceActionFiringService;

    private ISemanticEngineService SemanticEngineService { get; }
    private IDeviceActionFiringService DeviceActionFiringService { get; set; }
    private IActionCreationService ActionCreationService { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private ICacheManager CacheManager { get; }
    private IActionResultTracker ActionResultTracker { get; }

    public async Task CreateCheckinActionAndTriggerAsync(IEnumerable<int> deviceIds, ActionResultCallback? actionResultCallback = null, bool sendNotificationToBrowser = true, bool isFingerprintingAction = false)
    {
        // The tracker starts with every device id as not processed. Whatever is still listed when
        // the method ends gets a failure callback.
        var idTracker = ActionResultTracker.GetTracker(deviceIds);
        try
        {
            var actionId = "base-module#checkin";
            // Groups ids by device type. For example, devices 1 and 2 of type 5 and device 3 of
            // type 7 give {5: [1, 2], 7: [3]}, so at most two actions are sent.
            var deviceIdsToBeProcessedByDeviceType = new Dictionary<int, List<int>>();
            var deviceCache = CacheManager.GetCacheManagerDevice();
            foreach (var deviceId in deviceIds)
            {
                var deviceTypeId = deviceCache.GetDeviceTypeId(deviceId);
                if (!deviceIdsToBeProcessedByDeviceType.TryGetValue(deviceTypeId, out var deviceIdsList))
                {
                    deviceIdsList = [];
                    deviceIdsToBeProcessedByDeviceType.Add(deviceTypeId, deviceIdsList);
                }

                deviceIdsList.Add(deviceId);
            }

            foreach (var (key, value) in deviceIdsToBeProcessedByDeviceType)
            {
                var deviceType = DeviceTypesInMemoryService.FindById(key, false)!;
                // A type only gets a check-in if its semantic operations include the exact
                // "base-module#checkin" id.
                var operation = SemanticEngineService.GetSemanticOperationsFromDeviceTypeId(deviceType.InternalId).FirstOrDefault(x => x.Operation.Id == actionId);
                if (operation is null)
                {
                    Log.Debug("DeviceType id {DeviceTypeInternalId} does not contain checkin action and auto checkin cannot be performed on device enrollment", deviceType.InternalId);
                    // This skips only this device type; its devices stay in the tracker and get
                    // the failure callback.
                    continue;
                }

                var parameters = new Dictionary<string, string>();
                // Check-in takes no inputs. The display name falls back to the action id when the
                // operation has no name.
                var action = ActionCreationService.CreateAction(actionId, operation.Operation?.Name ?? actionId, inputs: parameters);

                // Devices are marked as processed before the send. If the send throws, the finally
                // block does not report them as failed.
                idTracker.ForgetAsProcessed(value);

                if (isFingerprintingAction)
                    action.Priority = Priorities.Initialization;

                await DeviceActionFiringService.SendDeviceActionToPAAsync(action, actionResultCallback, value, RuleRunCtxOptional.Empty, collectData: false, sendNotificationToBrowser, isFingerprintingAction);
            }
        }
        finally
        {
            // This runs even when an earlier step throws, so every device that was never handed
            // off gets a failure result.
            await TriggerActionCallbackForNotProcessedDevicesAsync(actionResultCallback, idTracker.NotProcessedIds, "action was not properly processed");
        }
    }

    private async Task TriggerActionCallbackForNotProcessedDevicesAsync(ActionResultCallback? callback, IEnumerable<int>? deviceIds, string errMsg)
    {
        // With no callback there is nobody to notify, and a null id list leaves nothing to report.
        if (callback is null || deviceIds is null)
            return;

        foreach (var id in deviceIds)
        {
            var ctx = new ActionResultContext(false, true, id, errMsg);
            await ActionResultTracker.TryDeliverActionResultAsync(callback, ctx);
        }
    }
}
