/*
 * Decides when a protocol instance may be created for an API that reports itself on a clustered
 * protocol adapter: each physical adapter in the cluster must report the same API ID and instance
 * address within the lifetime window. State is kept per cluster ID in ClusterConsensusInfo, and
 * each one holds a per-API/address record of which physical adapters reported and when. Every
 * access to a cluster's records happens under that cluster's semaphore, taken by the notification
 * path, the adapter-deletion path and the hourly cleanup loop. Init must supply the state
 * processor before deletions are handled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Interfaces;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.Communication;
using Dratavo.IoT.TransactionEngine.Communication;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.ManagementServer.Services.ProtocolAdapters;

/// <summary>
/// Determines whether an "ApiRegistered" notification should cause a protocol instance to be created or updated.
/// Takes into account Protocol Adapter App running in HA Cluster, ie when there are multiple instances of the same Protocol Adapter.
/// Keeps track of notification received by each such Protocol Adapter instance, and waits until all the notifications are received
/// (unless one of the instances gets deleted).
/// An example of where "ApiRegistered" notification is sent is "SearchNewDevices" operation run on a single PA instance.
/// </summary>
public class ProtocolAdapterApiRegisteredConsensusService : IProtocolAdapterApiRegisteredConsensusService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Serves as both the period of the cleanup timer and the age after which a recorded
    /// notification no longer counts toward consensus.
    /// </summary>
    private const int ApiRegisteredNotificationLifetimeHours = 1;

    // Dictionary from Cluster PA ID to consensus info of that cluster
    private ConcurrentDictionary<int, ClusterConsensusInfo> ConsensusInfoByCluster { get; } = new();

    /// <summary>
    /// Initialization of this class is done in two steps to avoid a circular dependency in DI.
    /// </summary>
    public ProtocolAdapterApiRegisteredConsensusService(
        IProtocolAdaptersService protocolAdaptersService,
        IBrowserNotificationService browserNotificationService)
    {
        ProtocolAdaptersService = protocolAdaptersService;
        BrowserNotificationService = browserNotificationService;
        // The timer ticks once per lifetime period, so a stale entry can survive up to about two
        // periods before cleanup removes it.
        ApiRegisteredNotificationCleanupTimer = new(TimeSpan.FromHours(ApiRegisteredNotificationLifetimeHours));
        // Started without awaiting; the loop runs for the life of the service and ends only when
        // the timer stops yielding ticks.
        _ = Task.Run(ProcessTimerEventsAsync);
    }

    /// <summary>
    /// Second step of initialization to avoid a circular dependency in DI.
    /// </summary>
    public void Init(IProtocolAdapterStateProcessorService protocolAdapterStateProcessorService)
    {
        // Until this runs the property holds null, so OnProtocolAdapterDeleteAsync must not be
        // reached before Init.
        ProtocolAdapterStateProcessorService = protocolAdapterStateProcessorService;
    }

    private IProtocolAdaptersService ProtocolAdaptersService { get; }

    private IBrowserNotificationService BrowserNotificationService { get; }

    private IProtocolAdapterStateProcessorService ProtocolAdapterStateProcessorService { get; set; } = default!;

    private PeriodicTimer ApiRegisteredNotificationCleanupTimer { get; }

    public async Task<ApiRegisteredConsensusResult> ProcessApiRegisteredNotificationAsync(
        ApplicationDbContext context,
        ApiRegistered apiRegistered,
        ProtocolAdapter clusterProtocolAdapter,
        ProtocolAdapter physicalProtocolAdapter,
        ProtocolDefinition protocol)
    {
        var result = new ApiRegisteredConsensusResult();
        var clusterProtocolAdapterId = clusterProtocolAdapter.Id;
        // ConcurrentDictionary.GetOrAdd may run the factory more than once under contention, but
        // only one ClusterConsensusInfo is stored and returned to every caller, so all callers
        // share one semaphore.
        var paConsensusInfo = ConsensusInfoByCluster.GetOrAdd(
            clusterProtocolAdapterId, _ => new ClusterConsensusInfo(clusterProtocolAdapter.InternalId));
        // Serializes all consensus work for this cluster, since the inner record dictionaries are
        // plain Dictionary instances.
        await paConsensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            var physicalProtocolAdapterId = physicalProtocolAdapter.Id;
            var apiId = apiRegistered.ProtocolInternalId;
            var apiInstanceAddress = apiRegistered.ProtocolInstanceAddress;

            Log.Debug(
                "Processing {ApiRegisteredName} notification from API instance {ApiInstanceAddress}, API ID {ApiId}, physical PA {InternalId}, cluster PA {S}",
                nameof(ApiRegistered), apiInstanceAddress, apiId, physicalProtocolAdapter.InternalId, clusterProtocolAdapter.InternalId);

            // Records are keyed by API ID plus instance address, so the same API on two addresses
            // waits for consensus separately.
            var consensusInfo = paConsensusInfo.GetOrAddSearchNewDevicesConsensusInfo(apiId, apiRegistered);
            // A repeat notification from the same physical adapter overwrites its timestamp rather
            // than adding a second vote, which also renews its lifetime.
            consensusInfo.PhysicalPaIdsToTimeAdded[physicalProtocolAdapterId] = DateTime.UtcNow;

            if (IsConsensusReached(clusterProtocolAdapterId, consensusInfo))
            {
                Log.Debug(
                    "All {ApiRegisteredName} notifications received for API instance {ApiInstanceAddress}, API ID {ApiId}, cluster PA {InternalId}; will create or update protocol instance",
                    nameof(ApiRegistered), apiInstanceAddress, apiId, clusterProtocolAdapter.InternalId);
                // Only this path sets the flag; the caller decides what to do with it, and on
                // every other outcome, including an exception, the result stays false.
                result.ProceedWithCreatingProtocolInstance = true;
                // Removing the record means the next notification for this API and address starts
                // a new round from zero votes.
                paConsensusInfo.RemoveSearchNewDevicesConsensusInfo(apiId, apiInstanceAddress);
            }
            else
            {
                Log.Debug(
                    $"Finished processing {nameof(ApiRegistered)} notification for API instance {apiInstanceAddress}, API ID {apiId}, " +
                    $"physical PA {physicalProtocolAdapter.InternalId}, cluster PA {clusterProtocolAdapter.InternalId}; consensus not yet reached");
            }
        }
        catch (Exception exception)
        {
            // The exception is logged and swallowed, so the caller receives a result with the flag
            // still false.
            Log.Error(exception, "Exception when handling API registered notification from API instance {ApiRegisteredProtocolInstanceAddress}", apiRegistered?.ProtocolInstanceAddress);
        }
        finally
        {
            paConsensusInfo.ClusterSemaphore.Release();
        }
        return result;
    }

    /// <summary>
    /// Deleting a physical adapter can complete pending rounds that were only waiting on it, so
    /// each pending record for the cluster is rechecked without that adapter.
    /// </summary>
    public async Task OnProtocolAdapterDeleteAsync(ApplicationDbContext context, ProtocolAdapter deletedProtocolAdapter, ProtocolAdapter clusterProtocolAdapter)
    {
        var clusterProtocolAdapterId = clusterProtocolAdapter.Id;
        var paConsensusInfo = ConsensusInfoByCluster.GetOrAdd(
            clusterProtocolAdapterId, _ => new ClusterConsensusInfo(clusterProtocolAdapter.InternalId));
        await paConsensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            Log.Information(
                "Checking if protocol instances can be created after deletion of protocol adapter {InternalId} for cluster with ID {ClusterProtocolAdapterId}",
                deletedProtocolAdapter.InternalId, clusterProtocolAdapterId);
            var allSearchNewDevicesConsensusInfo = paConsensusInfo.GetAllSearchNewDevicesConsensusInfo();
            foreach (var consensusInfo in allSearchNewDevicesConsensusInfo)
            {
                // The deleted adapter is excluded so its missing vote no longer blocks consensus.
                if (IsConsensusReached(clusterProtocolAdapterId, consensusInfo, deletedProtocolAdapter.Id))
                {
                    // Removed before finalizing, so a failure in creation leaves no record that
                    // would trigger a second attempt.
                    paConsensusInfo.RemoveSearchNewDevicesConsensusInfo(consensusInfo.ApiRegistered.ProtocolInternalId,
                        consensusInfo.ApiRegistered.ProtocolInstanceAddress);
                    var protocol = ProtocolAdaptersService.GetProtocolByInternalId(consensusInfo.ApiRegistered.ProtocolInternalId);
                    // Unlike the notification path, which hands a flag back to its caller, this
                    // path creates or updates the protocol instance itself.
                    var protocolInstance = await ProtocolAdapterStateProcessorService.FinalizeCreationOfProtocolInstanceAsync(
                        context, consensusInfo.ApiRegistered, clusterProtocolAdapter, protocol).ConfigureAwait(false);
                    if (protocolInstance != null)
                    {
                        // The browser notification is sent only when finalization returned an
                        // instance.
                        BrowserNotificationService.SendApiRegisteredNotification(clusterProtocolAdapter.Name, protocol.Name, protocolInstance.Name);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Exception when handling deletion of protocol adapter {InternalId} for cluster with ID {ClusterProtocolAdapterId}",
                deletedProtocolAdapter.InternalId,
                clusterProtocolAdapterId);
        }
        finally
        {
            paConsensusInfo.ClusterSemaphore.Release();
        }
    }

    // This method doesn't lock cluster's semaphore - callers must ensure that it is locked
    private bool IsConsensusReached(int clusterProtocolAdapterId, SearchNewDevicesConsensusInfo searchNewDevicesConsensusInfo,
        int? protocolAdapterIdToIgnore = null)
    {
        // Enumerable.All returns true on an empty sequence, so if no available adapters remain
        // after filtering, consensus counts as reached.
        var physicalProtocolAdapters = ProtocolAdaptersService.GetAllAvailableProtocolAdaptersInCluster(clusterProtocolAdapterId);
        if (protocolAdapterIdToIgnore != null)
        {
            physicalProtocolAdapters = physicalProtocolAdapters.Where(pa => pa.Id != protocolAdapterIdToIgnore.Value);
        }
        // Example: the cluster has adapters 5, 7 and 9, and votes exist from 5 and 7. The check
        // fails on 9. It passes once 9 reports, or when 9 is the ignored adapter. A vote older
        // than the lifetime counts as missing.
        return physicalProtocolAdapters.All(pa => searchNewDevicesConsensusInfo.PhysicalPaIdsToTimeAdded.TryGetValue(pa.Id, out var timeAdded) &&
                                                  !IsApiRegisteredNotificationExpired(timeAdded));
    }

    /// <summary>
    /// The timer loop calls this with throwOnException false, so a failure in one cluster is logged
    /// and cleanup moves on to the next. With true, the finally block still releases the semaphore
    /// before the exception propagates.
    /// </summary>
    protected async Task CleanOldApiRegisteredNotificationsAsync(bool throwOnException = false)
    {
        foreach (var paConsensusInfo in ConsensusInfoByCluster.Values)
        {
            // Clusters are locked one at a time, so cleanup never holds two cluster semaphores
            // together.
            await paConsensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                paConsensusInfo.CleanOldSearchNewDevicesConsensusInfo();
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Exception when cleaning consensus info for cluster {ClusterPaInternalId}", paConsensusInfo.ClusterPaInternalId);
                if (throwOnException)
                {
                    throw;
                }
            }
            finally
            {
                paConsensusInfo.ClusterSemaphore.Release();
            }
        }
    }

    private async Task ProcessTimerEventsAsync()
    {
        // WaitForNextTickAsync returns false once the timer is disposed, which ends the loop.
        while (await ApiRegisteredNotificationCleanupTimer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            // Skips the cleanup pass when no cluster has ever been seen.
            if (!ConsensusInfoByCluster.IsEmpty)
            {
                await CleanOldApiRegisteredNotificationsAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Example: with a one-hour lifetime, a vote recorded 61 minutes ago is expired and one
    /// recorded 59 minutes ago is not.
    /// </summary>
    private static bool IsApiRegisteredNotificationExpired(DateTime timeAdded) =>
        timeAdded < DateTime.UtcNow.AddHours(-ApiRegisteredNotificationLifetimeHours);

    /// <summary>
    /// Returned by ProcessApiRegisteredNotificationAsync; a false value means either that consensus
    /// is still pending or that processing failed.
    /// </summary>
    public class ApiRegisteredConsensusResult
    {
        public bool ProceedWithCreatingProtocolInstance { get; set; }
    }

    // Contains sempahore that ensures only one API registration is processed at a time per cluster
    // Also contains recorded API registration consensus info
    private class ClusterConsensusInfo
    {
        public ClusterConsensusInfo(string clusterPaInternalId)
        {
            ClusterPaInternalId = clusterPaInternalId;
        }

        public string ClusterPaInternalId { get; }

        /// <summary>
        /// A count of one with a maximum of one makes this an async mutual-exclusion lock for the
        /// cluster.
        /// </summary>
        public SemaphoreSlim ClusterSemaphore { get; } = new(1, 1);

        // Key: tuple of API ID and API instance address, Value: info about "SearchNewDevices" "ApiRegistered" notification
        private Dictionary<(string ApiId, string ApiInstanceAddress), SearchNewDevicesConsensusInfo>
            SearchNewDevicesConsensusInfoDict { get; } = new();

        /// <summary>
        /// Keeps the first ApiRegistered for a key; later notifications for the same key only add
        /// or refresh timestamps, and the stored payload is what deletion-triggered creation uses.
        /// </summary>
        public SearchNewDevicesConsensusInfo GetOrAddSearchNewDevicesConsensusInfo(string apiId,
            ApiRegistered apiRegistered) =>
            SearchNewDevicesConsensusInfoDict.GetOrAdd((apiId, apiRegistered.ProtocolInstanceAddress),
                _ => new SearchNewDevicesConsensusInfo(apiId, apiRegistered));

        /// <summary>
        /// Returns the live Values collection, so callers must hold the cluster semaphore while
        /// they enumerate it.
        /// </summary>
        public IEnumerable<SearchNewDevicesConsensusInfo> GetAllSearchNewDevicesConsensusInfo() =>
            SearchNewDevicesConsensusInfoDict.Values;

        public void RemoveSearchNewDevicesConsensusInfo(string apiId, string apiInstanceAddress) =>
            SearchNewDevicesConsensusInfoDict.Remove((apiId, apiInstanceAddress));

        public void CleanOldSearchNewDevicesConsensusInfo()
        {
            if (SearchNewDevicesConsensusInfoDict.Count == 0)
            {
                return;
            }
            // Keys are collected during the scan and removed in one step after it.
            var keysToRemove = new List<(string ApiId, string ApiInstanceAddress)>();
            foreach (var (key, value) in SearchNewDevicesConsensusInfoDict)
            {
                var physicalPaIdsToTimeAdded = value.PhysicalPaIdsToTimeAdded;
                // Expired votes are dropped one by one, so a record that still has recent votes
                // keeps them.
                physicalPaIdsToTimeAdded.RemoveWhere(kvp => IsApiRegisteredNotificationExpired(kvp.Value));
                // A record is discarded only once all its votes have expired.
                if (physicalPaIdsToTimeAdded.Count == 0)
                {
                    // All PA instances notifications expired; will remove
                    keysToRemove.Add(key);
                }
            }
            SearchNewDevicesConsensusInfoDict.RemoveMany(keysToRemove);
        }
    }

    // Information about "SearchNewDevices" "ApiRegistered" notification within single API (such as "DeviceMagic")
    private class SearchNewDevicesConsensusInfo
    {
        private string ApiId { get; }

        public ApiRegistered ApiRegistered { get; }

        public SearchNewDevicesConsensusInfo(string apiId, ApiRegistered apiRegistered)
        {
            ApiId = apiId;
            ApiRegistered = apiRegistered;
        }

        /// <summary>
        /// Maps a physical adapter ID to the UTC time of that adapter's most recent notification
        /// for this API and address.
        /// </summary>
        public Dictionary<int, DateTime> PhysicalPaIdsToTimeAdded { get; } = new();
    }
}
