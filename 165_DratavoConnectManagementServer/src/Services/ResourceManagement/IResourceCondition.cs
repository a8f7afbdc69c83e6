/*
 * A condition registered by one origin: a predicate over resource state, the resources it
 * concerns, and a callback.
 */
using System;
using System.Collections.Generic;

using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public interface IResourceCondition
{
	ResourceConditionOrigins Origin { get; }
	IEnumerable<ResourceTypeIds> RelatedResources { get; }
	Func<IResourcesState, bool> CheckConditionHandler { get; }
	Action Callback { get; }
}
