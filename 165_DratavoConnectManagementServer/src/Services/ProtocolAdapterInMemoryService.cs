/*
 * Keeps an in-process copy of protocol adapters, protocol definitions, the links between them and
 * the protocol instances attached to those links, so most reads never reach the database. Reload
 * fills every map from the database services in dependency order: protocols and adapters first,
 * then links, then instances, and each stored link and instance points at the cached objects it
 * depends on. Writers update cached objects in place through the field-copying Clone overloads,
 * and most readers get fresh clones. Most protocol-definition lookups and the cluster role info
 * hand out the cached objects themselves. Deleting an adapter cascades through its links to their
 * instances and to its cluster bookkeeping. Separate maps track per-adapter protocol
 * initialization progress and MQTT cluster roles and bosses, all under one reader-writer lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.ProtocolInstances;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// In-memory cache for protocol adapter / protocol / protocol-instance related entities data.
    /// Reads from DB on reload, then keeps the in-memory cache in-sync with very limited calls to DB in future.
    /// Note: In-sync must be maintained by all services that modify these entities.
    /// 
    /// Auto Mapper is no longer used from this service.
    /// </summary>
    public class ProtocolAdapterInMemoryService : IProtocolAdapterInMemoryService
    {
        /// <summary>
        /// Database services used only by Reload; every other member works purely on the in-memory
        /// maps below.
        /// </summary>
        private IProtocolAdaptersDatabaseService ProtocolAdaptersDatabaseService { get; }
        private IProtocolInstancesDatabaseService ProtocolInstancesDatabaseService { get; }
        private IProtocolToProtocolAdapterDatabaseService ProtocolToProtocolAdapterDatabaseService { get; }
        private IProtocolsDatabaseService ProtocolsDatabaseService { get; }

        /// <summary>
        /// Protocol definitions by Id. Links resolve their Protocol reference from here, so Reload
        /// fills this map before the links.
        /// </summary>
        private Dictionary<int, ProtocolDefinition> protocolDefinitionsById = new Dictionary<int, ProtocolDefinition>();
        /// <summary>
        /// Adapters by Id. Entries are updated in place, so links that reference an entry keep
        /// seeing its latest fields.
        /// </summary>
        private Dictionary<int, ProtocolAdapter> protocolAdapterById = new Dictionary<int, ProtocolAdapter>();
        /// <summary>
        /// Instances by Id, each holding a reference to its cached link when that link was known at
        /// upsert time.
        /// </summary>
        private Dictionary<int, ProtocolInstance> protocolInstancesById = new Dictionary<int, ProtocolInstance>();
        /// <summary>
        /// Protocol-to-adapter links by link Id, each pointing at the cached adapter and protocol
        /// objects rather than at copies.
        /// </summary>
        private Dictionary<int, ProtocolToProtocolAdapter> protocol2protocolAdapterById = new Dictionary<int, ProtocolToProtocolAdapter>();

        /// <summary>
        /// Per-adapter protocol initialization progress keyed by adapter Id; only
        /// BeginProtocolAdapterProtocolInitialization creates entries, never the database.
        /// </summary>
        private Dictionary<int, ProtocolAdapterInitializationStatus> protocolAdapterInitializationStateById = new Dictionary<int, ProtocolAdapterInitializationStatus>();

        // MQTT cluster per-PA bookkeeping (physical PA id -> cluster role info).
        private readonly Dictionary<int, ProtocolAdapterClusterRoleInfo> protocolAdapterClusterRoleInfoById = new();

        // MQTT cluster protocol adapter id -> boss physical PA id.
        private readonly Dictionary<int, int> mqttClusterProtocolAdapterBossesByClusterId = new();

        /// <summary>
        /// Guards every map above. A ReaderWriterLockSlim built with the default constructor does
        /// not allow recursion. The private helpers therefore expect the caller to already hold the
        /// write lock, and must never call a public method that locks again, or a
        /// LockRecursionException is thrown.
        /// </summary>
        private readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        /// <summary>
        /// Only stores the services; the cache stays empty until Reload is called.
        /// </summary>
        public ProtocolAdapterInMemoryService(IProtocolAdaptersDatabaseService protocolAdaptersDatabaseService, IProtocolInstancesDatabaseService protocolInstancesDatabaseService, IProtocolToProtocolAdapterDatabaseService protocolToProtocolAdapterDatabaseService, IProtocolsDatabaseService protocolsDatabaseService)
        {
            ProtocolAdaptersDatabaseService = protocolAdaptersDatabaseService;
            ProtocolInstancesDatabaseService = protocolInstancesDatabaseService;
            ProtocolToProtocolAdapterDatabaseService = protocolToProtocolAdapterDatabaseService;
            ProtocolsDatabaseService = protocolsDatabaseService;
        }

        #region Database sync

        public void Reload(ApplicationDbContext context)
        {
            // The whole rebuild runs under the write lock, so no reader can see a half-filled set
            // of maps.
            locker.EnterWriteLock();

            try
            {
                // Marks every adapter disconnected in the database before anything is read back.
                ProtocolAdaptersDatabaseService.SetAllPAStatesDisconnected(context);

                // ReadProtocolActions sets IsInitializedByDefault on each loaded definition first,
                // and the clone then copies that flag into the cached object. ToDictionary throws
                // if two definitions share an Id.
                protocolDefinitionsById = ProtocolsDatabaseService.GetProtocols(context).Select(ReadProtocolActions).ToDictionary(k => k.Id, v => Clone(v));

                var allPas = ProtocolAdaptersDatabaseService.GetAllReadOnly(context);
                // Adapters go in before the links because UpsertProtocol2ProtocolAdapterInternal
                // resolves each link's adapter from this map. Role info is reseeded from the
                // adapters below. Boss entries are dropped until
                // UpsertMqttClusterProtocolAdapterBoss sets them again.
                protocolAdapterById.Clear();
                protocolAdapterClusterRoleInfoById.Clear();
                mqttClusterProtocolAdapterBossesByClusterId.Clear();
                foreach (var alp in allPas)
                {
                    // The state is set on the loaded object before the upsert, so the cached copy
                    // carries NotInitialized.
                    alp.ClusterState = ProtocolAdapterClusterState.NotInitialized; // When starting, every PA is in the None cluster state, boss election will make changes after the init
                    UpsertProtocolAdapterInternal(alp);
                }

                var allS2S = ProtocolToProtocolAdapterDatabaseService.GetAllReadOnly(context);
                // Links load after adapters and protocols so their references resolve, and before
                // instances, which resolve their link from this map.
                protocol2protocolAdapterById.Clear();
                foreach (var p2pa in allS2S)
                {
                    UpsertProtocol2ProtocolAdapterInternal(p2pa);
                }

                var allPi = ProtocolInstancesDatabaseService.GetAllReadOnly(context);
                // Instances come last. An instance whose link Id is not in the link map is stored
                // with a null link reference.
                protocolInstancesById.Clear();
                foreach (var pi in allPi)
                {
                    UpsertProtocolInstanceInternal(pi);
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        // Sets the passed indicator to the given state for all the physical protocol adapters in the same cluster as the given cluster protocol adapter.
        // Returns true of the adapter was found, false otherwise.
        // newState and previousState will have the connection status according to the given state and to the others.
        // 
        // If the given cluster PA Id is null, false is returned immediately.
        public bool UpdateClusterConnectionStatus(int? clusterProtocolAdapterId, out bool newState, out bool previousState)
        {
            // Both outs default to false, so every false return leaves them false.
            newState = false;
            previousState = false;
            if (!clusterProtocolAdapterId.HasValue)
            {
                return false;
            }

            // Write lock, because the cluster adapter's own IsConnected is overwritten.
            locker.EnterWriteLock();
            try
            {
                // The given id must be the cluster adapter itself; its IsConnected is replaced by
                // the aggregate of its members.
                if (protocolAdapterById.TryGetValue(clusterProtocolAdapterId.Value, out var protocolAdapter))
                {
                    previousState = protocolAdapter.IsConnected;

                    // The cluster counts as connected when any adapter naming this id as its
                    // cluster is connected. Example: under cluster 10, member 11 disconnected and
                    // member 12 connected give true. With both disconnected, a previously
                    // connected cluster 10 gives previousState true and newState false.
                    bool isAliveInClusterState = protocolAdapterById.Values.Any(x => x.ClusterProtocolAdapterId == clusterProtocolAdapterId && x.IsConnected);
                    protocolAdapter.IsConnected = isAliveInClusterState;

                    newState = isAliveInClusterState;

                    return true;
                }

                return false;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        // Checks if protocol adapter is a member of a cluster. Returns true if it is, false otherwise.
        public bool IsClusterMember(ProtocolAdapter protocolAdapter)
        {
            // Reads only the passed object, so it needs no lock and works the same on clones.
            if (protocolAdapter == null)
            {
                return false;
            }

            // Important: Only the cluster aware PA know about cluster members
            if (protocolAdapter.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
            {
                // A ClusterMember role without a cluster id still counts as not a member.
                return protocolAdapter.ClusterProtocolAdapterId != null;
            }

            return false;
        }

        // Updates only the PA name in the cached object
        public void UpdateProtocolAdapterName(int protocolAdapterId, string name)
        {
            locker.EnterWriteLock();
            try
            {
                // Cache only; an unknown id is ignored. Links share this entry, so link-based
                // reads see the new name too.
                if (protocolAdapterById.TryGetValue(protocolAdapterId, out var pa))
                {
                    pa.Name = name;
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        #endregion Database sync

        #region ProtocolAdapter

        // Sets the given protocol adapters in the store. Existing pas are updated, the others inserted.
        public void UpsertProtocolAdapters(params ProtocolAdapter[] protocolAdapters)
        {
            // A null or empty call returns without taking the lock.
            if (protocolAdapters != null && protocolAdapters.Any())
            {
                locker.EnterWriteLock();

                try
                {
                    foreach (var pa in protocolAdapters)
                    {
                        // Each adapter is copied into the cache, never stored by reference, so
                        // later changes to the caller's objects do not leak in.
                        UpsertProtocolAdapterInternal(pa);
                    }
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        // Deletes protocol adapters by their ids. Owners (protocol2protocoladapter) are erased. Non existing protocol adapters do not throw exceptions.
        public void DeleteProtocolAdapters(params int[] protocolAdapterIds)
        {
            locker.EnterWriteLock();

            try
            {
                foreach (var pai in protocolAdapterIds)
                {
                    // Unknown ids are skipped silently.
                    if (protocolAdapterById.TryGetValue(pai, out ProtocolAdapter pa))
                    {
                        protocolAdapterById.Remove(pa.Id);
                        // Cascades in order: links of this adapter are removed, then the instances
                        // on those links, then its cluster role info and any boss entry keyed by
                        // this id.
                        DeleteProtocolAdapterOwners(pa.Id);
                    }
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        // Returns a PA if found, null otherwise.
        public ProtocolAdapter GetProtocolAdapterById(int protocolAdapterId)
        {
            // Read lock: many readers may run at once, but none while a writer holds the lock.
            locker.EnterReadLock();
            try
            {
                if (protocolAdapterById.TryGetValue(protocolAdapterId, out var pa))
                {
                    // Returns a copy, so callers cannot change the cached entry.
                    return Clone(pa);
                }

                // None found
                return null;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns an IEnumerable<ProtocolAdapter> based on the given ID list.
        public IEnumerable<ProtocolAdapter> GetProtocolAdaptersByIds(IEnumerable<int> protocolAdapterIds)
        {
            // A null or empty id list returns a new empty list without locking.
            if (protocolAdapterIds == null || !protocolAdapterIds.Any())
            {
                return new List<ProtocolAdapter>();
            }

            locker.EnterReadLock();
            try
            {
                // Filtering by Id list
                return protocolAdapterById.Values.Where(x => protocolAdapterIds.Contains(x.Id)).Select(x => Clone(x)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns an IEnumerable<ProtocolAdapter> based on initialized value of PA's protocol
        public IEnumerable<ProtocolAdapter> GetProtocolAdaptersByProtocolId(int protocolId, bool? initialized = true)
        {
            locker.EnterReadLock();
            try
            {
                // Works from the links, not from the adapters. With initialized true or false,
                // only links whose IsInitialized matches are used; with null, every link of the
                // protocol is used. Each result is a copy of the link's cached adapter.
                return (initialized.HasValue ?
                    protocol2protocolAdapterById.Values.Where(x => x.ProtocolId == protocolId && x.IsInitialized == initialized.Value)
                    : protocol2protocolAdapterById.Values.Where(x => x.ProtocolId == protocolId)).Select(x => Clone(x.ProtocolAdapter)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns a PA based on the given PI ID. If PI is not known for the given ID, null is returned. If the PI is not associated with any PA, null is returned.
        public ProtocolAdapter GetProtocolAdapterByProtocolInstanceId(int protocolInstanceId)
        {
            locker.EnterReadLock();
            try
            {
                if (protocolInstancesById.TryGetValue(protocolInstanceId, out var pi))
                {
                    // The link is looked up by id in the link map rather than through the
                    // instance's own reference, so an instance upserted before its link still
                    // resolves once the link is cached.
                    if (pi.ProtocolToProtocolAdapterId.HasValue)
                    {
                        if (protocol2protocolAdapterById.TryGetValue(pi.ProtocolToProtocolAdapterId.Value, out var p2pa))
                        {
                            return Clone(p2pa.ProtocolAdapter);
                        }
                    }
                }

                // None found
                return null;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns a PA based on its internal id. If PA is not known for the given internal id, null is returned.
        public ProtocolAdapter GetProtocolAdapterByInternalId(string protocolAdapterInternalId)
        {
            locker.EnterReadLock();
            try
            {
                // Linear scan: the first adapter with that InternalId wins, and Clone turns a miss
                // into null.
                var pa = protocolAdapterById.Values.FirstOrDefault(x => x.InternalId == protocolAdapterInternalId);

                return Clone(pa);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public IEnumerable<ProtocolAdapter> GetAllProtocolAdapters()
        {
            locker.EnterReadLock();

            try
            {
                // Copies of every cached adapter, materialized inside the lock.
                return protocolAdapterById.Values.Select(x => Clone(x)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public void UpdateProtocolAdapterClusterState(int protocolAdapterId, ProtocolAdapterClusterState newState)
        {
            locker.EnterWriteLock();

            try
            {
                // Cache only; an unknown id is ignored. Reload resets every adapter to
                // NotInitialized, and this setter and the upserts are what move it on in the
                // cache.
                if (protocolAdapterById.TryGetValue(protocolAdapterId, out var pa))
                {
                    pa.ClusterState = newState;
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        #endregion ProtocolAdapter

        #region ProtocolInstance

        // Gets the ProcotolInstance for the given info
        // protocolInternalId - must match the PI's Protocol InternalId
        // protocolAdapterInternalId - must match the PI's PA InternalId
        // address - must match the PI's Address
        // Returns the first ProtocolInstance that matches the given criteria, if mustBeConnected has a value then the returned PI state must match the value.
        // If no PI matches, null is returned.
        public ProtocolInstance GetProtocolInstanceByAllInternalInfo(string protocolInternalId, string protocolAdapterInternalId, string address, bool? mustBeConnected = default)
        {
            locker.EnterReadLock();
            try
            {
                // Matching goes through the cached link's adapter and protocol references. An
                // instance whose link, adapter or protocol was not resolved at upsert time
                // therefore never matches.
                var pisWithGivenInfo = protocolInstancesById.Values.Where(x => x.ProtocolToProtocolAdapter != null
                        && x.ProtocolToProtocolAdapter.ProtocolAdapter != null && x.ProtocolToProtocolAdapter.ProtocolAdapter.InternalId == protocolAdapterInternalId
                        && x.ProtocolToProtocolAdapter.Protocol != null && x.ProtocolToProtocolAdapter.Protocol.InternalId == protocolInternalId
                        && x.Address == address)
                    .Select(x => x);

                // With null, the first match is taken. With true, only a connected instance
                // passes. With false, the condition lets connected and disconnected instances
                // through alike, so the first match is taken.
                var filteredPi =
                    mustBeConnected == null
                        ? pisWithGivenInfo.FirstOrDefault()
                        : pisWithGivenInfo.FirstOrDefault(x => x.IsConnected || x.IsConnected == mustBeConnected);

                // Deep clone: the result carries copies of its link, adapter and protocol, and a
                // null match stays null.
                return Clone(filteredPi, isDeepClone: true);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns the PI for the given id if found, null otherwise.
        public ProtocolInstance GetProtocolInstanceById(int protocolInstanceId)
        {
            locker.EnterReadLock();
            try
            {
                if (protocolInstancesById.TryGetValue(protocolInstanceId, out var pi))
                {
                    // Deep copy, so the caller also gets copies of the link, adapter and protocol.
                    return Clone(pi, isDeepClone: true);
                }

                // Not found
                return null;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }


        // Gets all protocol instances for the provided Ids. If a Pi cannot be found in the cache it simply will not appear in the results.
        public IEnumerable<ProtocolInstance> GetProtocolInstancesByIds(IEnumerable<int> protocolInstanceIds)
        {
            // Null or empty input returns early without locking.
            if (protocolInstanceIds == null || !protocolInstanceIds.Any())
            {
                return new List<ProtocolInstance>();
            }

            locker.EnterReadLock();
            try
            {
                // Order follows the cache, not the given id list; unknown ids are simply absent.
                return protocolInstancesById.Values.Where(x => protocolInstanceIds.Contains(x.Id)).Select(x => Clone(x, isDeepClone: true)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Instances with a null link are never returned. mustBeConnected true keeps only connected
        /// instances; false lets every instance of the adapter through.
        /// </summary>
        public IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolAdapterId(int protocolAdapterId, bool mustBeConnected = true)
        {
            locker.EnterReadLock();
            try
            {
                return protocolInstancesById.Values.Where(x => x.ProtocolToProtocolAdapter != null &&
                                                               x.ProtocolToProtocolAdapter.ProtocolAdapterId == protocolAdapterId)
                    .Where(x => x.IsConnected || x.IsConnected == mustBeConnected)
                    .ToList()
                    .Select(x => Clone(x, isDeepClone: true)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Same connection filter as GetProtocolInstancesByProtocolAdapterId, narrowed to links
        /// that also carry the given protocol id.
        /// </summary>
        public IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolIdAndProtocolAdapterId(int protocolId, int protocolAdapterId, bool mustBeConnected = true)
        {
            locker.EnterReadLock();
            try
            {
                return protocolInstancesById.Values.Where(x => x.ProtocolToProtocolAdapter != null &&
                              x.ProtocolToProtocolAdapter.ProtocolAdapterId == protocolAdapterId &&
                              x.ProtocolToProtocolAdapter.ProtocolId == protocolId)
                    .Where(x => x.IsConnected || x.IsConnected == mustBeConnected)
                    .ToList()
                    .Select(x => Clone(x, isDeepClone: true)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Selects instances through their cached link, then hands filtering and paging to
        /// ProtocolInstanceQueryBuilder inside the read lock. Only the result items are
        /// deep-cloned, and TotalCount is passed on as the builder reports it.
        /// </summary>
        public PaginatedItems<ProtocolInstance> QueryProtocolInstancesByProtocolId(int protocolId, ItemsQuery query)
        {
            locker.EnterReadLock();

            try
            {
                var pis = protocolInstancesById.Values.Where(x => x.ProtocolToProtocolAdapter != null &&
                                                                  x.ProtocolToProtocolAdapter.ProtocolId == protocolId);

                var queryResult = new ProtocolInstanceQueryBuilder().BuildEnumerable(pis, query);

                return new PaginatedItems<ProtocolInstance>()
                {
                    Items = queryResult.filteredInMemoryData.Select(x => Clone(x, true)).ToList(),
                    TotalCount = queryResult.totalPageableAndFilterableCount
                };
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Same flow as QueryProtocolInstancesByProtocolId, with the instances selected by the
        /// link's adapter id instead.
        /// </summary>
        public PaginatedItems<ProtocolInstance> QueryProtocolInstancesByProtocolAdapterId(int paId, ItemsQuery query)
        {
            locker.EnterReadLock();

            try
            {
                var pis = protocolInstancesById.Values.Where(x => x.ProtocolToProtocolAdapter != null &&
                                                                  x.ProtocolToProtocolAdapter.ProtocolAdapterId == paId);

                var queryResult = new ProtocolInstanceQueryBuilder().BuildEnumerable(pis, query);

                return new PaginatedItems<ProtocolInstance>()
                {
                    Items = queryResult.filteredInMemoryData.Select(x => Clone(x, true)).ToList(),
                    TotalCount = queryResult.totalPageableAndFilterableCount
                };
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public void UpsertProtocolInstances(params ProtocolInstance[] protocolInstances)
        {
            // The array is routed to the IList overload, so both overloads share one locking path.
            UpsertProtocolInstances((IList<ProtocolInstance>)protocolInstances);
        }

        // Adds or updates the given PIs in store.
        public void UpsertProtocolInstances(IList<ProtocolInstance> protocolInstances)
        {
            // Null or empty input returns without taking the lock.
            if (protocolInstances != null && protocolInstances.Any())
            {
                locker.EnterWriteLock();

                try
                {
                    foreach (var pi in protocolInstances)
                    {
                        // Each instance is copied in and wired to its link if that link is already
                        // cached, so links must be upserted before their instances.
                        UpsertProtocolInstanceInternal(pi);
                    }
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
        }

        public void SetProtocolInstanceIsConnected(int protocolInstanceId, bool isConnected)
        {
            locker.EnterWriteLock();

            try
            {
                // Cache only; an unknown id is ignored.
                if (protocolInstancesById.TryGetValue(protocolInstanceId, out var pi))
                {
                    // This flag feeds the mustBeConnected filters of the instance getters.
                    pi.IsConnected = isConnected;
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void UpdateProtocolInstanceName(int protocolInstanceId, string name)
        {
            locker.EnterWriteLock();

            try
            {
                // Cache only; an unknown id is ignored.
                if (protocolInstancesById.TryGetValue(protocolInstanceId, out var pi))
                {
                    pi.Name = name;
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void DeleteProtocolInstance(int protocolInstanceId)
        {
            locker.EnterWriteLock();

            try
            {
                // Removing a missing id is a no-op; no link or adapter is touched.
                protocolInstancesById.Remove(protocolInstanceId);
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        #endregion ProtocolInstance

        #region ProtocolToProtocolAdapter

        // Sets the given P2PAs in the store. Existing P2PAs get overwritten, the others are added. Also sets the protocol adapter if that it is found. 
        public void UpsertProtocolToProtocolAdapter(params ProtocolToProtocolAdapter[] protocolToProtocolAdapters)
        {
            locker.EnterWriteLock();

            try
            {
                // Each link is copied in and wired to the cached adapter and protocol when those
                // are known, so adapters and protocols must be cached first. An existing link is
                // updated in place, so instances already pointing at it keep seeing it.
                foreach (var p2pa in protocolToProtocolAdapters)
                {
                    UpsertProtocol2ProtocolAdapterInternal(p2pa);
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        // Returns all the P2PAs which are using the given protocol.
        public IEnumerable<ProtocolToProtocolAdapter> GetProtocolToProtocolAdapterByProtocolId(int protocolId)
        {
            locker.EnterReadLock();
            try
            {
                // The matches are listed first and then deep-cloned, so each result carries its
                // own adapter and protocol copies.
                return protocol2protocolAdapterById.Values.Where(x => x.ProtocolId == protocolId).ToList().Select(x => Clone(x, true)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns the P2PAs which are using the given protocol adapter.
        public IEnumerable<ProtocolToProtocolAdapter> GetProtocolToProtocolAdaptersByProtocolAdapterId(int protocolAdapterId)
        {
            locker.EnterReadLock();
            try
            {
                // Deep-cloned like GetProtocolToProtocolAdapterByProtocolId; an adapter with no
                // links gives an empty list.
                return protocol2protocolAdapterById.Values.Where(x => x.ProtocolAdapterId == protocolAdapterId).ToList().Select(x => Clone(x, true)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Gets the P2PA for the given protocol adapter and protocol.
        // Returns a clone of the found P2PA or null if none is found.
        public ProtocolToProtocolAdapter GetProtocolToProtocolAdapterByPaIdAndProtocolId(int protocolAdapterId, int protocolId)
        {
            locker.EnterReadLock();
            try
            {
                // First link for the adapter-protocol pair; Clone maps a miss to null.
                var p2pa = protocol2protocolAdapterById.Values.FirstOrDefault(x => x.ProtocolAdapterId == protocolAdapterId && x.ProtocolId == protocolId);
                return Clone(p2pa, true);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public ProtocolToProtocolAdapter GetProtocolToProtocolAdapterById(int protocolToProtocolAdapterId)
        {
            locker.EnterReadLock();
            try
            {
                if (protocol2protocolAdapterById.TryGetValue(protocolToProtocolAdapterId, out var p2pa))
                {
                    // Deep copy, with adapter and protocol copies attached when the cached link
                    // has them.
                    return Clone(p2pa, true);
                }

                // Not found
                return null;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public void UpdateProtocolToProtocolAdapterInitializedState(int protocolAdapterId, int protocolId, bool isInitialized)
        {
            locker.EnterWriteLock();
            try
            {
                // Only the first link for the pair is changed, in place; a missing pair changes
                // nothing. GetProtocolAdaptersByProtocolId reads this flag when filtering by
                // initialized state.
                var p2pa = protocol2protocolAdapterById.Values.FirstOrDefault(x => x.ProtocolAdapterId == protocolAdapterId && x.ProtocolId == protocolId);
                if (p2pa != null)
                {
                    p2pa.IsInitialized = isInitialized;
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        // Returns list of all protocol adapters which are members of the provided cluster.
        public IEnumerable<ProtocolAdapter> GetClusterMembers(int clusterProtocolAdapterId)
        {
            locker.EnterReadLock();
            try
            {
                // Members are adapters whose ClusterProtocolAdapterId equals the given id. Their
                // role is not checked, and an unknown id gives an empty list.
                return protocolAdapterById.Values.Where(x => x.ClusterProtocolAdapterId == clusterProtocolAdapterId).ToList().Select(x => Clone(x)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns list of all protocol adapters which are members of the cluster with the given internal id.
        // Returns an empty list if the cluster protocol adapter is unknown.
        public IEnumerable<ProtocolAdapter> GetClusterMembers(string clusterProtocolAdapterInternalId)
        {
            locker.EnterReadLock();
            try
            {
                // The cluster adapter is found by InternalId first, then members are matched on
                // its numeric Id.
                var clusterPa = protocolAdapterById.Values.FirstOrDefault(x => x.InternalId == clusterProtocolAdapterInternalId);
                if (clusterPa == null)
                {
                    return new List<ProtocolAdapter>();
                }

                return protocolAdapterById.Values.Where(x => x.ClusterProtocolAdapterId == clusterPa.Id).ToList().Select(x => Clone(x)).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns ProtocolDefinitions for given protocol adapter.
        public IEnumerable<ProtocolDefinition> GetProtocolDefinitionsByProtocolAdapterId(int protocolAdapterId)
        {
            locker.EnterReadLock();
            try
            {
                // Returns the definition objects the cached links hold, not copies, with one entry
                // per link.
                return protocol2protocolAdapterById.Values.Where(x => x.ProtocolAdapterId == protocolAdapterId).Select(x => x.Protocol).ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public IEnumerable<ProtocolDefinition> GetProtocolDefinitionsByIds(IEnumerable<int> protocolIds)
        {
            // Null or empty ids return a new empty list without locking.
            if (protocolIds == null || !protocolIds.Any())
            {
                return new List<ProtocolDefinition>();
            }

            locker.EnterReadLock();
            try
            {
                // Yields the cached definitions themselves, not copies.
                return protocolDefinitionsById.Values.Where(x => protocolIds.Contains(x.Id));
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        #endregion ProtocolToProtocolAdapter

        #region ProtocolDefinition

        // Returns all ProtocolDefinitions.
        public IEnumerable<ProtocolDefinition> GetProtocols()
        {
            locker.EnterReadLock();
            try
            {
                // Each definition is returned as a copy.
                return protocolDefinitionsById.Values.Select(x => Clone(x));
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns ProtocolDefinition for the given ID.
        // Null is returned if none are found.
        public ProtocolDefinition GetProtocolDefinitionById(int protocolDefinitionId)
        {
            locker.EnterReadLock();
            try
            {
                // Returns the cached instance itself, not a copy as GetProtocols does.
                if (protocolDefinitionsById.TryGetValue(protocolDefinitionId, out var protocolDef))
                {
                    return protocolDef;
                }

                return null;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns ProtocolDefinition for the given internal ID.
        // Null is returned if none are found.
        public ProtocolDefinition GetProtocolDefinitionByInternalId(string protocolDefinitionInternalId)
        {
            locker.EnterReadLock();
            try
            {
                // Linear scan; the first definition with that InternalId is returned as the cached
                // object.
                return protocolDefinitionsById.Values.FirstOrDefault(x => x.InternalId == protocolDefinitionInternalId);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        #endregion ProtocolDefinition

        #region InitializationStatus

        // Returns all the protocols which are not associated with the given protocol adapter
        public IEnumerable<ProtocolDefinition> GetProtocolsNotAssociated(int protocolAdapterId)
        {
            locker.EnterReadLock();
            try
            {
                // The adapter's protocol ids are collected into a list while the lock is held.
                var associatedPids = protocol2protocolAdapterById.Values.Where(p => p.ProtocolAdapterId == protocolAdapterId).Select(p => p.ProtocolId).ToList();
                // This is deferred and enumerated outside the lock. The filter covers all links of
                // the adapter, whatever their initialized state.
                return protocolDefinitionsById.Values.Where(p => !associatedPids.Contains(p.Id));
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Begins the initialization process of the given protocol adapter.
        // The given protocol statuses are stored for the PA.
        // Note: if protocolsInitializedStatuses is null nothing happens.
        public void BeginProtocolAdapterProtocolInitialization(ProtocolAdapterInitializationStatus paInitInfo)
        {
                // Null info or a null status map returns without locking.
                if (paInitInfo?.ProtocolsInitializedStatuses == null)
                {
                    return;
                }

                locker.EnterWriteLock();

                try
                {
                    // The caller's object is never stored. A fresh status is created on first use,
                    // so later changes to paInitInfo do not reach the cache.
                    var isFound = protocolAdapterInitializationStateById.TryGetValue(paInitInfo.ProtocolAdapterId, out var status);
                    if (!isFound)
                    {
                        status = new ProtocolAdapterInitializationStatus(paInitInfo.ProtocolAdapterId);
                        protocolAdapterInitializationStateById.Add(paInitInfo.ProtocolAdapterId, status);
                    }

                    // Merges per protocol: incoming keys overwrite and the other keys stay.
                    // Example: stored {1: A, 2: B} and incoming {2: C, 3: D} leave {1: A, 2: C, 3:
                    // D}.
                    foreach (var item in paInitInfo.ProtocolsInitializedStatuses)
                    {
                        status.ProtocolsInitializedStatuses[item.Key] = item.Value;
                    }
                }
                finally
                {
                    locker.ExitWriteLock();
                }
        }

        // Returns ProtocolAdapterInitializationStatus if exists, null otherwise
        public ProtocolAdapterInitializationStatus GetProtocolAdapterProtocolInitializeStatus(int protocolAdapterId)
        {
            locker.EnterReadLock();
            try
            {
                if (protocolAdapterInitializationStateById.TryGetValue(protocolAdapterId, out var initInfo))
                {
                    // Returns a copy; Clone also yields null when the stored status map is null.
                    return Clone(initInfo);
                }

                return null;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Updates the protocol adapter protocol init status for the given protocol.
        // Returns updated ProtocolAdapterInitializationStatus if found or null otherwise
        public ProtocolAdapterInitializationStatus UpdateProtocolAdapterProtocolInitializeStatus(int protocolAdapterId, int protocolId, ProtocolAdapterProtocolInitializationStatus status)
        {
            locker.EnterWriteLock();
            try
            {
                // Only an existing entry is updated. Unlike
                // BeginProtocolAdapterProtocolInitialization this never creates one, so an adapter
                // that never began initialization gets null.
                if (protocolAdapterInitializationStateById.TryGetValue(protocolAdapterId, out var initInfo))
                {
                    // Indexer set, so a protocol not yet listed is added rather than rejected.
                    initInfo.ProtocolsInitializedStatuses[protocolId] = status;
                    return Clone(initInfo);
                }

                return null;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        // Cleans the init status of the given protocol adapter ID if it exists.
        public void CleanProtocolAdapterProtocolInitializeStatus(int protocolAdapterId)
        {
            locker.EnterWriteLock();
            try
            {
                // Removing a missing id is a no-op.
                protocolAdapterInitializationStateById.Remove(protocolAdapterId);
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        // Returns Protocol initialization states for all given protocol adapter ids
        public Dictionary<int, ProtocolAdapterInitializationStatus> GetClusterMemberProtocolAdapterProtocolInitializedStates(IEnumerable<int> protocolAdapterIds)
        {
            // Null returns an empty map without locking; an empty id list still locks and yields
            // an empty map.
            if (protocolAdapterIds == null)
            {
                return new Dictionary<int, ProtocolAdapterInitializationStatus>();
            }

            locker.EnterReadLock();

            try
            {
                // Entries are matched on the status object's own ProtocolAdapterId and keyed in
                // the result by the map key. Ids without an entry are left out, and each value is
                // a copy.
                return protocolAdapterInitializationStateById
                    .Where(x => protocolAdapterIds.Contains(x.Value.ProtocolAdapterId))
                    .ToDictionary(k => k.Key, v => Clone(v.Value));
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        // Returns null if the given protocol adapter and protocol instance are unknown in cache.
        public ProtocolDefinition GetProtocolDefinitionByProtocolInstanceIdAndPaId(int protocolAdapterId, int protocolInstanceId)
        {
            locker.EnterReadLock();
            try
            {
                // Takes the adapter id first. The instance must be cached and linked to this very
                // adapter through a link with a protocol; a link to another adapter gives null.
                if (protocolInstancesById.TryGetValue(protocolInstanceId, out var protocolInstance) 
                    && protocolInstance.ProtocolToProtocolAdapter != null && protocolInstance.ProtocolToProtocolAdapter.ProtocolAdapterId == protocolAdapterId 
                    && protocolInstance.ProtocolToProtocolAdapter.Protocol != null)
                {
                    // The cached definition itself is returned, not a copy.
                    return protocolInstance.ProtocolToProtocolAdapter.Protocol;
                }

                return null;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        #endregion InitializationStatus
        #region Cluster + MQTT

        public IList<ProtocolAdapterClusterRoleInfo> GetProtocolAdapterClusterRoleInfoForCluster(IEnumerable<ProtocolAdapter> clusterMembers)
        {
            locker.EnterReadLock();

            try
            {
                // A null member list gives null, not an empty list. Members without seeded role
                // info are skipped, and the stored role info objects are returned themselves, not
                // copies.
                return clusterMembers?
                    .Where(pa => protocolAdapterClusterRoleInfoById.ContainsKey(pa.Id))
                    ?.Select(pa => protocolAdapterClusterRoleInfoById[pa.Id])
                    ?.ToList();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public ProtocolAdapterClusterRoleInfo GetProtocolAdapterClusterRoleInfo(int physicalProtocolAdapterId)
        {
            locker.EnterReadLock();
            try
            {
                // Returns the stored object, or null when the adapter was never seeded as an MQTT
                // or Sparkplug cluster member.
                if (!protocolAdapterClusterRoleInfoById.TryGetValue(physicalProtocolAdapterId, out var info))
                {
                    return null;
                }

                return info;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public void UpdateMqttProtocolAdapterClusterRole(int physicalProtocolAdapterId, ClusterPaRole newRole)
        {
            locker.EnterWriteLock();
            try
            {
                // Only seeded adapters have an entry; for any other adapter the role change is
                // dropped.
                if (!protocolAdapterClusterRoleInfoById.TryGetValue(physicalProtocolAdapterId, out var info))
                {
                    return;
                }

                info.ClusterPaRole = newRole;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void UpdateClusterProtocolAdapterLastPromotionAttempt(int physicalProtocolAdapterId, DateTimeOffset lastPromotionAttempt)
        {
            locker.EnterWriteLock();
            try
            {
                // Same rule: no entry, no update. The timestamp is stored as given.
                if (!protocolAdapterClusterRoleInfoById.TryGetValue(physicalProtocolAdapterId, out var info))
                {
                    return;
                }

                info.LastPromotionAttemptUtc = lastPromotionAttempt;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public bool TryGetMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId, out int bossPhysicalProtocolAdapterId)
        {
            locker.EnterReadLock();
            try
            {
                // A missing cluster gives false, with the out value set to 0.
                return mqttClusterProtocolAdapterBossesByClusterId.TryGetValue(clusterProtocolAdapterId, out bossPhysicalProtocolAdapterId);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public void UpsertMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId, int newBossProtocolAdapterId)
        {
            locker.EnterWriteLock();
            try
            {
                // Indexer set: inserts the boss for the cluster or replaces the one stored.
                mqttClusterProtocolAdapterBossesByClusterId[clusterProtocolAdapterId] = newBossProtocolAdapterId;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void RemoveMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId)
        {
            locker.EnterWriteLock();
            try
            {
                // A cluster without a boss entry is left unchanged.
                if (mqttClusterProtocolAdapterBossesByClusterId.ContainsKey(clusterProtocolAdapterId))
                {
                    mqttClusterProtocolAdapterBossesByClusterId.Remove(clusterProtocolAdapterId);
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void UpdateProtocolAdapterClusterWeight(int protocolAdapterId, double clusterPaWeight)
        {
            locker.EnterWriteLock();
            try
            {
                // Cache only; an unknown id is ignored. Links referencing this adapter see the new
                // weight.
                if (protocolAdapterById.TryGetValue(protocolAdapterId, out var pa))
                {
                    pa.ClusterPaWeight = clusterPaWeight;
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void UpdateProtocolAdapterWebhookReceiverAddress(int protocolAdapterId, string webhookReceiverAddress)
        {
            locker.EnterWriteLock();
            try
            {
                // Cache only; an unknown id is ignored.
                if (protocolAdapterById.TryGetValue(protocolAdapterId, out var pa))
                {
                    pa.WebhookReceiverAddress = webhookReceiverAddress;
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        #endregion Cluster + MQTT
        #region Private

        // Requires write lock

        private void UpsertProtocolAdapterInternal(ProtocolAdapter pa)
        {
            // Null entries are skipped, so Reload and UpsertProtocolAdapters can pass their items
            // unchecked.
            if (pa == null)
            {
                return;
            }

            // An existing entry is overwritten field by field in place. It keeps its identity, so
            // every link holding it sees the new values. A new adapter gets a fresh copy.
            if (protocolAdapterById.TryGetValue(pa.Id, out var existingPa))
            {
                existingPa = Clone(pa, existingPa);
            }
            else
            {
                existingPa = Clone(pa);
                protocolAdapterById.Add(existingPa.Id, existingPa);
            }

            protocolAdapterById[pa.Id] = existingPa;

            // Seeding runs on every upsert but only adds role info that is missing.
            SeedMqttProtocolAdapterClusterRoleInfoInternal(existingPa);
        }

        private void SeedMqttProtocolAdapterClusterRoleInfoInternal(ProtocolAdapter pa)
        {
            // Role info is kept only for ClusterMember adapters with a cluster id whose
            // ComponentType is MqttPA or SparkplugProtocolAdapter. No other adapter gets an entry,
            // so the role and promotion updates ignore it.
            if (pa.ClusterProtocolAdapterId.HasValue && pa.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
            {
                if (pa.ComponentType == ComponentType.MqttPA || pa.ComponentType == ComponentType.SparkplugProtocolAdapter)
                {
                    // An existing entry is kept, so a re-upsert does not reset its ClusterPaRole
                    // or LastPromotionAttemptUtc.
                    if (!protocolAdapterClusterRoleInfoById.ContainsKey(pa.Id))
                    {
                        var roleInfo = new ProtocolAdapterClusterRoleInfo(pa.ClusterProtocolAdapterId.Value, pa.Id);
                        protocolAdapterClusterRoleInfoById[pa.Id] = roleInfo;
                    }
                }
            }
        }

        private void UpsertProtocol2ProtocolAdapterInternal(ProtocolToProtocolAdapter p2pa)
        {
            if (p2pa == null)
            {
                return;
            }

            // Only the ids and IsInitialized are copied. They go into the existing object when
            // there is one, so instances that already reference it keep working.
            if (protocol2protocolAdapterById.TryGetValue(p2pa.Id, out var existingP2pa))
            {
                p2pa = Clone(p2pa, isDeepClone: false, dstP2pa: existingP2pa);
            }
            else
            {
                p2pa = Clone(p2pa, isDeepClone: false);
            }

            // Ids of 0 or below are treated as unset. If the adapter or protocol is not cached, a
            // new link stays without that reference, while an existing link keeps the one it had.
            if (p2pa.ProtocolAdapterId > 0 && protocolAdapterById.TryGetValue(p2pa.ProtocolAdapterId, out var pa))
            {
                // Shared reference to the cached adapter, not a copy, so in-place adapter updates
                // show through the link.
                p2pa.ProtocolAdapter = pa;
            }

            if (p2pa.ProtocolId > 0 && protocolDefinitionsById.TryGetValue(p2pa.ProtocolId, out var protocol))
            {
                p2pa.Protocol = protocol;
            }

            // For an existing link this reassigns the same object; for a new one it inserts the
            // copy.
            protocol2protocolAdapterById[p2pa.Id] = p2pa;
        }

        private void UpsertProtocolInstanceInternal(ProtocolInstance pi)
        {
            if (pi == null)
            {
                return;
            }

            // Shallow copy into the existing instance when there is one, so only the scalar fields
            // and the link id change.
            if (protocolInstancesById.TryGetValue(pi.Id, out var existingPi))
            {
                pi = Clone(pi, isDeepClone: false, dstPi: existingPi);
            }
            else
            {
                pi = Clone(pi, isDeepClone: false);
            }

            if (pi.ProtocolToProtocolAdapterId.HasValue)
            {
                // Example: an instance with link id 7 gets the cached link 7 if present. If link 7
                // is unknown, a new instance has a null link and an existing one keeps its earlier
                // link reference.
                if (protocol2protocolAdapterById.TryGetValue(pi.ProtocolToProtocolAdapterId.Value, out var p2pa))
                {
                    pi.ProtocolToProtocolAdapter = p2pa;
                }
            }

            protocolInstancesById[pi.Id] = pi;
        }

        private void DeleteProtocolAdapterOwners(params int[] paIds)
        {
            foreach (var paId in paIds)
            {
                // The matches are listed before removal, because removing from a dictionary while
                // enumerating its Values would throw.
                var p2pas = protocol2protocolAdapterById.Values.Where(x => x.ProtocolAdapterId == paId).ToList();
                foreach (var p2pa in p2pas)
                {
                    // The reference is cleared on the removed object too, so anything still
                    // holding it no longer reaches the adapter.
                    p2pa.ProtocolAdapter = null;
                    protocol2protocolAdapterById.Remove(p2pa.Id);
                }

                // Instances hanging off the removed links are removed next.
                DeleteProtocolToProtocolAdapterOwners(p2pas.Select(x => x.Id).ToArray());

                if (protocolAdapterClusterRoleInfoById.ContainsKey(paId))
                {
                    protocolAdapterClusterRoleInfoById.Remove(paId);
                }

                // The boss map is keyed by cluster adapter id, so this only matches when the
                // deleted adapter is itself a cluster adapter.
                if (mqttClusterProtocolAdapterBossesByClusterId.ContainsKey(paId))
                {
                    mqttClusterProtocolAdapterBossesByClusterId.Remove(paId);
                }
            }
        }

        private void DeleteProtocolToProtocolAdapterOwners(params int[] p2paIds)
        {
            foreach (var p2paId in p2paIds)
            {
                // Listed before removal for the same reason as in DeleteProtocolAdapterOwners;
                // each removed instance also loses its link reference.
                var pis = protocolInstancesById.Values.Where(x => x.ProtocolToProtocolAdapterId == p2paId).ToList();
                foreach (var pi in pis)
                {
                    pi.ProtocolToProtocolAdapter = null;
                    protocolInstancesById.Remove(pi.Id);
                }
            }
        }

        // disables Auto Mapper

        private ProtocolAdapter Clone(ProtocolAdapter pa, ProtocolAdapter dstPa = null)
        {
            if (pa == null)
            {
                return null;
            }

            // With dstPa the fields are written into that object and it is returned, which is how
            // cached entries are updated in place; without it a new adapter is made. Only the
            // scalar fields listed here are copied.
            dstPa = dstPa ?? new ProtocolAdapter();
            dstPa.Id = pa.Id;
            dstPa.InternalId = pa.InternalId;
            dstPa.Name = pa.Name;
            dstPa.Address = pa.Address;
            dstPa.ClusterProtocolAdapterId = pa.ClusterProtocolAdapterId;
            dstPa.ClusterRole = pa.ClusterRole;
            dstPa.ClusterState = pa.ClusterState;
            dstPa.ComponentType = pa.ComponentType;
            dstPa.IsConnected = pa.IsConnected;
            dstPa.Version = pa.Version;
            dstPa.ClusterPaWeight = pa.ClusterPaWeight;
            dstPa.WebhookReceiverAddress = pa.WebhookReceiverAddress;
            dstPa.RuntimeIdentifier = pa.RuntimeIdentifier;
            dstPa.Purpose = pa.Purpose;

            return dstPa;
        }

        // disables Auto Mapper

        private ProtocolToProtocolAdapter Clone(ProtocolToProtocolAdapter p2pa, bool isDeepClone, ProtocolToProtocolAdapter dstP2pa = null)
        {
            if (p2pa == null)
            {
                return null;
            }

            // The ids and the flag are always copied. Without isDeepClone, the target's adapter
            // and protocol references are left as they were.
            dstP2pa = dstP2pa ?? new ProtocolToProtocolAdapter();
            dstP2pa.Id = p2pa.Id;
            dstP2pa.IsInitialized = p2pa.IsInitialized;
            dstP2pa.ProtocolAdapterId = p2pa.ProtocolAdapterId;
            dstP2pa.ProtocolId = p2pa.ProtocolId;

            if (isDeepClone)
            {
                // A deep clone attaches fresh copies of the adapter and protocol, each only when
                // its id is positive and its reference is set.
                if (p2pa.ProtocolAdapterId > 0 && p2pa.ProtocolAdapter != null)
                {
                    dstP2pa.ProtocolAdapter = Clone(p2pa.ProtocolAdapter);
                }

                if (p2pa.ProtocolId > 0 && p2pa.Protocol != null)
                {
                    dstP2pa.Protocol = Clone(p2pa.Protocol);
                }
            }

            return dstP2pa;
        }

        // disables Auto Mapper

        private ProtocolInstance Clone(ProtocolInstance pi, bool isDeepClone, ProtocolInstance dstPi = null)
        {
            if (pi == null)
            {
                return null;
            }

            // Scalar fields only, unless isDeepClone is set. A deep clone passes the flag on, so
            // the link copy also carries copies of its adapter and protocol.
            dstPi = dstPi ?? new ProtocolInstance();
            dstPi.Address = pi.Address;
            dstPi.Id = pi.Id;
            dstPi.IsConnected = pi.IsConnected;
            dstPi.Name = pi.Name;
            dstPi.ProtocolToProtocolAdapterId = pi.ProtocolToProtocolAdapterId;
            dstPi.RegisterAPISettingsJson = pi.RegisterAPISettingsJson;

            if (isDeepClone)
            {
                if (pi.ProtocolToProtocolAdapterId.HasValue && pi.ProtocolToProtocolAdapter != null)
                {
                    dstPi.ProtocolToProtocolAdapter = Clone(pi.ProtocolToProtocolAdapter, isDeepClone);
                }
            }

            return dstPi;
        }

        // disables Auto Mapper

        private ProtocolDefinition Clone(ProtocolDefinition pd)
        {
            if (pd == null)
            {
                return null;
            }

            // Always a new object, with each field copied.
            return new ProtocolDefinition()
            {
                Id = pd.Id,
                InternalId = pd.InternalId,
                Name = pd.Name,
                ProtocolAdapterDef = pd.ProtocolAdapterDef,
                ProtocolProfile = pd.ProtocolProfile,
                RegisterAPISettingsJson = pd.RegisterAPISettingsJson,
                IsInitializedByDefault = pd.IsInitializedByDefault,
            };
        }

        private ProtocolAdapterInitializationStatus Clone(ProtocolAdapterInitializationStatus status)
        {
            // A status with no map is treated like a missing status and becomes null.
            if (status?.ProtocolsInitializedStatuses == null)
            {
                return null;
            }

            // A fresh map is filled entry by entry, so changes to the copy's map do not reach the
            // cache.
            var result = new ProtocolAdapterInitializationStatus(status.ProtocolAdapterId);
            foreach (var item in status.ProtocolsInitializedStatuses)
            {
                result.ProtocolsInitializedStatuses[item.Key] = item.Value;
            }

            return result;
        }

        private static ProtocolDefinition ReadProtocolActions(ProtocolDefinition def)
        {
            // A null profile is passed as an empty string, and a null result leaves actions null
            // through the ?. operator.
            var actions = ProfileRepresentation.Deserialize(def.ProtocolProfile ?? string.Empty)?.Actions;
            // Example: a profile whose actions include the key InitializeProtocol gives false, and
            // a profile without actions gives true. The definition passed in is changed and
            // returned, not copied.
            def.IsInitializedByDefault = actions == null || !actions.ContainsKey("InitializeProtocol"); // Sets if the Protocol is initialized by default [no InitializeProtocol action]
            return def;
        }

        public void SetProtocolAdapterStatusDisconnected(int protocolAdapterId)
        {
            locker.EnterWriteLock();
            try
            {
                // Cache only; an unknown id is ignored, and the adapter's links and instances are
                // not touched.
                if (!protocolAdapterById.TryGetValue(protocolAdapterId, out var pa))
                {
                    return;
                }

                pa.IsConnected = false;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Updates the protocol adapter version in the cache only (not in DB).
        /// </summary>
        /// <param name="protocolAdapterId">Id of the protocol adapter to update</param>
        /// <param name="version">Version to set</param>
        public void UpdateProtocolAdapterVersion(int protocolAdapterId, string version)
        {
            locker.EnterWriteLock();
            try
            {
                // Unknown ids are ignored.
                if (!protocolAdapterById.TryGetValue(protocolAdapterId, out var pa))
                {
                    return;
                }

                pa.Version = version;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        #endregion Private
    }
}
