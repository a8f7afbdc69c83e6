/*
 * Builds one instance of each known queue type at startup, applies its configuration section, and
 * maps every request type the queue declares to that queue. Incoming requests are routed by
 * request type to their queue for pre-processing, and handlers are registered the same way.
 * Peeking and diagnostics visit all queues in the fixed order of the known-types table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling.Messaging;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class ContainersQueueCollection : IQueueContainersHandlersSet
    {
        public IEnumerable<ResourceConditionOrigins> AllConditionOrigins { get; private set; }
        /// <summary>
        /// One worker resource type per known queue type, taken from the table below.
        /// </summary>
        public IEnumerable<ResourceTypeIds> WorkerRelatedResourceTypeIds => knownQueueTypes.Select(x => x.queueResourceType);

        public ContainersQueueCollection(ActionSchedulerConfig config, IQueuesToolsLocator toolsLocator)
        {
            this.toolsLocator = toolsLocator;
            // All queues are created here in the constructor, so the set of queues stays fixed for
            // the collection's lifetime.
            CreateQueuesMapToRequestTypeIds(config);
        }

        public IList<IPeekProbe> PeekAll(IResourcesState resourcesState)
        {
            var result = new List<IPeekProbe>();
            // Returns one probe per queue, in the order of the known-types table.
            foreach (var actionQueue in allQueues)
            {
                result.Add(actionQueue.Peek(resourcesState));
            }
            return result;
        }

        public IPreProcessingResult PreProcessContainer(ActionRequestBase actionRequest)
        {
            var requestId = actionRequest.RequestTypeId;
            // A request type with no mapped queue throws instead of falling back to a default
            // queue.
            if (!queuesPerRequestTypeId.TryGetValue(requestId, out var queue))
            { throw new Exception($"RequestTypeId {requestId} is not mapped to a queue"); }
            return queue.PreProcess(actionRequest);
        }

        public void RegisterHandler(object handler, params RequestTypeIds[] requestTypes)
        {
            foreach (var requestType in requestTypes)
            {
                // Each request type has its own try, so an unknown type is counted and logged
                // while the remaining types still get registered.
                try
                {
                    if (!queuesPerRequestTypeId.TryGetValue(requestType, out IContainersQueue queue))
                    { throw new Exception($"Unknown request type id {requestType}"); }
                    queue.RegisterHandler(handler, requestType);
                }
                catch (Exception e)
                {
                    toolsLocator.TeleHub?.CountFailures();
                    Log.Error(e, "Failed to register handler for {RequestType}", requestType);
                }
            }
        }

        public DiagnosticReport GetDiagnosticReport()
        {
            var report = new DiagnosticReport("QueueCollection");
            foreach (var containersQueue in allQueues)
            {
                // A fresh snapshot is taken for each queue, so each queue report uses its own
                // state, and the ResourcesState property ends up holding the last snapshot taken.
                var resourcesState = toolsLocator.ResourceMonitor.GetSnapshot();
                report.Properties["ResourcesState"] = resourcesState.ToString();
                var queueReport = containersQueue.GetDiagnosticReport(resourcesState);
                report.InnerReports.Add(queueReport);
            }

            return report;
        }

        private void CreateQueuesMapToRequestTypeIds(ActionSchedulerConfig config)
        {
            var conditionOriginsList = new List<ResourceConditionOrigins>();
            foreach (Type queueType in knownQueueTypes.Select(x => x.type))
            {
                // Each queue type needs a public constructor that takes the tools locator, because
                // Activator.CreateInstance passes it as the only argument.
                var queue = (IContainersQueue)Activator.CreateInstance(queueType, toolsLocator);

                // Matches the config section by QueueId; with no matching entry, or a null config,
                // Configure receives null.
                var queueConfig = config?.Queues.FirstOrDefault(x => x.QueueId == queue.QueueId);
                queue.Configure(queueConfig);

                conditionOriginsList.Add(queue.ResourceConditionOrigin);
                allQueues.Add(queue);
                toolsLocator.TeleHub?.RegisterQueue(queue);

                foreach (var requestTypeId in queue.RelatedRequestTypeIds)
                {
                    // If two queues declare the same request type, the queue later in the table
                    // wins.
                    queuesPerRequestTypeId[requestTypeId] = queue;
                }
            }

            // Holds one condition origin per queue, in creation order.
            AllConditionOrigins = conditionOriginsList;
        }

        private List<IContainersQueue> allQueues = new List<IContainersQueue>();
        private Dictionary<RequestTypeIds, IContainersQueue> queuesPerRequestTypeId = new Dictionary<RequestTypeIds, IContainersQueue>();
        private IQueuesToolsLocator toolsLocator;
        /// <summary>
        /// The order of this table sets the order of creation, peeking and diagnostics, and each
        /// entry pairs a queue type with the worker resource type reported by
        /// WorkerRelatedResourceTypeIds.
        /// </summary>
        private static (Type type, ResourceTypeIds queueResourceType)[] knownQueueTypes = [ (typeof(CommonActionsQueue), ResourceTypeIds.GeneralWorkloadWorkers),
                                                                                            (typeof(FsRelatedActionsQueue), ResourceTypeIds.FsRelatedActiveTransactionsWorkers),
                                                                                            (typeof(LimitedConnectivityDevicesActionsQueue), ResourceTypeIds.LimitedConnectivityDevicesWorkers),
                                                                                            (typeof(DbRelatedOperationsQueue), ResourceTypeIds.DbRelatedWorkers),
                                                                                            (typeof(EmailsActionsQueue), ResourceTypeIds.EmailWorkers),
                                                                                            (typeof(SlackActionsQueue), ResourceTypeIds.SlackWorkers),
                                                                                            (typeof(SmsActionsQueue), ResourceTypeIds.SmsWorkers),
                                                                                            (typeof(WorkflowActionsQueue), ResourceTypeIds.WorkflowsWorkers),
                                                                                            (typeof(CertificateGenerationQueue), ResourceTypeIds.CertificateGenerationWorkers),
                                                                                            (typeof(GoogleCloudPubSubActionsQueue),ResourceTypeIds.GoogleCloudPubSubWorkers) ];
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
