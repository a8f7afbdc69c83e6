/*
 * Collects ApiRegistered notifications for each cluster protocol adapter and decides when enough
 * physical adapters in the cluster have reported the same API instance for a protocol instance to
 * be created. Entries are kept per cluster and keyed by API ID and instance address. Each entry
 * records when each physical adapter last reported. Consensus needs every available adapter in the
 * cluster to have a report that has not expired. A per-cluster semaphore serializes notification
 * handling, re-evaluation after an adapter is deleted, and timer-driven cleanup of expired
 * reports. Init must run before OnProtocolAdapterDeleteAsync, because that path uses the state
 * processor it supplies.
 */
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.TransactionEngine.Communication;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.ProtocolAdapters
{
    /// <summary>
    /// Service for managing ApiRegistered consensus in cluster configurations
    /// </summary>
    public class ProtocolAdapterApiRegisteredConsensusService : IProtocolAdapterApiRegisteredConsensusService
    {
        /// <summary>
        /// In a static initializer the current method is the type's static constructor, so its
        /// DeclaringType is this class and log events are tagged with it.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Serves as both the cleanup timer period and the expiry age. An entry added just after a
        /// tick is about 59 minutes old at the next tick and survives it, so it can stay in memory
        /// for nearly two hours. IsConsensusReached already treats it as absent after one hour.
        /// </summary>
        private const int ApiRegisteredNotificationLifetimeHours = 1;

        /// <summary>
        /// Store for ClusterConsensusInfo keyed on cluster ID
        /// </summary>
        private ConcurrentDictionary<int, ClusterConsensusInfo> ConsensusInfoByCluster { get; } = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAdapterApiRegisteredConsensusService"/> class.
        /// </summary>
        public ProtocolAdapterApiRegisteredConsensusService(IProtocolAdaptersService protocolAdaptersService, IBrowserNotificationService browserNotificationService)
        {
            ProtocolAdaptersService = protocolAdaptersService;
            BrowserNotificationService = browserNotificationService;
            // The timer is created once and runs for the whole life of the service.
            ApiRegisteredNotificationCleanupTimer = new PeriodicTimer(TimeSpan.FromHours(ApiRegisteredNotificationLifetimeHours));
            // The cleanup loop runs in the background, and the constructor does not wait for it.
            _ = Task.Run(ProcessTimerEventsAsync);
        }

        /// <inheritdoc/>
        public void Init(IProtocolAdapterStateProcessorService protocolAdapterStateProcessorService)
        {
            // This is stored here rather than injected through the constructor. It stays null
            // until this call.
            ProtocolAdapterStateProcessorService = protocolAdapterStateProcessorService;
        }

        private IProtocolAdaptersService ProtocolAdaptersService { get; }

        private IBrowserNotificationService BrowserNotificationService { get; }

        private IProtocolAdapterStateProcessorService ProtocolAdapterStateProcessorService { get; set; }

        private PeriodicTimer ApiRegisteredNotificationCleanupTimer { get; }

        /// <summary>
        /// Process ApiRegistered notification from an API instance, and handle consensus checks for cluster mode.
        /// </summary>
        public async Task<ApiRegisteredConsensusResult> ProcessApiRegisteredNotificationAsync(
            ApplicationDbContext context,
            ApiRegistered apiRegistered,
            ProtocolAdapter clusterProtocolAdapter,
            ProtocolAdapter physicalProtocolAdapter,
            ProtocolDefinition protocol)
        {
            // Defaults to false, so the caller also gets false when the try block throws and the
            // exception is logged.
            ApiRegisteredConsensusResult result = new ApiRegisteredConsensusResult();
            int clusterProtocolAdapterId = clusterProtocolAdapter.Id;

            // Each cluster gets its own ClusterConsensusInfo instance
            ClusterConsensusInfo clusterConsensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId,
                _ => new ClusterConsensusInfo(clusterProtocolAdapter.InternalId));

            // The inner dictionaries are plain Dictionary instances, so every read or write of a
            // cluster's entries happens while holding this one-slot semaphore. Different clusters
            // do not block each other.
            await clusterConsensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                int physicalProtocolAdapterId = physicalProtocolAdapter.Id;
                // Together with the instance address on the next line, this forms the key of the
                // pending entry.
                string apiId = apiRegistered.ProtocolInternalId;
                string apiInstanceAddress = apiRegistered.ProtocolInstanceAddress;

                Log.Debug("Processing {ApiRegisteredName} notification from API instance {ApiInstanceAddress}, API ID {ApiId}, " +
                          "physical PA {InternalId}, cluster PA {S}",
                    nameof(ApiRegistered),
                    apiInstanceAddress,
                    apiId,
                    physicalProtocolAdapter.InternalId,
                    clusterProtocolAdapter.InternalId);
                    
                // Notification received, add new entry if this is the first one, or update existing one
                SearchNewDevicesConsensusInfo searchNewDevicesConsensusInfo =
                    clusterConsensusInfo.GetOrAddSearchNewDevicesConsensusInfo(apiId, apiRegistered);

                // Update time for this physical PA to prevent notification expiration during long processing (e.g., many search results)
                searchNewDevicesConsensusInfo.PhysicalPaIdsToTimeAdded[physicalProtocolAdapterId] = DateTime.UtcNow;

                // Check consensus - use clusterProtocolAdapterId to find all physical PAs in this cluster
                if (IsConsensusReached(clusterProtocolAdapterId, searchNewDevicesConsensusInfo))
                {
                    // Example: a cluster has available adapters 5 and 7. A notification from 5
                    // stores {5}, which is not enough. A later one from 7 stores {5, 7}, and
                    // consensus is reached.
                    Log.Debug("All {ApiRegisteredName} notifications received for API instance {ApiInstanceAddress}, API ID {ApiId}, " +
                              "cluster PA {InternalId}; will create or update protocol instance",
                              nameof(ApiRegistered), apiInstanceAddress, apiId, clusterProtocolAdapter.InternalId);

                    result.ProceedWithCreatingProtocolInstance = true;
                    // Removing the entry means a later notification for the same API and address
                    // starts a fresh round that again needs every adapter.
                    clusterConsensusInfo.RemoveSearchNewDevicesConsensusInfo(apiId, apiInstanceAddress);
                }
                else
                    Log.Debug($"Finished processing {nameof(ApiRegistered)} notification for API instance {apiInstanceAddress}, API ID {apiId}, " +
                        $"physical PA {physicalProtocolAdapter.InternalId}, cluster PA {clusterProtocolAdapter.InternalId}; consensus not yet reached");
            }
            catch (Exception ex)
            {
                // The exception is swallowed, and the method still returns a result with
                // ProceedWithCreatingProtocolInstance false.
                Log.Error(ex, "Exception when handling API registered notification from API instance {ApiRegisteredProtocolInstanceAddress}", apiRegistered?.ProtocolInstanceAddress);
            }
            finally
            {
                // Released in finally so that a failure cannot leave the cluster locked for later
                // calls.
                clusterConsensusInfo.ClusterSemaphore.Release();
            }

            return result;
        }

        /// <summary>
        /// Re-evaluates every pending entry of the cluster without the deleted adapter. An entry
        /// that was waiting only on that adapter is completed here and not by a notification. If
        /// the cluster had no info yet, an empty one is created and the loop does nothing.
        /// </summary>
        public async Task OnProtocolAdapterDeleteAsync(ApplicationDbContext context, ProtocolAdapter deletedProtocolAdapter, ProtocolAdapter clusterProtocolAdapter)
        {
            int clusterProtocolAdapterId = clusterProtocolAdapter.Id;
            ClusterConsensusInfo clusterConsensusInfo = ConsensusInfoByCluster.GetOrAdd(clusterProtocolAdapterId,
                    _ => new ClusterConsensusInfo(clusterProtocolAdapter.InternalId));

            await clusterConsensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                // Check if any of pending ApiRegistered notifications have been completed after deleting PA from the cluster
                Log.Information("Checking if protocol instances can be created after deletion of protocol adapter {InternalId} for cluster with ID {ClusterProtocolAdapterId}",
                    deletedProtocolAdapter.InternalId, clusterProtocolAdapterId);

                IEnumerable<SearchNewDevicesConsensusInfo> allSearchNewDevicesConsensusInfo = clusterConsensusInfo.GetAllSearchNewDevicesConsensusInfo();
                foreach (SearchNewDevicesConsensusInfo searchNewDevicesConsensusInfo in allSearchNewDevicesConsensusInfo)
                {
                    // The deleted adapter's ID is passed so that it is filtered out of the
                    // cluster's adapter list before the check.
                    if (IsConsensusReached(clusterProtocolAdapterId, searchNewDevicesConsensusInfo, deletedProtocolAdapter.Id))
                    {
                        // The entry is removed before the protocol instance is created, so it is
                        // not re-evaluated even if creation returns null or throws.
                        clusterConsensusInfo.RemoveSearchNewDevicesConsensusInfo(searchNewDevicesConsensusInfo.ApiRegistered.ProtocolInternalId,
                            searchNewDevicesConsensusInfo.ApiRegistered.ProtocolInstanceAddress);

                        // Looked up from the internal ID held by the stored notification, which is
                        // the first one received for this key.
                        ProtocolDefinition protocolDefinition = ProtocolAdaptersService.GetProtocolByInternalId(searchNewDevicesConsensusInfo.ApiRegistered.ProtocolInternalId);
                        ProtocolInstance protocolInstance = await ProtocolAdapterStateProcessorService.FinalizeCreationOfProtocolInstanceAsync(context, searchNewDevicesConsensusInfo.ApiRegistered, clusterProtocolAdapter, protocolDefinition).ConfigureAwait(false);
                        if (protocolInstance != null)
                        {
                            // The browser is notified only when the state processor returned an
                            // instance.
                            BrowserNotificationService.SendApiRegisteredNotification(clusterProtocolAdapter.Name, protocolDefinition.Name, protocolInstance.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Because the catch sits outside the loop, an exception skips the remaining
                // pending entries. Entries removed before the exception stay removed.
                Log.Error(ex, "Exception when handling deletion of protocol adapter {InternalId} for cluster with ID {ClusterProtocolAdapterId}",
                    deletedProtocolAdapter.InternalId, clusterProtocolAdapterId);
            }
            finally
            {
                clusterConsensusInfo.ClusterSemaphore.Release();
            }
        }

        /// <summary>
        /// Queries the cluster's currently available adapters, optionally drops one ID, and
        /// requires each remaining adapter to have an unexpired timestamp. Reports from adapters
        /// that are no longer listed are ignored. If no adapters remain, All returns true. Example:
        /// adapters {5, 7} with 7 last reporting 90 minutes ago gives false.
        /// </summary>
        private bool IsConsensusReached(int clusterProtocolAdapterId, SearchNewDevicesConsensusInfo searchNewDevicesConsensusInfo, int? protocolAdapterIdToIgnore = default)
        {
            IEnumerable<ProtocolAdapter> currentClusterProtocolAdapters = ProtocolAdaptersService.GetAllAvailableProtocolAdaptersInCluster(clusterProtocolAdapterId);
            if (protocolAdapterIdToIgnore.HasValue)
            {
                currentClusterProtocolAdapters = currentClusterProtocolAdapters.Where(pa => pa.Id != protocolAdapterIdToIgnore.Value);
            }

            // TryGetValue handles adapters that have never reported, and the expiry check rejects
            // adapters whose only report is older than the lifetime.
            bool isConsensusReached = currentClusterProtocolAdapters.All(pa => searchNewDevicesConsensusInfo.PhysicalPaIdsToTimeAdded.TryGetValue(pa.Id, out DateTime timeAdded) &&
                                    !IsApiRegisteredNotificationExpired(timeAdded));

            return isConsensusReached;
        }

        /// <summary>
        /// Clean old API registered notifications from consensus info
        /// </summary>
        protected async Task CleanOldApiRegisteredNotificationsAsync(bool throwOnException = false)
        {
            // Clean consensus for all clusters
            foreach (ClusterConsensusInfo clusterConsensusInfo in ConsensusInfoByCluster.Values)
            {
                // Clusters are locked one at a time, so cleanup of one cluster never waits on
                // another's lock. ConcurrentDictionary allows clusters to be added while this
                // enumerates.
                await clusterConsensusInfo.ClusterSemaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    clusterConsensusInfo.CleanOldSearchNewDevicesConsensusInfo();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception when cleaning consensus info for cluster {ClusterPaInternalId}", clusterConsensusInfo.ClusterPaInternalId);
                    // By default an error is logged and cleanup moves on to the next cluster. With
                    // true, the exception propagates after the semaphore is released and the
                    // remaining clusters are skipped.
                    if (throwOnException)
                        throw;
                }
                finally
                {
                    clusterConsensusInfo.ClusterSemaphore.Release();
                }
            }
        }

        private async Task ProcessTimerEventsAsync()
        {
            // Each iteration waits for the next one-hour tick. The loop keeps going while
            // WaitForNextTickAsync returns true.
            while (await ApiRegisteredNotificationCleanupTimer.WaitForNextTickAsync().ConfigureAwait(false))
            {
                // Skips the cleanup pass when no cluster has been seen yet.
                if (ConsensusInfoByCluster.IsEmpty)
                {
                    continue;
                }
                await CleanOldApiRegisteredNotificationsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The comparison is strict. With a one-hour lifetime, a timestamp 61 minutes old is
        /// expired, and one exactly 60 minutes old is not.
        /// </summary>
        private static bool IsApiRegisteredNotificationExpired(DateTime timeAdded) => timeAdded < DateTime.UtcNow.AddHours(-ApiRegisteredNotificationLifetimeHours);

        /// <summary>
        /// Result of processing of ApiRegistered notification
        /// </summary>
        public class ApiRegisteredConsensusResult
        {
            /// <summary>
            /// Indicates whether subsequent processing can proceed
            /// </summary>
            public bool ProceedWithCreatingProtocolInstance { get; set; }
        }

        /// <summary>
        /// Consensus info for a specific cluster
        /// </summary>
        private class ClusterConsensusInfo
        {
            /// <summary>
            /// Semaphore for synchronizing access to this cluster's consensus info
            /// </summary>
            public SemaphoreSlim ClusterSemaphore { get; } = new(1, 1);
            /// <summary>
            /// The cluster adapter's internal ID is kept only for log messages.
            /// </summary>
            public ClusterConsensusInfo(string clusterPaInternalId)
            {
                ClusterPaInternalId = clusterPaInternalId;
            }
            /// <summary>
            /// Appears in the cleanup error log.
            /// </summary>
            public string ClusterPaInternalId { get; }

            /// <summary>
            /// Dictionary to track SearchNewDevicesConsensusInfo for cluster PA, keyed by (ApiId, ApiInstanceAddress)
            /// </summary>
            private Dictionary<(string ApiId, string ApiInstanceAddress), SearchNewDevicesConsensusInfo> SearchNewDevicesConsensusInfoDict { get; } = [];

            /// <summary>
            /// Get or add SearchNewDevicesConsensusInfo for specific API and cluster PA
            /// </summary>
            public SearchNewDevicesConsensusInfo GetOrAddSearchNewDevicesConsensusInfo(string apiId, ApiRegistered apiRegistered)
            {
                // When the key already exists, the stored ApiRegistered object is kept and the new
                // one is not used. In the only caller, apiId equals
                // apiRegistered.ProtocolInternalId.
                return SearchNewDevicesConsensusInfoDict.GetOrAdd((apiId, apiRegistered.ProtocolInstanceAddress),
                    _ => new SearchNewDevicesConsensusInfo(apiId, apiRegistered));
            }

            /// <summary>
            /// Get all SearchNewDevicesConsensusInfo for this cluster PA
            /// </summary>
            public IEnumerable<SearchNewDevicesConsensusInfo> GetAllSearchNewDevicesConsensusInfo()
            {
                // Dictionary.Values is a live view, so callers must hold the cluster semaphore
                // while enumerating it.
                return SearchNewDevicesConsensusInfoDict.Values;
            }

            /// <summary>
            /// Remove SearchNewDevicesConsensusInfo for specific API from this cluster PA
            /// </summary>
            public void RemoveSearchNewDevicesConsensusInfo(string apiId, string apiInstanceAddress)
            {
                // A key that is absent is ignored.
                SearchNewDevicesConsensusInfoDict.Remove((apiId, apiInstanceAddress));
            }

            /// <summary>
            /// Clean old SearchNewDevicesConsensusInfo for this cluster PA
            /// </summary>
            public void CleanOldSearchNewDevicesConsensusInfo()
            {
                if (SearchNewDevicesConsensusInfoDict.Count == 0)
                {
                    return;
                }

                // Keys are collected here and removed after the enumeration of the dictionary has
                // finished.
                List<(string, string)> keysToRemove = new List<(string, string)>();

                foreach (KeyValuePair<(string ApiId, string ApiInstanceAddress), SearchNewDevicesConsensusInfo> kvp in SearchNewDevicesConsensusInfoDict)
                {
                    Dictionary<int, DateTime> physicalPaIdsToTimeAdded = kvp.Value.PhysicalPaIdsToTimeAdded;
                    // Prunes expired timestamps in place, so fresher reports survive. Example: {5:
                    // 70 min ago, 7: 10 min ago} becomes {7}, and the entry is kept.
                    physicalPaIdsToTimeAdded.RemoveWhere(item => IsApiRegisteredNotificationExpired(item.Value));

                    // If no physical PAs are left for this cluster PA, mark entire info for removal
                    if (physicalPaIdsToTimeAdded.Count == 0)
                    {
                        // Only entries with no reports left are dropped.
                        keysToRemove.Add(kvp.Key);
                    }
                }
                SearchNewDevicesConsensusInfoDict.RemoveMany(keysToRemove);
            }
        }

        /// <summary>
        /// Holds one pending consensus round for an API ID and instance address. It maps each
        /// physical adapter ID to the UTC time of that adapter's latest notification.
        /// </summary>
        private class SearchNewDevicesConsensusInfo
        {
            public SearchNewDevicesConsensusInfo(string apiId, ApiRegistered apiRegistered)
            {
                ApiId = apiId;
                ApiRegistered = apiRegistered;
            }
            /// <summary>
            /// Dictionary to track physical PAs that have sent the notification and time added, keyed by physical PA ID
            /// </summary>
            public Dictionary<int, DateTime> PhysicalPaIdsToTimeAdded { get; } = [];

            private string ApiId { get; }
            /// <summary>
            /// This is the first notification received for the key. It is reused when the round
            /// completes after an adapter is deleted.
            /// </summary>
            public ApiRegistered ApiRegistered { get; }
        }
    }
}
