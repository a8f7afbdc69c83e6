/*
 * Runs lists of workflow operations for many devices at once and merges their per-device results
 * into one collection result. A strategy object drives each stage: it may rewrite the payload at
 * start, builds one operation runner for the whole call, builds a context for each device and is
 * told when each device finishes, times out, and when the collection completes. Device ids are
 * resolved through the cache, and ids with no cached device are logged and skipped. Each device
 * workflow runs under its own token, which combines the caller's cancellation with the configured
 * maximum workflow time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.SemanticEngineObjects;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Actions;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow
{
    public class WorkflowService : IWorkflowService
    {
        /// <summary>
        /// Logger tagged with this class as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase
                                       .GetCurrentMethod()
                                      .DeclaringType);

        private IDeviceWorkflowFactoryService _deviceWorkflowFactoryService;
        private ICacheManager _cacheManager;
        private IActionFiringService _actionFiringService;

        private readonly WorkflowSettings workflowSettings;

        public async ValueTask<DeviceCollectionWorkflowResult> RunActionsForDevicesAsync(IDeviceCollectionWorkflowStrategy collectionWorkflowStrategy, IReadOnlyDictionary<int, IReadOnlyList<IWorkflowOperation>> payload, CancellationToken cancellationToken)
        {
            // The payload returned by OnStart replaces the caller's, and it is also what
            // OnComplete receives.
            payload = await collectionWorkflowStrategy.OnStart(payload);
            // One runner is shared by every device in this call; its aggregation time comes from
            // DeviceActionAggTimeMs, which defaults to 50 ms.
            IDeviceOperationRunner actionRunner = collectionWorkflowStrategy.CreateDeviceOperationRunner(_actionFiringService, workflowSettings.DeviceActionAggTimeMs);
            // Unknown devices are dropped before a context is built, but their entries stay in the
            // payload handed to OnComplete; if any device task throws, the awaited Task.WhenAll
            // rethrows, and Aggregate and OnComplete are not reached.
            DeviceCollectionWorkflowResult res = DeviceCollectionWorkflowResult.Aggregate(
                await Task.WhenAll(
                        payload.Select(kv => (device: GetDeviceFromCache(kv.Key), workflowOperations: kv.Value))
                               .Where((kv) => kv.device != null)
                               .Select((kv) =>
                                           RunDeviceWorkflowAsync(
                                                   collectionWorkflowStrategy.CreateDeviceWorkflowContext(kv.device, kv.workflowOperations, actionRunner),
                                                    collectionWorkflowStrategy,
                                                    cancellationToken)))
                );
            collectionWorkflowStrategy.OnComplete(res, payload);
            return res;
        }

        private async Task<DeviceWorkflowResult> RunDeviceWorkflowAsync(
            IDeviceWorkflowContext workflowCtx,
            IDeviceCollectionWorkflowStrategy deviceCollectionWorkflowStrategy,
            CancellationToken externalCancellationToken
          )
        {
            // Local start time, passed to the timeout hook.
            DateTime flowStartTime = DateTime.Now;
            using CancellationTokenTimeoutWrapper flowCancellationTokenSource = new(externalCancellationToken, TimeSpan.FromMinutes(workflowSettings.MaxWorkflowTimeInMinutes));
            // Stays null if the factory call throws or is cancelled, so the final hook can get
            // null.
            DeviceWorkflowResult? deviceWorkflowResult = default;
            try
            {
                // The token comes from the wrapper built from the caller's token and
                // MaxWorkflowTimeInMinutes; the default 1440 gives 24 hours.
                deviceWorkflowResult = await _deviceWorkflowFactoryService.RunDeviceWorkflowAsync(workflowCtx, flowCancellationTokenSource.Token);
                return deviceWorkflowResult.Value;
            }
            finally
            {
                // Runs on success, failure and cancellation alike; if this hook throws, the
                // timeout check below is skipped.
                await deviceCollectionWorkflowStrategy.OnDeviceWorkflowFinalAsync(workflowCtx, deviceWorkflowResult);
                // Checked after the final hook, so a timed-out device gets both calls, final hook
                // first.
                if (flowCancellationTokenSource.IsTimeoutRequested)
                {
                    deviceCollectionWorkflowStrategy.OnDeviceWorkflowTimeout(workflowCtx, flowStartTime, workflowSettings.MaxWorkflowTimeInMinutes);
                }
            }
        }

        public WorkflowService(IOptions<WorkflowSettings> workflowSettingsSection, IDeviceWorkflowFactoryService deviceWorkflowFactoryService, ICacheManager cacheManager, IActionFiringService actionFiringService)
        {
            _deviceWorkflowFactoryService = deviceWorkflowFactoryService;
            _cacheManager = cacheManager;
            _actionFiringService = actionFiringService;
            workflowSettings = workflowSettingsSection.Value;
        }

        /// <summary>
        /// Returns null for an id missing from the cache after logging an error; the caller filters
        /// those out.
        /// </summary>
        private IDevice GetDeviceFromCache(int deviceId)
        {
            IDevice? device = _cacheManager.GetCacheManagerDevice().GetDeviceById(
                        deviceId
                       );
            if (device is null)
            {
                Log.Error("Could not find Device:{DeviceId}", deviceId);
            }

            return device;
        }
    }
}
