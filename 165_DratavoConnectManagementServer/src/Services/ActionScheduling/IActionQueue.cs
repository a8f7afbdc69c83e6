/*
 * Contracts for a scheduling queue and for a disposable part that starts expiration tracking on a
 * container. A queue is configured, takes handlers per request type, pre-processes requests, is
 * peeked against a resources state for a probe that can dequeue, and reports diagnostics.
 */
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IContainerExpirationLogic : IDisposable
{
    void StartContainerExpirationTracking(ActionQueueContainer container);
}

public interface IContainersQueue
{
    string QueueId { get; }
    ResourceConditionOrigins ResourceConditionOrigin { get; }
    HashSet<RequestTypeIds> RelatedRequestTypeIds { get; }
    void Configure(ActionSchedulerQueueConfig config);
    void RegisterHandler(object handler, RequestTypeIds requestTypeId);
    IPreProcessingResult PreProcess(ActionRequestBase actionRequest);
    IPeekProbe Peek(IResourcesState resourcesState);
    DiagnosticReport GetDiagnosticReport(IResourcesState resourcesState);
}
