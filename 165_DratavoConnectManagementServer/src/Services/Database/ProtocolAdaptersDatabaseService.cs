/*
 * Reads and writes protocol adapter rows through an Entity Framework Core context that each method
 * receives, so the caller owns the context and its lifetime. Most update methods load one tracked
 * row by Id or InternalId, change fields and save at once; a missing row yields null, an empty
 * tuple or a plain return. Deletion first clears adapter references held in the device cache
 * through ICacheManager and forces a cache-to-database sync. It then detaches or removes dependent
 * inventory, warning, link and instance rows before removing the adapter. Connection reports can
 * create an adapter the first time it connects.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public class ProtocolAdaptersDatabaseService : IProtocolAdaptersDatabaseService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Stored as the version only when a connection report carries none and the row has none yet.
    /// </summary>
    private readonly string DefaultVersion = "Legacy";

    public ProtocolAdaptersDatabaseService(ICacheManager cacheManager)
    {
        CacheManager = cacheManager;
    }

    private ICacheManager CacheManager { get; }

    /// <summary>
    /// The rows come back untracked, so changing them and saving on this context writes nothing.
    /// </summary>
    public List<ProtocolAdapter> GetAllReadOnly(ApplicationDbContext context)
    {
        return context.ProtocolAdapters.AsNoTracking().ToList();
    }

    /// <summary>
    /// Copies identity, cluster and connection fields onto the stored row; Version and Purpose are
    /// not copied.
    /// </summary>
    public async Task<ProtocolAdapter?> UpdateProtocolAdapterAsync(
        ApplicationDbContext dbContext,
        ProtocolAdapter? protocolAdapter)
    {
        if (protocolAdapter is null)
        {
            return null;
        }

        ProtocolAdapter? updatedProtocolAdapter;
        try
        {
            // FindAsync matches on the primary key; when no row has that Id, nothing is changed
            // and null is returned.
            updatedProtocolAdapter = await dbContext.ProtocolAdapters.FindAsync(protocolAdapter.Id).ConfigureAwait(false);
            if (updatedProtocolAdapter != null)
            {
                updatedProtocolAdapter.InternalId = protocolAdapter.InternalId;
                updatedProtocolAdapter.Name = protocolAdapter.Name;
                updatedProtocolAdapter.Address = protocolAdapter.Address;
                updatedProtocolAdapter.ComponentType = protocolAdapter.ComponentType;
                updatedProtocolAdapter.ClusterRole = protocolAdapter.ClusterRole;
                updatedProtocolAdapter.ClusterState = protocolAdapter.ClusterState;
                updatedProtocolAdapter.ClusterProtocolAdapterId = protocolAdapter.ClusterProtocolAdapterId;
                updatedProtocolAdapter.IsConnected = protocolAdapter.IsConnected;
                updatedProtocolAdapter.WebhookReceiverAddress = protocolAdapter.WebhookReceiverAddress;
                updatedProtocolAdapter.RuntimeIdentifier = protocolAdapter.RuntimeIdentifier;
            }
        }
        catch (InvalidOperationException)
        {
            updatedProtocolAdapter = null;
        }

        // Runs whether or not a row was found, so any other pending changes on the same context
        // are also saved here.
        await dbContext.SaveChangesAsync().ConfigureAwait(false);

        return updatedProtocolAdapter;
    }

    /// <summary>
    /// Finds the adapter by InternalId; each null optional argument leaves its stored field as it
    /// is.
    /// </summary>
    public async Task<ProtocolAdapter?> UpdateProtocolAdapterConnectionStateAsync(
        ApplicationDbContext context,
        string internalId,
        bool isConnected,
        string? address,
        string? version,
        ComponentType? componentType,
        ProtocolAdapterPurpose? purpose)
    {
        var protocolAdapter = await context.ProtocolAdapters
            .FirstOrDefaultAsync(c => c.InternalId == internalId).ConfigureAwait(false);

        if (protocolAdapter is null)
        {
            // A disconnect report for an unknown adapter creates no row.
            if (!isConnected)
            {
                return null;
            }

            protocolAdapter = new ProtocolAdapter
            {
                InternalId = internalId,
                IsConnected = isConnected,
                Version = version
            };

            protocolAdapter = context.ProtocolAdapters.Add(protocolAdapter).Entity;
            // This first save makes the database assign Id, which the generated name below needs.
            await context.SaveChangesAsync().ConfigureAwait(false);
            // The name is one below Id, except that Id 0 stays 0: Id 5 gives "Adapter-4", and Id 1
            // or 0 gives "Adapter-0". It is persisted by the save at the end of the method.
            protocolAdapter.Name = $"Adapter-{(protocolAdapter.Id == 0 ? protocolAdapter.Id : protocolAdapter.Id - 1)}";
        }

        if (componentType is not null)
        {
            protocolAdapter.ComponentType = componentType.Value;
        }

        if (address is not null)
        {
            protocolAdapter.Address = address;
        }

        if (version is not null)
        {
            protocolAdapter.Version = version;
        }
        else if (protocolAdapter.Version is null)
        {
            protocolAdapter.Version = DefaultVersion;
        }

        if (purpose is not null)
        {
            protocolAdapter.Purpose = purpose.Value;
        }

        protocolAdapter.IsConnected = isConnected;

        await context.SaveChangesAsync().ConfigureAwait(false);

        return protocolAdapter;
    }

    /// <summary>
    /// Returns the new and old names, or two nulls when no adapter has that Id.
    /// </summary>
    public async Task<(string? NewName, string? OldName)> UpdateProtocolAdapterName(ApplicationDbContext context,
        int protocolAdapterId, string name)
    {
        var protocolAdapter = await context.ProtocolAdapters.FirstOrDefaultAsync(x => x.Id == protocolAdapterId).ConfigureAwait(false);
        if (protocolAdapter is null)
        {
            return (null, null);
        }

        var oldName = protocolAdapter.Name;
        protocolAdapter.Name = name;
        await context.SaveChangesAsync().ConfigureAwait(false);
        return (name, oldName);
    }

    public async Task UpdateProtocolAdapterVersionAsync(ApplicationDbContext context, int protocolAdapterId,
        string version)
    {
        var protocolAdapter = await context.ProtocolAdapters.FirstOrDefaultAsync(x => x.Id == protocolAdapterId).ConfigureAwait(false);
        if (protocolAdapter is null)
        {
            // A missing adapter is logged, not thrown, so the caller cannot tell from the result
            // that nothing was updated.
            Log.Error("Protocol Adapter with id {ProtocolAdapterId} not found", protocolAdapterId);
            return;
        }

        protocolAdapter.Version = version;
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task UpdateProtocolAdapterClusterState(ApplicationDbContext context, int protocolAdapterId,
        ProtocolAdapterClusterState clusterState)
    {
        var protocolAdapter = await context.ProtocolAdapters.FirstOrDefaultAsync(x => x.Id == protocolAdapterId).ConfigureAwait(false);
        if (protocolAdapter is null)
        {
            // A missing adapter is ignored without logging.
            return;
        }

        protocolAdapter.ClusterState = clusterState;
        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the removed entity, or null when the Id is unknown. The cache, the database sync and
    /// the dependent rows are handled in that order before the adapter row goes.
    /// </summary>
    public async Task<ProtocolAdapter?> DeleteProtocolAdapter(ApplicationDbContext context, int protocolAdapterId, int? userId)
    {
        var protocolAdapter = await context.ProtocolAdapters
            .FirstOrDefaultAsync(x => x.Id == protocolAdapterId).ConfigureAwait(false);
        if (protocolAdapter is null)
        {
            return null;
        }

        var cacheManager = CacheManager.GetCacheManagerDevice();
        // Walks every device the cache knows about, not only those assigned to this adapter.
        var devices = CacheManager.GetCacheManagerDevice().GetAllDeviceIds();
        Log.Information("deleting PA id {ProtocolAdapterId}...", protocolAdapterId);
        foreach (var deviceId in devices)
        {
            // A device still assigned to this adapter loses its protocol instance and adapter and
            // is marked disconnected.
            if (cacheManager.GetProtocolAdapterId(deviceId) == protocolAdapterId)
            {
                Log.Warning("Device {GetInternalId} did not have its PA information cleared prior to deleting the PA, clearing it now", cacheManager.GetInternalId(deviceId));
                cacheManager.UpdateDeviceState(deviceId: deviceId,
                    properties: null,
                    synthetics: new SyntheticDTO()
                    {
                        ProtocolInstanceId = null,
                        ProtocolAdapterId = null,
                        ConnectionStatus = ConnectionStatus.Disconnected
                    }, userId: userId);
            }

            // Checked on its own, because a device can use this adapter for remote control without
            // being assigned to it.
            if (cacheManager.GetRemoteControlPaId(deviceId) == protocolAdapterId)
            {
                cacheManager.UpdateDeviceState(deviceId: deviceId,
                    properties: null,
                    synthetics: new SyntheticDTO()
                    {
                        RemoteControlPaId = null
                    }, userId: userId);
            }
        }

        // Writes the cleared device references to the database before the adapter row is removed.
        await CacheManager.SyncToDBNowBlockingAsync();

        // Inventory devices and report warnings are kept, with their adapter reference set to
        // null.
        var inventoryDevices = await context.InventoryDevices.Where(device =>
                device.ProtocolAdapterId == protocolAdapter.Id).ToListAsync();
        inventoryDevices.ForEach(device => device.ProtocolAdapterId = null);
        var inventoryReportWarnings = await context.InventoryReportWarnings.Where(reportWarning =>
                reportWarning.ProtocolAdapterId == protocolAdapter.Id).ToListAsync();
        inventoryReportWarnings.ForEach(reportWarning => reportWarning.ProtocolAdapterId = null);

        // The link Ids are gathered first, because protocol instances point at links rather than
        // at the adapter.
        var protocolToProtocolAdapters = context.ProtocolToProtocolAdapters
            .Where(c => c.ProtocolAdapterId == protocolAdapter.Id).Select(c => c.Id).ToList();
        // With no links there are no instances to remove, so the instance delete is skipped.
        if (protocolToProtocolAdapters.Any())
        {
            context.DeleteWhere<ProtocolInstance>(
                c => c.ProtocolToProtocolAdapterId != null &&
                     protocolToProtocolAdapters.Contains(c.ProtocolToProtocolAdapterId!.Value));
        }

        // Links are removed after the instances that point at them.
        context.DeleteWhere<ProtocolToProtocolAdapter>(c =>
            c.ProtocolAdapterId == protocolAdapter.Id);
        var removedEntity = context.ProtocolAdapters.Remove(protocolAdapter).Entity;

        // A synchronous save that writes the nulled references and the adapter removal together.
        context.SaveChanges();

        return removedEntity;
    }

    public async Task<ProtocolAdapter> CreateProtocolAdaptersAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
    {
        protocolAdapter = context.ProtocolAdapters.Add(protocolAdapter).Entity;
        // After the save, the returned entity carries its database-generated Id.
        await context.SaveChangesAsync().ConfigureAwait(false);

        return protocolAdapter;
    }

    public async Task SetPaStateDisconnectedAsync(ApplicationDbContext context, int protocolAdapterInternalId)
    {
        // FindAsync looks up by primary key, so this value is matched against Id; an unknown value
        // does nothing.
        var pa = await context.ProtocolAdapters.FindAsync(protocolAdapterInternalId);
        if (pa is null)
        {
            return;
        }

        pa.IsConnected = false;
        await context.SaveChangesAsync();
    }

    public void SetAllPAStatesDisconnected(ApplicationDbContext context)
    {
        // Loads and tracks every adapter row, then saves them all as disconnected in a single
        // SaveChanges.
        foreach (var pa in context.ProtocolAdapters)
        {
            pa.IsConnected = false;
        }

        context.SaveChanges();
    }
}
