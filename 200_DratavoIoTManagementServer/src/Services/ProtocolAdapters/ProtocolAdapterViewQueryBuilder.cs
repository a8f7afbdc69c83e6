/*
 * Tells the base query builder how to read and sort ProtocolAdapterView properties. Before paging,
 * it can add cluster adapters that filtering removed. When AlwaysIncludeClusterPaInResult is true,
 * AllPas must be set, because missing adapters are taken from it.
 */
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.SearchQuery;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.ProtocolAdapters;

/// <summary>
/// Build <see cref="ProtocolAdapterView"/> query, enables filtering and paging operation on <see cref="ProtocolAdapterView"/> collection
/// </summary>
public class ProtocolAdapterViewQueryBuilder : BaseEntityQueryBuilder<ProtocolAdapterView>
{
    public IList<ProtocolAdapterView> AllPas { get; set; }

    public bool AlwaysIncludeClusterPaInResult { get; set; }

    /// <summary>
    /// Trims and lowercases the name, so " Name " matches; an unknown name throws
    /// InvalidArgumentException.
    /// </summary>
    protected override object PropertySelector(ProtocolAdapterView p, string propertyName)
     => propertyName.Trim().ToLowerInvariant() switch
     {
         "name" => p.Name,
         "address" => p.Address,
         "isconnected" => p.IsConnected,
         "clusterrole" => p.ClusterRole,
         "componenttype" => p.ComponentType,
         "clusterstate" => p.ClusterState,
         "clusterpaid" => p.ClusterProtocolAdapterId,
         "status" => p.Status,
         "protocolname" => p.ProtocolNamesList,
         "protocoladapterupdatestatus" => p.ProtocolAdapterUpdateStatus,
         _ => throw new InvalidArgumentException(WebEntities.ErrorCode.ParameterIsInvalidNamedOnly, nameof(propertyName))
     };

    /// <summary>
    /// Expects the name already lowercased; "protocolname" can be selected but not sorted on.
    /// </summary>
    protected override bool IsSortPropertyValid(string propertyLowercased) => propertyLowercased switch
    {
        "name" => true,
        "address" => true,
        "isconnected" => true,
        "clusterrole" => true,
        "clusterpaid" => true,
        "componenttype" => true,
        "clusterstate" => true,
        "status" => true,
        "protocoladapterupdatestatus" => true,
        _ => false
    };

    /// <summary>
    /// Changes the filtered list in place and returns that same instance.
    /// </summary>
    protected override List<ProtocolAdapterView> PrePaginateCallback(List<ProtocolAdapterView> filteredItems)
    {
        if (AlwaysIncludeClusterPaInResult)
        {
            AppendMissingClusterPaToList(filteredItems);
        }

        return filteredItems;
    }

    private void AppendMissingClusterPaToList(List<ProtocolAdapterView> currentIncludedPas)
    {
        // A set, so a cluster adapter referenced by several members is added once: members 5 and 6
        // both pointing to absent 9 add 9 once.
        var missingPaIds = new HashSet<int>();
        var includedPaIds = currentIncludedPas.Select(x => x.Id).ToHashSet();

        foreach (var pa in currentIncludedPas)
        {
            if (pa.ClusterRole != ProtocolAdapterClusterRole.MasterSlave) continue;
            if (!pa.ClusterProtocolAdapterId.HasValue) continue;

            if (!includedPaIds.Contains(pa.ClusterProtocolAdapterId.Value))
            {
                missingPaIds.Add(pa.ClusterProtocolAdapterId.Value);
            }
        }

        // Appended in AllPas order at the end; ids absent from AllPas are skipped, and added
        // adapters are not scanned again for their own references.
        currentIncludedPas.AddRange(AllPas.Where(x => missingPaIds.Contains(x.Id)));
    }
}
