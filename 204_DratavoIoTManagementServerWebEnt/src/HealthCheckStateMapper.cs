/*
 * Turns a flat list of health-check states into a view tree in which cluster members hang under
 * their master. A first pass sorts each state into one of three places: the output list (masters
 * and states with no cluster id), a master lookup keyed by cluster adapter id, or per-id buckets
 * of cluster members. A second pass attaches each bucket to its master, or to a placeholder node
 * when no master was seen. Entries that are null or throw while mapping are logged and dropped,
 * and the rest still map.
 */
using System.Reflection;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class HealthCheckStateMapper
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Maps subcomponents to hold nested subcomponents within the cluster.
    /// </summary>
    public static List<HealthCheckStateViewV3> MapSubComponents(List<HealthCheckState> subComponents)
    {
        // Null or empty input yields a new empty list rather than null.
        if (subComponents == null || subComponents.Count == 0)
        {
            return [];
        }

        var mappedSubComponents = new List<HealthCheckStateViewV3>();
        var clusterBasedComponents = new Dictionary<int, List<HealthCheckStateViewV3>>();
        var clusterByProtocolAdapterId = new Dictionary<int, HealthCheckStateViewV3>();

        foreach (var subComponent in subComponents)
        {
            try
            {
                if (subComponent == null)
                {
                    Log.Error("Health-check state subComponent is null");
                    continue;
                }

                if (subComponent.ClusterRole == ProtocolAdapterClusterRole.Master)
                {
                    var masterModel = new HealthCheckStateViewV3(subComponent)
                    {
                        SubComponentHealthStates = []
                    };
                    mappedSubComponents.Add(masterModel);
                    if (subComponent.ClusterProtocolAdapterId.HasValue)
                    {
                        // If two masters share an id, the later one wins the lookup, while both
                        // stay in the output list.
                        clusterByProtocolAdapterId[subComponent.ClusterProtocolAdapterId.Value] = masterModel;
                    }
                }
                else if (subComponent.ClusterProtocolAdapterId.HasValue)
                {
                    // The lambda starts an empty bucket the first time an id is seen, and members
                    // keep their input order within it.
                    clusterBasedComponents
                        .GetOrAdd(subComponent.ClusterProtocolAdapterId.Value, _ => [])
                        .Add(new HealthCheckStateViewV3(subComponent));
                }
                else
                {
                    // This nulls the nested states on the caller's object itself before the view
                    // is built, so the input item is changed.
                    subComponent.SubComponentHealthStates = null;
                    mappedSubComponents.Add(new HealthCheckStateViewV3(subComponent));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to map health-check subcomponent state");
            }
        }

        // This runs only after every state is sorted, so a master listed after its members still
        // collects them.
        foreach (var (protocolAdapterId, clusterChildren) in clusterBasedComponents)
        {
            if (clusterByProtocolAdapterId.TryGetValue(protocolAdapterId, out var master))
            {
                master.SubComponentHealthStates = clusterChildren;
                continue;
            }

            // A bucket with no master gets a placeholder typed from its first member. For example,
            // id 7 with two members and no master yields one Unidentified Cluster node holding
            // both.
            var firstChild = clusterChildren.First();
            var unidentified = new HealthCheckStateViewV3
            {
                ComponentType = firstChild.ComponentType,
                Name = "Unidentified Cluster",
                SubComponentHealthStates = clusterChildren
            };
            mappedSubComponents.Add(unidentified);
        }

        return mappedSubComponents;
    }
}
