/*
 * Bundles an origin, the resource types it relates to, a predicate over a resources state and a
 * callback.
 */
using Dratavo.IoT.Common.ResourceManagement;

namespace Dratavo.IoT.ManagementServer.Services.ResourceManagement;

public interface IResourceCondition
{
    ResourceConditionOrigins Origin { get; }

    IEnumerable<ResourceTypeIds> RelatedResources { get; }

    Func<IResourcesState, bool> CheckConditionHandler { get; }

    Action Callback { get; }
}
