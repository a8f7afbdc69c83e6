/*
 * Builds a list of v3 health-check views from a flat list of states, nesting protocol adapters
 * under the cluster they belong to. In one pass, cluster-role states become top-level entries
 * indexed by cluster id, other states with a cluster id are grouped by that id, and states without
 * one become top-level entries with no children. A second pass attaches each group to its indexed
 * cluster, or wraps it in a placeholder cluster when no such cluster was seen. Null entries and
 * entries whose mapping throws are logged and skipped.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;

/// <summary>
/// Maps health checks responses to the v3 entity.
/// </summary>
public class HealthCheckStateMapper
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Maps the subcomponents health-check state to the v3 entity.
    /// </summary>
    /// <param name="subComponents">The subcomponents.</param>
    /// <returns>The list of mapped entities.</returns>
    public static List<HealthCheckStateViewV3> MapSubComponents(List<HealthCheckState> subComponents)
    {
        // Null or empty input gives an empty list, never null.
        if (subComponents == null || subComponents.Count == 0)
        {
            return new List<HealthCheckStateViewV3>();
        }

        var result = new List<HealthCheckStateViewV3>();

        // Grouping first and attaching afterwards lets adapters listed before their cluster still
        // end up under it.
        var clusterikedProtocolAdapters = new Dictionary<int, List<HealthCheckStateViewV3>>();
        var clusters = new Dictionary<int, HealthCheckStateViewV3>();
        foreach (var subComponentHealthState in subComponents)
        {
            try
            {
                if (subComponentHealthState == null)
                {
                    Log.Error("Health-check state subComponent is null");
                    continue;
                }

                if (subComponentHealthState.ClusterRole == ProtocolAdapterClusterRole.Cluster)
                {
                    var viewState = new HealthCheckStateViewV3(subComponentHealthState)
                    {
                        SubComponentHealthStates = new(),
                    };

                    result.Add(viewState);
                    if (subComponentHealthState.ClusterProtocolAdapterId.HasValue)
                    {
                        // If two cluster states share an id, the later one is indexed; the earlier
                        // stays in the result with an empty child list.
                        clusters[subComponentHealthState.ClusterProtocolAdapterId.Value] = viewState;
                    }
                }
                else if (subComponentHealthState.ClusterProtocolAdapterId.HasValue)
                {
                    clusterikedProtocolAdapters
                        .GetOrAdd(subComponentHealthState.ClusterProtocolAdapterId.Value, _ => new List<HealthCheckStateViewV3>())
                        .Add(new HealthCheckStateViewV3(subComponentHealthState));
                }
                else
                {
                    // Clears the children on the input object itself, so this entry is sent
                    // without nested states.
                    subComponentHealthState.SubComponentHealthStates = null;
                    result.Add(new HealthCheckStateViewV3(subComponentHealthState));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to map health-check subcomponent state");
            }
        }

        foreach (var (clusterId, protocolAdapters) in clusterikedProtocolAdapters)
        {
            if (clusters.TryGetValue(clusterId, out var foundCluster))
            {
                // Replaces the empty list the cluster view was created with.
                foundCluster.SubComponentHealthStates = protocolAdapters;
                continue;
            }

            // A group is only created together with its first adapter, so First does not throw
            // here.
            var protocolAdapter = protocolAdapters.First();
            var newCluster = new HealthCheckStateViewV3()
            {
                ComponentType = protocolAdapter.ComponentType,
                Name = "Unidentified Cluster",
                SubComponentHealthStates = protocolAdapters,
            };

            // Placeholder clusters come after every entry added in the first pass.
            result.Add(newCluster);
        }

        return result;
    }
}
