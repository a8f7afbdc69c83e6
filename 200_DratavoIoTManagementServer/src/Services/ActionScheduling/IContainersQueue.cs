/*
 * Contract for one queue of action containers. It covers the queue id, the resource condition
 * origin and the request types it serves, configuration and handler registration, pre-processing
 * of incoming requests, and peeking against a resources state.
 */
using System.Collections.Generic;
using Dratavo.IoT.Common.Diagnostics;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public interface IContainersQueue
    {
        string QueueId { get; }

        ResourceConditionOrigins ResourceConditionOrigin { get; }

        HashSet<RequestTypeIds> RelatedRequestTypeIds { get; }
        
        void Configure(ActionSchedulerQueueConfig config);

        void RegisterHandler(object handler, RequestTypeIds requestTypeId);
        
        IPreProcessingResult PreProcess(ActionRequestBase actionRequest);

        /// <summary>
        /// The returned probe is dequeued later with this same resources state.
        /// </summary>
        IPeekProbe Peek(IResourcesState resourcesState);

        DiagnosticReport GetDiagnosticReport(IResourcesState resourcesState);
    }
}
