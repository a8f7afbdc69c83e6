/*
 * Runs one workflow over a set of devices. A strategy object drives it: it reshapes the payload,
 * supplies one shared operation runner and a context per device, and receives callbacks. Each
 * device with a non-null key runs its workflow concurrently under its own timeout, which is linked
 * to the caller's token. After every device finishes, the results are aggregated and the
 * strategy's completion hook is called with them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow
{
    public class WorkflowService : IWorkflowService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IDeviceWorkflowFactoryService _deviceWorkflowFactoryService;
        private ICacheManager _cacheManager;
        private IActionFiringService _actionFiringService;
        private readonly WorkflowSettings _workflowSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowService"/> class.
        /// </summary>
        public WorkflowService(IOptions<WorkflowSettings> workflowSettingsSection, IDeviceWorkflowFactoryService deviceWorkflowFactoryService, ICacheManager cacheManager, IActionFiringService actionFiringService)
        {
            _deviceWorkflowFactoryService = deviceWorkflowFactoryService;
            _cacheManager = cacheManager;
            _actionFiringService = actionFiringService;
            _workflowSettings = workflowSettingsSection.Value;
        }

        #region IWorkflowService

        public async ValueTask<DeviceCollectionWorkflowResult> RunActionsForDevicesAsync(IDeviceCollectionWorkflowStrategy collectionWorkflowStrategy, PayloadReadOnly payload, CancellationToken cancellationToken)
        {
            // The payload returned by OnStart replaces the argument, so device selection and
            // OnComplete both see the strategy's version.
            payload = await collectionWorkflowStrategy.OnStart(payload);

            // One runner is created for the whole collection and passed into every device context.
            // DeviceActionAggTimeMs defaults to 50.
            var actionRunner = collectionWorkflowStrategy.CreateDeviceOperationRunner(_actionFiringService, _workflowSettings.DeviceActionAggTimeMs);
            // Entries whose device key is null are skipped. The query is lazy, so no device
            // workflow starts until Task.WhenAll enumerates it.
            var deviceWorkflowTasks = payload.Select(kv => new { Device = kv.Key, WorkFlowOperations = kv.Value }).Where(kv => kv.Device != null)
                .Select(kv => RunDeviceWorkflowAsync(collectionWorkflowStrategy.CreateDeviceWorkflowContext(kv.Device, kv.WorkFlowOperations, actionRunner), collectionWorkflowStrategy, cancellationToken));
            
            // If any device task throws, the await rethrows. OnComplete is then never called for
            // the collection.
            var result = DeviceCollectionWorkflowResult.Aggregate(await Task.WhenAll(deviceWorkflowTasks));

            collectionWorkflowStrategy.OnComplete(result, payload);

            return result;
        }
        
        private async Task<DeviceWorkflowResult> RunDeviceWorkflowAsync(IDeviceWorkflowContext workflowCtx, IDeviceCollectionWorkflowStrategy deviceCollectionWorkflowStrategy, CancellationToken externalCancellationToken)
        {
            var flowStartTime = DateTime.Now;
            // This stays null if the factory call throws, so the final hook receives null in that
            // case.
            DeviceWorkflowResult? deviceWorkflowResult = null;

            // The limit is given in minutes. With the default of 24 * 60, each device workflow may
            // run for up to 1440 minutes before the wrapper's timeout fires.
            using (var flowCancellationTokenSource = new CancellationTokenTimeoutWrapper(externalCancellationToken, TimeSpan.FromMinutes(_workflowSettings.MaxWorkflowTimeInMinutes)))
            {
                try
                {
                    deviceWorkflowResult = await _deviceWorkflowFactoryService.RunDeviceWorkflowAsync(workflowCtx, flowCancellationTokenSource.Token);
                    return deviceWorkflowResult.Value;
                }
                finally
                {
                    // This runs on success and on exception. It is awaited before the timeout
                    // check, so the timeout hook always follows it.
                    await deviceCollectionWorkflowStrategy.OnDeviceWorkflowFinalAsync(workflowCtx, deviceWorkflowResult);

                    if (flowCancellationTokenSource.IsTimeoutRequested)
                    {
                        deviceCollectionWorkflowStrategy.OnDeviceWorkflowTimeout(workflowCtx, flowStartTime, _workflowSettings.MaxWorkflowTimeInMinutes);
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        private IDevice GetDeviceFromCache(int deviceId)
        {
            var device = _cacheManager.GetCacheManagerDevice().GetDeviceById(deviceId);
            // When the cache has no such device, the lookup returns null after logging an error
            // instead of throwing.
            if (device == null)
            {
                Log.Error("Could not find Device:{DeviceId}", deviceId);
            }

            return device;
        }

        #endregion
    }
}
