/*
 * Front door for scheduling action requests. The constructor reads the config and builds a
 * QueuesLayer, then a WorkersPool built on that queues layer, and both share the config, resource
 * monitor and telemetry hub. Init initialises the queues and then starts the workers. Handlers are
 * registered per request type with the queues layer. Each enqueued request has its priority
 * resolved before it is handed to the queues layer. Dispose tears down the workers pool first,
 * then the queues layer, then the telemetry hub.
 */
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Common.Timers;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.Telemetry;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;



namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class ActionScheduler : IActionScheduler, IDisposable
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private ActionSchedulerConfig config;
        private ActionSchedulerTeleHub teleHub;
        private IExecutionContextService executionContextService;

        private QueuesLayer queuesLayer;
        private WorkersPool workersPool;
        private IActionResultTracker actionResultTracker;

        public ActionScheduler(
            IActionResultTracker actionResultTracker,
            ITelemetryService telemetryService,
            IExecutionContextService executionContextService,
            IOptions<ActionSchedulerConfig> configOption,
            IResourceMonitor resourceMonitor,
            ITimeTimerFactory timerFactory)
        {
            this.actionResultTracker = actionResultTracker;
            teleHub = telemetryService.GetTelemetryHub<ActionSchedulerTeleHub>(ActionSchedulerTeleHub.HubId);
            this.executionContextService = executionContextService;
            config = configOption?.Value;

            // A null options object or a null Value both end here, so construction fails before
            // any queue or worker exists.
            if (config == null)
            {
                throw new ArgumentNullException("Config is not defined");
            }

            // The queues layer must exist before the workers pool because the pool takes it as a
            // constructor argument.
            queuesLayer = new QueuesLayer(config, resourceMonitor, teleHub, actionResultTracker, timerFactory);
            workersPool = new WorkersPool(config, resourceMonitor, queuesLayer, teleHub);
        }

        public void Init()
        {
            // The queues are initialised before the pool starts running its workers.
            queuesLayer.Init();
            workersPool.Run();
        }

        public void RegisterHandler(object handler, params RequestTypeIds[] requestTypes)
        {
            // One handler object can be registered for several request types in a single call.
            queuesLayer.QueueContainersHandlersSet.RegisterHandler(handler, requestTypes);
        }

        public async Task EnqueueAsync(ActionRequestBase actionRequest)
        {
            // The priority is set on the request before it reaches the queues layer; the returned
            // value is not used here.
            DeterminePriorityIfRequired(actionRequest);
            await queuesLayer.EnqueueAsync(actionRequest);
        }

        public void Dispose()
        {
            // The workers pool and the queues layer are nulled after disposal so a second Dispose
            // skips them, and the pool is disposed before the queues layer it was built on.
            if (workersPool != null)
            {
                workersPool.Dispose();
                workersPool = null;
            }

            if (queuesLayer != null)
            {
                queuesLayer.Dispose();
                queuesLayer = null;
            }

            teleHub?.Dispose();
        }
        public async Task<DiagnosticReport> GetDiagnosticReportAsync()
        {
            var report = new DiagnosticReport("ActionScheduler");
            // Only the queues layer contributes an inner report.
            report.InnerReports.Add(await queuesLayer.GetDiagnosticReportAsync());
            return report;
        }

        private Priorities DeterminePriorityIfRequired(ActionRequestBase actionRequest)
        {
            // The fallback order is the request's own priority, then the current execution
            // context's priority (the service or its context may be null), then
            // PriorityDefault.Value. For example, a request with no priority, enqueued where the
            // context priority is set, takes the context's priority.
            Priorities priority = actionRequest.Priority ?? executionContextService?.ExecutionContext?.Priority ?? PriorityDefault.Value;

            // Only a missing priority is filled in; an explicit priority on the request is never
            // overwritten.
            if (!actionRequest.Priority.HasValue)
            {
                actionRequest.OverridePriority(priority);
            }
            return priority;
        }
    }
}
