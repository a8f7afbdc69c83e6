/*
 * Answers cluster questions about protocol adapters by looking them up through the injected
 * adapter service, and keeps an in-memory weight per physical adapter for load balancing. Lookups
 * by internal string id or numeric id feed small checks for membership, cluster status and role,
 * and a member is mapped to its cluster through its numeric cluster id.
 * GetNextAvailableLowestWeightPhysicalProtocolAdapter, GetCurrentPAWeight and ModifyPAWeight share
 * one concurrent weight table. Callers raise or lower a member's weight, and the selector returns
 * available members with the lowest weight first. Weights start at zero on first use and are
 * clamped to the range 0 to long.MaxValue.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using ProtocolAdapter = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolAdapter;

namespace Dratavo.Connect.ManagementServer.Services;

public class PAClusterManagerService : IPAClusterManager
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);

    public PAClusterManagerService(IProtocolAdaptersService protocolAdapterService,
        IProtocolAdapterAssignedDevicesManagerService protocolAdapterAssignedDevicesManagerService)
    {
        ProtocolAdapterService = protocolAdapterService;
        ProtocolAdapterAssignedDevicesManagerService =
            protocolAdapterAssignedDevicesManagerService;
    }

    private IProtocolAdaptersService ProtocolAdapterService { get; }
    private IProtocolAdapterAssignedDevicesManagerService ProtocolAdapterAssignedDevicesManagerService { get; }
    /// <summary>
    /// Keyed by physical adapter internal id and held only in this instance, so weights start empty
    /// with each new service instance.
    /// </summary>
    private ConcurrentDictionary<string, long> PhysicalPaWeights { get; } = new();

    public bool IsClusterMember(string protocolAdapterId)
    {
        ProtocolAdapter? protocolAdapter =
            ProtocolAdapterService.GetProtocolAdapterByInternalId(protocolAdapterId);
        // An unknown id counts as not a member instead of throwing.
        if (protocolAdapter is not null && protocolAdapter.IsClusterMember())
        {
            return true;
        }

        return false;
    }

    public bool IsClusterPA(string protocolAdapterId)
    {
        return IsClusterPAInternal(ProtocolAdapterService.GetProtocolAdapterByInternalId(protocolAdapterId));
    }

    public bool IsClusterPA(int protocolAdapterId)
    {
        return IsClusterPAInternal(ProtocolAdapterService.GetProtocolAdapterById(protocolAdapterId));
    }

    private static bool IsClusterPAInternal(ProtocolAdapter? pa)
    {
        if (pa is not null && pa.IsCluster())
        {
            return true;
        }

        return false;
    }

    public bool ProtocolAdapterUsesAssignedDevices(string protocolAdapterId)
    {
        return ProtocolAdapterAssignedDevicesManagerService.ProtocolAdapterUsesAssignedDevices(
            protocolAdapterId);
    }

    public ProtocolAdapterClusterRole GetProtocolAdapterClusterRole(string protocolAdapterId)
    {
        ProtocolAdapter? protocolAdapter =
            ProtocolAdapterService.GetProtocolAdapterByInternalId(protocolAdapterId);
        if (protocolAdapter is null)
        {
            // An unknown id reports the None role.
            return ProtocolAdapterClusterRole.None;
        }

        return protocolAdapter.ClusterRole;
    }

    public bool TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(string physicalPaInternalId,
        out string? clusterPaInternalId)
    {
        clusterPaInternalId = null;
        ProtocolAdapter? physicalProtocolAdapter =
            ProtocolAdapterService.GetProtocolAdapterByInternalId(physicalPaInternalId);
        // Only a cluster member is followed to its cluster, by numeric id; if that cluster record
        // is not found, the method returns false with a null out value.
        if (physicalProtocolAdapter is not null && physicalProtocolAdapter.IsClusterMember())
        {
            ProtocolAdapter? clusterProtocolAdapter = ProtocolAdapterService
                .GetProtocolAdapterById(physicalProtocolAdapter.ClusterProtocolAdapterId!.Value);

            if (clusterProtocolAdapter is not null)
            {
                clusterPaInternalId = clusterProtocolAdapter.InternalId;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// This is an iterator, so the lookup, the error log and the list building run only when
    /// enumeration starts, and the weights are read at that moment.
    /// </summary>
    public IEnumerable<string> GetNextAvailableLowestWeightPhysicalProtocolAdapter(
        string clusterProtocolAdapterId)
    {
        ProtocolAdapter? clusterProtocolAdapter =
            ProtocolAdapterService.GetProtocolAdapterByInternalId(clusterProtocolAdapterId);
        if (clusterProtocolAdapter is null || clusterProtocolAdapter.ClusterRole != ProtocolAdapterClusterRole.Cluster)
        {
            Log.Error("Protocol adapter {ClusterProtocolAdapterId} is not a cluster manager",
                clusterProtocolAdapterId);
            yield break;
        }

        // Keeps members in the Available state whose role lookup succeeds and is not Boss, so a
        // member whose role lookup fails is dropped. GetOrAdd records unseen members at weight 0,
        // which sorts them first, and OrderBy is stable, so ties keep the member order. With
        // weights A=5, B=0, C=5, the result is B, A, C.
        List<string> availablePAs = ProtocolAdapterService.GetClusterMembers(clusterProtocolAdapter.Id)
            .Where(pa => pa.ClusterState == ProtocolAdapterClusterState.Available)
            .Select(pa => pa.InternalId!)
            .Where(pa => ProtocolAdapterService.TryGetProtocolAdapterRole(pa, out Dratavo.Connect.Protocols.Utilities.PACommon.ClusterPaRole role) && role is not Dratavo.Connect.Protocols.Utilities.PACommon.ClusterPaRole.Boss)
            .Select(pa => (PaId: pa, Weight: PhysicalPaWeights.GetOrAdd(pa, 0)))
            .OrderBy(item => item.Weight)
            .Select(item => item.PaId)
            .ToList();

        foreach (string pa in availablePAs)
        {
            yield return pa;
        }
    }

    public long GetCurrentPAWeight(string physicalProtocolAdapterId)
    {
        if (!IsClusterMember(physicalProtocolAdapterId))
        {
            Log.Error("Protocol adapter {PhysicalProtocolAdapterId} is not part of a cluster",
                physicalProtocolAdapterId);
            return 0;
        }

        // Reading a weight also inserts a zero entry for a member not seen before.
        return PhysicalPaWeights.GetOrAdd(physicalProtocolAdapterId, 0);
    }

    public void ModifyPAWeight(string physicalProtocolAdapterId, long value)
    {
        if (!IsClusterMember(physicalProtocolAdapterId))
        {
            Log.Error("Protocol adapter {PhysicalProtocolAdapterId} is not part of a cluster",
                physicalProtocolAdapterId);
            return;
        }

        // A zero delta changes nothing, so it is rejected with a warning instead of touching the
        // table.
        if (value == 0)
        {
            Log.Warning("Protocol adapter {PhysicalProtocolAdapterId} received an attempt to modify its weight by zero",
                physicalProtocolAdapterId);
            return;
        }

        // A first change stores max(value, 0), so a negative first delta stores 0. Later changes
        // saturate: MaxValue-2 plus 5 gives long.MaxValue, 3 minus 5 gives 0, and 3 minus 2 gives
        // 1. The update lambda has no side effects, so running it again under contention is
        // harmless.
        PhysicalPaWeights.AddOrUpdate(physicalProtocolAdapterId,
            Math.Max(value, 0),
            (s, existingValue) => (value > 0 && (long.MaxValue - existingValue) < value)
                ? long.MaxValue
                : (value < 0 && (existingValue + value) < 0)
                    ? 0
                    : existingValue + value);
    }

    /// <summary>
    /// Materialized at once, unlike the lazy selector above.
    /// </summary>
    public IEnumerable<string> GetClusterMemberInternalIds(string clusterProtocolAdapterId)
    {
        return ProtocolAdapterService.GetClusterMembers(clusterProtocolAdapterId)
            .Select(x => x.InternalId!).ToList();
    }

    public uint GetNextRequestId()
    {
        return RequestIdHelper.GetNextRequestId();
    }

    public bool ActionAddressableToClusterPA(string actionId)
    {
        // Exact, case-sensitive matches on these action ids; any other value, including null,
        // returns false.
        if (actionId == "Unregister" ||
            actionId == "Register" ||
            actionId == "SearchNewDevices" ||
            actionId == "DiscoverDevices" ||
            actionId == "GetConnectNetworkInventory" ||
            actionId == "StopConnectNetworkInventory")
        {
            return true;
        }

        return false;
    }
}
