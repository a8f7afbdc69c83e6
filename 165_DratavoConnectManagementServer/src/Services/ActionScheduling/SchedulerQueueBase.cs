/*
 * Abstract base for IContainersQueue implementations that holds the tools locator passed in and
 * provides an empty Configure hook. Subclasses supply the queue id, related request types, handler
 * registration, preprocessing, peeking and diagnostics. CanProcess is the shared filter that
 * subclasses can call or override.
 */
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
  public abstract class SchedulerQueueBase : IContainersQueue
  {
    protected IQueuesToolsLocator ToolsLocator { get; }

    public SchedulerQueueBase(IQueuesToolsLocator toolsLocator)
    {
      ToolsLocator = toolsLocator;
    }

    public virtual void Configure(ActionSchedulerQueueConfig config)
    {
    }

    public abstract HashSet<RequestTypeIds> RelatedRequestTypeIds { get; }
    public abstract string QueueId { get; }
    public abstract ResourceConditionOrigins ResourceConditionOrigin { get; }
    public abstract void RegisterHandler(object handler, RequestTypeIds requestTypeId);

    public abstract IPreProcessingResult PreProcess(ActionRequestBase actionRequest);

    public abstract IPeekProbe Peek(IResourcesState resourcesState);

    public abstract DiagnosticReport GetDiagnosticReport(IResourcesState resourcesState);

    protected virtual bool CanProcess(ActionRequestBase actionRequest)
    {
      // Rejects null requests and any request whose type is not in RelatedRequestTypeIds.
      if (actionRequest == null || !RelatedRequestTypeIds.Contains(actionRequest.RequestTypeId))
      {
        return false;
      }

      return true;
    }
  }
}
