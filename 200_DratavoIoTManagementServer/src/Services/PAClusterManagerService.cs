/*
 * Answers cluster questions about protocol adapters by looking them up through the adapters
 * service, and keeps an in-memory load weight for each physical cluster member. Callers pick
 * members with GetNextAvailableLowestWeightPhysicalProtocolAdapter, which orders connected
 * non-manager members by weight, and raise or lower those weights with ModifyPAWeight. Weights
 * live only in this instance's concurrent dictionary and start at zero. Request ids and
 * assigned-device checks are passed on to helper services.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.Services.Utilities;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.TransactionEngine.MessageHandlers;

namespace Dratavo.IoT.ManagementServer.Services;

public class PAClusterManagerService : IPAClusterManager
{
    public PAClusterManagerService(IProtocolAdaptersService protocolAdapterService, IProtocolAdapterAssignedDevicesManagerService protocolAdapterAssignedDevicesManagerService)
    {
        ProtocolAdapterService = protocolAdapterService;
        ProtocolAdapterAssignedDevicesManagerService = protocolAdapterAssignedDevicesManagerService;
    }

    private IProtocolAdaptersService ProtocolAdapterService { get; }

    private IProtocolAdapterAssignedDevicesManagerService ProtocolAdapterAssignedDevicesManagerService { get; }

    public bool IsClusterMember(string protocolAdapterId)
    {
        var pa = ProtocolAdapterService.GetProtocolAdapterByInternalId(protocolAdapterId);

        // An id that matches no adapter gives false rather than an error.
        if (pa is { } && pa.IsClusterMember())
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

    private static bool IsClusterPAInternal(DataStructures.SystemComponentEntities.ProtocolAdapter? pa)
    {
        if (pa is { } && pa.IsCluster())
        {
            return true;
        }

        return false;
    }

    public bool ProtocolAdapterUsesAssignedDevices(string protocolAdapterId)
    {
        return ProtocolAdapterAssignedDevicesManagerService.ProtocolAdapterUsesAssignedDevices(protocolAdapterId);
    }

    public ProtocolAdapterClusterRole GetProtocolAdapterClusterRole(string protocolAdapterId)
    {
        var pa = ProtocolAdapterService.GetProtocolAdapterByInternalId(protocolAdapterId);

        if (pa is null)
        {
            // An unknown adapter is reported as Solo, so callers need no null check.
            return ProtocolAdapterClusterRole.Solo;
        }

        return pa.ClusterRole;
    }

    public bool TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(string physicalPaInternalId, out string? clusterPaInternalId)
    {
        // Set first so that every false return leaves the out value null.
        clusterPaInternalId = null;

        var pa = ProtocolAdapterService.GetProtocolAdapterByInternalId(physicalPaInternalId);

        if (pa is { } && pa.IsClusterMember())
        {
            // Relies on a cluster member having ClusterProtocolAdapterId set; if no adapter has
            // that id, the method returns false.
            var clusterPA = ProtocolAdapterService.GetProtocolAdapterById(pa.ClusterProtocolAdapterId!.Value);
            if (clusterPA is not null)
            {
                clusterPaInternalId = clusterPA.InternalId;
                return true;
            }
        }

        return false;
    }

    public IEnumerable<string> GetNextAvailableLowestWeightPhysicalProtocolAdapter(string clusterProtocolAdapterId)
    {
        var cluster = ProtocolAdapterService.GetProtocolAdapterByInternalId(clusterProtocolAdapterId);

        // Because this is an iterator, the check and its log entry run only when the caller starts
        // enumerating, not when the method is called.
        if (cluster == null || cluster.ClusterRole != ProtocolAdapterClusterRole.Manager)
        {
            Log.Error("Protocol adapter {ClusterProtocolAdapterId} is not a cluster manager", clusterProtocolAdapterId);
            yield break;
        }

        // Keeps members that are Connected and whose role lookup succeeds and is not Manager; a
        // member never weighted before is registered at 0 by GetOrAdd. OrderBy is stable, so with
        // weights A=5, B=0 and an unseen C, the result is B, C, A, with B and C in source order.
        // ToList fixes the order before any yield, so weight changes made during enumeration do
        // not reorder it.
        var clusterMembers = ProtocolAdapterService.GetClusterMembers(cluster.Id)
                                                   .Where(pa => pa.ClusterState == ProtocolAdapterClusterState.Connected)
                                                   .Select(pa => pa.InternalId)
                                                   .Where(pa => ProtocolAdapterService.TryGetProtocolAdapterRole(pa, out var role) && role != ClusterPaRole.Manager)
                                                   .Select(pa => (InternalId: pa, Weight: PhysicalPaWeights.GetOrAdd(pa, 0L)))
                                                   .OrderBy(item => item.Weight)
                                                   .Select(item => item.InternalId)
                                                   .ToList();

        foreach (var clusterMember in clusterMembers)
        {
            yield return clusterMember;
        }
    }

    public long GetCurrentPAWeight(string physicalProtocolAdapterId)
    {
        // Non-members get 0 without an entry being created for them.
        if (!IsClusterMember(physicalProtocolAdapterId))
        {
            Log.Error("Protocol adapter {PhysicalProtocolAdapterId} is not part of a cluster", physicalProtocolAdapterId);
            return 0;
        }

        return PhysicalPaWeights.GetOrAdd(physicalProtocolAdapterId, 0L);
    }

    public void ModifyPAWeight(string physicalProtocolAdapterId, long value)
    {
        if (!IsClusterMember(physicalProtocolAdapterId))
        {
            Log.Error("Protocol adapter {PhysicalProtocolAdapterId} is not part of a cluster", physicalProtocolAdapterId);
            return;
        }

        // A zero change is rejected with a warning and nothing is stored.
        if (value == 0)
        {
            Log.Warning("Protocol adapter {PhysicalProtocolAdapterId} received an attempt to modify its weight by zero", physicalProtocolAdapterId);
            return;
        }

        // A new key stores max(value, 0), so a first negative change stores 0. An existing value
        // is clamped to the range 0 to long.MaxValue. For example, 3 plus -5 gives 0, and
        // long.MaxValue-2 plus 10 gives long.MaxValue.
        PhysicalPaWeights.AddOrUpdate(
            physicalProtocolAdapterId,
            Math.Max(value, 0),
            (_, existingValue) =>
                // check for weight overflow first
                (value > 0 && long.MaxValue - existingValue < value) ? long.MaxValue
                // if overflow check passed then check for underflow
                : (value < 0 && existingValue + value < 0) ? 0
                : existingValue + value);
    }

    /// <summary>
    /// Does not check that the id belongs to a cluster manager, and the list is materialized at
    /// call time.
    /// </summary>
    public IEnumerable<string> GetClusterMemberInternalIds(string clusterProtocolAdapterId)
    {
        return ProtocolAdapterService.GetClusterMembers(clusterProtocolAdapterId)
                                     .Select(x => x.InternalId)
                                     .ToList();
    }

    public uint GetNextRequestId()
    {
        return RequestIdHelper.GetNextRequestId();
    }

    /// <summary>
    /// Only these six ids match, compared exactly and case-sensitively; any other action gives
    /// false.
    /// </summary>
    public bool ActionAddressableToClusterPA(string actionId)
    {
        if (actionId == "Unregister"
            || actionId == "Register"
            || actionId == "SearchNewDevices"
            || actionId == "DiscoverDevices"
            || actionId == "GetConnectNetworkInventory"
            || actionId == "StopConnectNetworkInventory")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The static field is named Log and so hides Serilog's Log class, which is why the initializer
    /// uses the fully qualified name. The logger is tagged with this class as its source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Held per instance and never persisted, so the weights start over whenever a new instance is
    /// created.
    /// </summary>
    private ConcurrentDictionary<string, long> PhysicalPaWeights { get; } = new();
}
