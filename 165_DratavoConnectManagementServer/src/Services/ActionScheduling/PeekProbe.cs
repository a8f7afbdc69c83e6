/*
 * Records the outcome of peeking at a queue, with one constructor for each of three results. Only
 * the ContainerProvided constructor stores a dequeue handler. The NotEnoughResources and
 * NothingToProcess forms set Maintenance priority and a null handler, so calling Dequeue on them
 * throws NullReferenceException. Dequeue gives the handler the probe, the stored state, the detach
 * limit and the current resource state, so the queue can finish the dequeue it peeked at.
 */
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public class PeekProbe<T> : IPeekProbe
{
	#region Private fields

	Func<IPeekProbe, T, int, IResourcesState, IDequeueResult> dequeueHandler;

	int maxAllowedIdsToDetach;

	T stateObj;
	#endregion

	#region Public properties

	public PeekProbeResults PeekProbeResult { get; private set; }

	public Priorities Priority { get; private set; }

	public ResourceConditionOrigins ResourceConditionOrigin { get; private set; }

	public IResourceCondition ResourceCondition { get; private set; }
	#endregion

	public PeekProbe(ResourceConditionOrigins resourceConditionOrigin, Priorities priority, Func<IPeekProbe, T, int, IResourcesState, IDequeueResult> dequeueHandler, int maxAllowedIdsToDetach, T stateObj = default)
	{
		PeekProbeResult = PeekProbeResults.ContainerProvided;
		this.maxAllowedIdsToDetach = maxAllowedIdsToDetach;
		Priority = priority;
		ResourceConditionOrigin = resourceConditionOrigin;
		this.dequeueHandler = dequeueHandler;
		this.stateObj = stateObj;
	}

	public PeekProbe(ResourceConditionOrigins resourceConditionOrigin, IResourceCondition resourceCondition)
	{
		// Keeps the condition that blocked processing; DiagnosticReportHelper reports only whether
		// it is present.
		PeekProbeResult = PeekProbeResults.NotEnoughResources;
		maxAllowedIdsToDetach = 0;
		Priority = Priorities.Maintenance;
		ResourceConditionOrigin = resourceConditionOrigin;
		ResourceCondition = resourceCondition;
		dequeueHandler = null;
	}

	public PeekProbe(ResourceConditionOrigins resourceConditionOrigin)
	{
		// Holds no condition and no handler: the queue had nothing to offer.
		PeekProbeResult = PeekProbeResults.NothingToProcess;
		maxAllowedIdsToDetach = 0;
		Priority = Priorities.Maintenance;
		ResourceConditionOrigin = resourceConditionOrigin;
		ResourceCondition = null;
		dequeueHandler = null;
	}

	#region Public methods

	public IDequeueResult Dequeue(IResourcesState resourcesState)
	{
		return dequeueHandler(this, stateObj, maxAllowedIdsToDetach, resourcesState);
	}
	#endregion
}
