/*
 * Stores management-server cluster state through EF Core contexts from the factory: membership
 * rows, the boss lease, preferred weights, disabled-reason bit flags, health snapshots with
 * sub-components and certificates, and protocol adapter connection records. Boss election runs raw
 * T-SQL against ClusterManagementServerBoss. TrySetLockAsync claims or renews a lease and hands
 * its still-open context to a BossDbLock, while GetBossInfoAsync reads the current holder and maps
 * it to a cluster row. Every other public method opens its own context and disposes it before
 * returning. Registration, sync and removal return a fresh list of all management servers mapped
 * through BuildInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public class ClusterOrchestrationStorage : IClusterOrchestrationStorage
    {
        private const int DelayBetweenTransactionsSec = 10;
        /// <summary>
        /// Timeout applied to every raw ADO command built here: the lock batch, the disabled-flag
        /// updates and the boss lookup.
        /// </summary>
        private const int SqlCommandTimeoutSec = 30;

        /// <summary>
        /// Logger tagged with this class through reflection on the static initializer's declaring
        /// type.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IMsDbContextFactory msDbContextFactory;

        public ClusterOrchestrationStorage(IMsDbContextFactory msDbContextFactory)
        {
            this.msDbContextFactory = msDbContextFactory;
        }

        /// <summary>
        /// Returns a new context that this class does not track, so the caller owns it and must
        /// dispose it.
        /// </summary>
        public ApplicationDbContext GetContext()
        {
            return msDbContextFactory.CreateNewApplicationDbContext();
        }

        /// <summary>
        /// Returns the boss component and its active-lock flag from SQLHelper. If there is no boss
        /// id, or no ClusterManagementServers row matches it, the result is (null, false), even
        /// when the helper reported an active lock.
        /// </summary>
        public async Task<(ClusterComponentInfo, bool)> GetBossInfoAsync()
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            // The connection is opened explicitly because the helper runs a raw command on the
            // context's connection rather than through EF.
            await context.Database.Connection().OpenAsync().ConfigureAwait(false);
            var (bossId, hasActiveLock) =
                await SQLHelper.GetBossIdWithActiveLockAsync(context.Database.Connection(), SqlCommandTimeoutSec).ConfigureAwait(false);
            if (bossId != null)
            {
                var dbComponent = await context.ClusterManagementServers.FirstOrDefaultAsync(x => x.ComponentId == bossId)
                    .ConfigureAwait(false);
                if (dbComponent != null)
                {
                    return (BuildInfo(dbComponent), hasActiveLock);
                }
            }
            return (null, false);
        }

        /// <summary>
        /// Runs one batch that claims or renews the boss lease for info.ComponentId. The context is
        /// disposed only when an error occurs. Otherwise it is handed to the BossDbLock, so the
        /// open connection and any transaction left open by the batch outlive this method.
        /// </summary>
        public async Task<IBossDbLock> TrySetLockAsync(ClusterComponentInfo info)
        {
            DbContext context = null;
            var isLocked = false;
            try
            {
                context = msDbContextFactory.CreateNewApplicationDbContext();
                await context.Database.Connection().OpenAsync().ConfigureAwait(false);
                using (var cmd = context.Database.Connection().CreateCommand())
                {
                    // The batch reads the boss row with updlock, repeatableread and nowait, so a
                    // concurrent holder of that row lock raises an error at once instead of
                    // waiting. @WaitDelay is the number of seconds until ActiveUntil, with null
                    // treated as 0. For example, another id with 4 seconds left gives 4 > 0, the
                    // batch throws 51000, the catch rolls back, and IsLocked = 0 is read with
                    // nolock. An expired lease gives 0 or less, so the row is updated to this id
                    // with ActiveUntil = now + 10 s. On success the batch commits, starts a new
                    // transaction and re-reads the row with updlock, which keeps that row locked
                    // on this connection.
                    cmd.CommandText =
                        @"
                begin tran 
                begin try
                    declare @IsLocked bit = 0
	                declare @WaitDelay int
	                declare @CurrentComponentId nvarchar(128)

	                select @CurrentComponentId = ComponentId,
	                       @WaitDelay = ISNULL(DATEDIFF(ss, GETUTCDATE(), ActiveUntil), 0)
	                from ClusterManagementServerBoss with (updlock, repeatableread, nowait) 
	                where ComponentType = @ComponentType
   
                    if(@WaitDelay > 0 AND @CurrentComponentId is not NULL AND @CurrentComponentId <> @ComponentId)
		                throw 51000, 'already locked', 1

	                if (@CurrentComponentId is not NULL)
	                begin
	                   update ClusterManagementServerBoss with(nowait)
	                   set ComponentId = @ComponentId, ActiveUntil = DATEADD(second, @ActiveUntilLockSec, GETUTCDATE())
	                   where ComponentType = @ComponentType
	                end
	                else
	                begin
	                   insert into ClusterManagementServerBoss with(nowait)
	                   (ComponentType, 
                        ComponentId, 
                        ActiveUntil, 
                        LockCheck
                       ) 
	                   values (@ComponentType, @ComponentId,  DATEADD(second, @ActiveUntilLockSec, GETUTCDATE()), 0)
	                end

	                select @IsLocked = 1

                end try
                begin catch
	                rollback tran;
                end catch

                if(@IsLocked = 1)
                begin
	                commit tran;
	                begin tran;

	                select top(1) @IsLocked as IsLocked, 
                                  ComponentId as ComponentId, 
                                  ISNULL(DATEDIFF(ss, GETUTCDATE(), ActiveUntil), 0) as LockDelay
	                from ClusterManagementServerBoss with (updlock, repeatableread) 
	                where ComponentType = @ComponentType
                end
                else
                begin
	                select top(1) @IsLocked as IsLocked, 
                                  ComponentId as ComponentId, 
                                  ISNULL(DATEDIFF(ss, GETUTCDATE(), ActiveUntil), 0) as LockDelay
	                from ClusterManagementServerBoss with (nolock) 
	                where ComponentType = @ComponentType
                end
                ";
                    // Bounds the whole batch, including any wait inside it, to
                    // SqlCommandTimeoutSec.
                    cmd.CommandTimeout = SqlCommandTimeoutSec;
                    // The boss row is keyed by component type, and it is always the
                    // ManagementServer type here.
                    var typeParameter = new SqlParameter
                    {
                        ParameterName = "@ComponentType",
                        SqlDbType = SqlDbType.Int,
                        Direction = ParameterDirection.Input,
                        Value = (int) ComponentType.ManagementServer
                    };
                    cmd.Parameters.Add(typeParameter);
                    var idParameter = new SqlParameter
                    {
                        ParameterName = "@ComponentId",
                        SqlDbType = SqlDbType.NVarChar,
                        Direction = ParameterDirection.Input,
                        Value = info.ComponentId
                    };
                    cmd.Parameters.Add(idParameter);
                    // Lease duration in seconds, added to the UTC time on the server.
                    var uslParameter = new SqlParameter
                    {
                        ParameterName = "@ActiveUntilLockSec",
                        SqlDbType = SqlDbType.Int,
                        Direction = ParameterDirection.Input,
                        Value = DelayBetweenTransactionsSec
                    };
                    cmd.Parameters.Add(uslParameter);
                    using (SqlDataReader reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                    {
                        // Both branches of the batch end with a select of the boss row, so no rows
                        // means the table is empty or has a different shape. The throw below then
                        // goes through the catch, which logs it and disposes the context.
                        if (reader.HasRows)
                        {
                            await reader.ReadAsync().ConfigureAwait(false);
                            // Only the first row is read. The SQL bit column comes back as a .NET
                            // bool.
                            isLocked = (bool) reader["IsLocked"];
                        }
                        else
                        {
                            throw new Exception("Empty answer. Possible wrong database structure");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error getting cluster boss info from DB");

                // The context is still null if the factory itself threw.
                context?.Dispose();

                throw;
            }

            // The lock object gets the context whether or not the lease was won, so callers must
            // check the flag and release the object either way.
            return new BossDbLock(context, isLocked);
        }

        /// <summary>
        /// Loads every management-server row and maps it to the shared info shape.
        /// </summary>
        public async Task<List<ClusterComponentInfo>> GetClusterComponentInfosAsync()
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            var clusterInfos = await context.ClusterManagementServers.ToListAsync().ConfigureAwait(false);
            return clusterInfos.Select(BuildInfo).ToList();
        }

        /// <summary>
        /// Public wrapper that owns the context. dontCreateIfNotExists becomes onlyLoad, so an
        /// unknown id returns an empty list instead of inserting a row.
        /// </summary>
        public async Task<List<ClusterComponentInfo>> SyncManagementServersInfoAsync(string componentId, string version,
            string ip, int? port, ComponentClusterMode? mode, DateTimeOffset? maintenanceFinishTime,
            bool clearMaintenanceTime = false, bool dontCreateIfNotExists = false)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            return await SyncManagementServersInfoInternalAsync(context, componentId, version, ip, port, mode, maintenanceFinishTime, clearMaintenanceTime, dontCreateIfNotExists).ConfigureAwait(false);
        }

        /// <summary>
        /// Upserts the component by id and overwrites all its fields from info. It also deletes any
        /// other row registered at the same host and port. For example, a server that restarts
        /// under a new id at host:8080 replaces its old row instead of leaving a duplicate.
        /// </summary>
        public async Task<List<ClusterComponentInfo>> RegisterNewComponentAsync(ClusterComponentInfo info)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            var component =
                await context.ClusterManagementServers.FirstOrDefaultAsync(x => x.ComponentId == info.ComponentId)
                    .ConfigureAwait(false);
            if (component == null)
            {
                component = new ClusterManagementServer {ComponentId = info.ComponentId};
                context.ClusterManagementServers.Add(component);
            }

            // Matches on host and port while excluding the registering id, so the component's own
            // row is never removed.
            var itemsWithDuplicatedAddress = await context.ClusterManagementServers
                .Where(x => x.NetworkHost == info.Host && x.NetworkPort == info.Port &&
                            x.ComponentId != info.ComponentId)
                .ToListAsync().ConfigureAwait(false);
            if (itemsWithDuplicatedAddress.Any()) context.ClusterManagementServers.RemoveRange(itemsWithDuplicatedAddress);

            component.ComponentMode = info.ComponentMode;
            component.Disabled = false;
            // Clearing the reason bits together with Disabled keeps both fields in step with the
            // flag SQL, where Disabled is derived from whether any reason bit is set.
            component.DisabledReasons =  0;
            component.LastActivityTime = DateTime.UtcNow;
            // Registration ends any maintenance window recorded for this id.
            component.MaintenanceFinishTime = null;
            component.NetworkHost = info.Host;
            component.NetworkPort = info.Port;
            component.ProductVersion = info.Version;
            component.Weight = info.Weight;

            await context.SaveChangesAsync().ConfigureAwait(false);

            // AsNoTracking re-reads the table after the save, so the returned list shows what is
            // stored, including the removals.
            var clusterInfos = await context.ClusterManagementServers.AsNoTracking().ToListAsync().ConfigureAwait(false);
            return clusterInfos.Select(BuildInfo).ToList();
        }

        /// <summary>
        /// Writes this component's info into another database chosen by connection string, using
        /// the same sync logic. A null MaintenanceFinishTime sets clearMaintenanceTime, so an ended
        /// window is also cleared remotely and not left in place.
        /// </summary>
        public async Task UpsertManagementServerInfoToRemoteDbAsync(ClusterComponentInfo info, string connectionStringToRemoteDb)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContextForRemoteDb(connectionStringToRemoteDb, false);
            await SyncManagementServersInfoInternalAsync(context, info.ComponentId, info.Version, info.Host, info.Port, info.ComponentMode, info.MaintenanceFinishTime
                , !info.MaintenanceFinishTime.HasValue, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the row with the highest positive Weight, or null when every weight is zero or
        /// less.
        /// </summary>
        public async Task<ClusterComponentInfo> GetPreferableComponentAsync(ComponentType componentType)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            var res = await context.ClusterManagementServers.Where(x => x.Weight > 0).OrderByDescending(x => x.Weight)
                .FirstOrDefaultAsync().ConfigureAwait(false);
            return BuildInfo(res);
        }

        /// <summary>
        /// Deletes a component row. It throws if the id is unknown or if the stored mode is Boss,
        /// so the current boss cannot be removed this way.
        /// </summary>
        public async Task<List<ClusterComponentInfo>> RemoveNotActiveManagementServerAsync(string componentId)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            var item = await context.ClusterManagementServers.FirstOrDefaultAsync(x => x.ComponentId == componentId).ConfigureAwait(false);
            if (item == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundManagementServerInstance, $"Component {componentId} is not found");
            }

            if (item.ComponentMode == ComponentClusterMode.Boss)
            {
                throw new InvalidStateException(ErrorCode.MsClusterCannotRemoveBossInstance, $"Component {componentId} is a boss, can not delete it");
            }
            context.ClusterManagementServers.Remove(item);
            await context.SaveChangesAsync().ConfigureAwait(false);
            // Tracked query after the save, so the deleted row is no longer included.
            var clusterInfos = await context.ClusterManagementServers.ToListAsync().ConfigureAwait(false);
            return clusterInfos.Select(BuildInfo).ToList();
        }

        /// <summary>
        /// Makes exactly one component preferred: the given id gets Weight 1 and every other row
        /// gets 0, within one transaction. An unknown id leaves all weights at 0, and
        /// GetPreferableComponentAsync then returns null.
        /// </summary>
        public async Task DefinePreferredInstanceAsync(string componentId)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            using var transaction = context.BeginTransaction(true);
            var all = await context.ClusterManagementServers.ToListAsync().ConfigureAwait(false);
            foreach (var ms in all)
            {
                ms.Weight = ms.ComponentId == componentId ? 1 : 0;
            }
            await context.SaveChangesAsync().ConfigureAwait(false);
            transaction.Commit();
        }

        /// <summary>
        /// Replaces the stored health snapshot of one component with healthStatus in a single
        /// transaction. The top-level row is upserted, its certificates are merged by thumbprint,
        /// and its sub-component rows are matched by a composite key. Matches are updated, new
        /// entries are inserted and stored entries that were not reported are deleted.
        /// </summary>
        public async Task SaveHealthStateAsync(string componentId, HealthStatusInternalView healthStatus)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            using var transaction = context.BeginTransaction(true);
            // The includes load existing sub-states and certificates, so the merges below see the
            // rows already stored.
            var health = await AddIncludesForClusterComponentsHealthQuery(context.ClusterComponentsHealthState)
                .Where(x => x.ComponentId == componentId)
                .FirstOrDefaultAsync().ConfigureAwait(false);
            if (health == null)
            {
                health = new ClusterComponentHealthState {ComponentId = componentId};
                // The tracked instance returned by Add is used so that later changes to it are
                // saved.
                health = context.ClusterComponentsHealthState.Add(health).Entity;
            }

            HealthStatusViewToEntity(healthStatus, health);
            SaveCertificatesInfoFor(context, health, healthStatus.CertificateList, health.CertificateList);

            // A new row has null collections, and the dictionary below needs a list to enumerate.
            health.CertificateList ??= new List<ClusterComponentCertificateData>();
            health.SubComponentStates ??= new List<ClusterComponentHealthState>();
            var subComponentStates = healthStatus.SubComponentHealthStates ?? new List<HealthCheckState>();
            // The key is ComponentId-Name-Address, with null written as empty. For example, id
            // "x", no name and address "h:1" give "x--h:1". Two stored sub-states with the same
            // key would make ToDictionary throw.
            var allSubComponentStates = health.SubComponentStates
                .ToDictionary(k => $"{k.ComponentId}-{k.Name ?? ""}-{k.Address ?? ""}", v => v);
            foreach (var healthCheckState in subComponentStates)
            {
                var key = $"{healthCheckState.ComponentId}-{healthCheckState.Name ?? ""}-{healthCheckState.Address ?? ""}";
                // A matched entry is taken out of the dictionary, so only stale sub-states are
                // left in it when the loop ends.
                if (allSubComponentStates.TryGetValue(key, out var dstState))
                {
                    allSubComponentStates.Remove(key);
                }
                else
                {
                    // A new sub-state is linked to the parent through ParentComponentState and
                    // gets its ComponentId here. The other fields are copied below.
                    dstState = new ClusterComponentHealthState
                    {
                        ParentComponentState = health,
                        ComponentId = healthCheckState.ComponentId
                    };
                    context.ClusterComponentsHealthState.Add(dstState);
                }

                HealthCheckStateToEntity(healthCheckState, dstState);
                SaveCertificatesInfoFor(context, dstState, healthCheckState.CertificateList, dstState.CertificateList);
            }
            // Deletes sub-states that were not in this report, together with whatever EF cascades
            // from them.
            context.ClusterComponentsHealthState.RemoveRange(allSubComponentStates.Values);

            await context.SaveChangesAsync().ConfigureAwait(false);
            transaction.Commit();
        }

        /// <summary>
        /// Builds a per-server view from three no-tracking queries: server rows, health rows with
        /// includes, and protocol adapter connections grouped by server id. A server with no health
        /// row gets a null health view. A server with no adapters gets a null list.
        /// </summary>
        public async Task<Dictionary<string, ClusterMsHealthInfo>> GetHealthInfoForMSsAsync()
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            var allMss = await context.ClusterManagementServers.AsNoTracking().ToListAsync().ConfigureAwait(false);
            var allMsIds = allMss.Select(x => x.ComponentId).ToList();
            // ToDictionaryAsync throws if two health rows share a ComponentId, because each id
            // becomes one dictionary key.
            var allHealths = await AddIncludesForClusterComponentsHealthQuery(
                context.ClusterComponentsHealthState.AsNoTracking()).Where(x => allMsIds.Contains(x.ComponentId))
                .ToDictionaryAsync(k => k.ComponentId, v => v).ConfigureAwait(false);

            var allPAsHealth = await context.ClusterManagementServerConnectedPas.AsNoTracking()
                .Where(x => allMsIds.Contains(x.ManagementServerComponentId))
                .GroupBy(x => x.ManagementServerComponentId)
                .ToDictionaryAsync(k => k.Key, v => v.ToList()).ConfigureAwait(false);

            var res = new Dictionary<string, ClusterMsHealthInfo>();
            foreach (var ms in allMss)
            {
                // TryGetValue leaves health null when it finds nothing, and
                // EntityToHealthStatusView turns that into null.
                allHealths.TryGetValue(ms.ComponentId, out var health);

                var healthStatus = EntityToHealthStatusView(health);
                allPAsHealth.TryGetValue(ms.ComponentId, out var connectedPas);
                var value = new ClusterMsHealthInfo(
                    BuildInfo(ms),
                    healthStatus,
                    connectedPas);
                res.Add(ms.ComponentId, value);
            }

            return res;
        }

        /// <summary>
        /// Deletes every adapter connection record owned by the given management server.
        /// </summary>
        public async Task CleanProtocolAdapterConnectionStatesAsync(string msComponentId)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            var items = await context.ClusterManagementServerConnectedPas
                .Where(x => x.ManagementServerComponentId == msComponentId).ToListAsync().ConfigureAwait(false);
            context.ClusterManagementServerConnectedPas.RemoveRange(items);
            await context.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps one record per server and adapter pair. A connect creates the record if needed and
        /// updates its type. A disconnect deletes the record if present. A disconnect for an
        /// unknown pair saves nothing and is not an error.
        /// </summary>
        public async Task RegisterProtocolAdapterConnectionStateChangedAsync(string msComponentId, string paComponentId, ComponentType type, bool isConnected)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();

            var item = await context.ClusterManagementServerConnectedPas.FirstOrDefaultAsync(x =>
                x.ManagementServerComponentId == msComponentId && x.ConnectedPaComponentId == paComponentId).
                ConfigureAwait(false);
            if (isConnected)
            {
                if (item == null)
                {
                    item = new ClusterManagementServerConnectedPa
                    {
                        ManagementServerComponentId = msComponentId,
                        ConnectedPaComponentId = paComponentId,
                    };
                    context.ClusterManagementServerConnectedPas.Add(item);
                }

                item.PaComponentType = type;
            }
            else if (item != null)
            {
                context.ClusterManagementServerConnectedPas.Remove(item);
            }
            await context.SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task<List<ClusterManagementServerConnectedPa>> ConnectedProtocolAdaptersAsync(string componentId)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            var items = await context.ClusterManagementServerConnectedPas
                .AsNoTracking()
                .Where(x => x.ManagementServerComponentId == componentId)
                .ToListAsync().ConfigureAwait(false);
            return items;
        }

        /// <summary>
        /// Returns null when no row matches, through BuildInfo's null check.
        /// </summary>
        public async Task<ClusterComponentInfo> GetComponentInfoAsync(string componentId)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();

            var res = await context.ClusterManagementServers.FirstOrDefaultAsync(x => x.ComponentId == componentId).ConfigureAwait(false);
            return BuildInfo(res);
        }

        /// <summary>
        /// Overwrites Disabled and the whole reason bit set. An unknown id is ignored without
        /// error. Unlike the flag methods, the two values are not derived from each other here.
        /// </summary>
        public async Task UpdateDisabledComponentInfoAsync(string componentId, bool isDisabled, ComponentClustersDisabledReason disabledReasons)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            var item = await context.ClusterManagementServers.FirstOrDefaultAsync(x => x.ComponentId == componentId).ConfigureAwait(false);
            if (item == null)
            {
                return;
            }

            item.Disabled = isDisabled;
            item.DisabledReasons = disabledReasons;
            await context.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds reason bits with a single SQL update, so concurrent callers setting different bits
        /// do not overwrite each other. The connection is opened first because the command runs on
        /// it directly.
        /// </summary>
        public async Task SetDisabledReasonFlagsAsync(string componentId,
            ComponentClustersDisabledReason reasonsBitSet)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            await context.Database.Connection().OpenAsync().ConfigureAwait(false);
            await SetDisabledReasonFlagsInternalAsync(context, componentId, reasonsBitSet).ConfigureAwait(false);
        }

        [TestSqlCall("$dbContextMainDb", "", default(ComponentClustersDisabledReason))]
        private static async Task SetDisabledReasonFlagsInternalAsync(ApplicationDbContext context, string componentId,
            ComponentClustersDisabledReason reasonsBitSet)
        {
            // In SQL Server, every right-hand side in an UPDATE sees the pre-update values, so
            // Disabled is computed from the same OR as the new mask. For example, 0b0010 with
            // 0b0100 set becomes 0b0110 and Disabled = 1.
            var cmdText = @"
              update ClusterManagementServers 
              set DisabledReasons = DisabledReasons | @ReasonsBitSet, 
                  Disabled = Convert(bit, DisabledReasons | @ReasonsBitSet) 
              where ComponentId = @ComponentId";

            await MakeDisabledReasonsOperationAsync(context, cmdText, componentId, reasonsBitSet)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Removes reason bits in place. The component counts as enabled again only when no bits
        /// remain.
        /// </summary>
        public async Task ClearDisabledReasonFlagsAsync(string componentId,
            ComponentClustersDisabledReason reasonsBitSet)
        {
            using var context = msDbContextFactory.CreateNewApplicationDbContext();
            await context.Database.Connection().OpenAsync().ConfigureAwait(false);
            await ClearDisabledReasonFlagsInternalAsync(context, componentId, reasonsBitSet).ConfigureAwait(false);
        }

        [TestSqlCall("$dbContextMainDb", "", default(ComponentClustersDisabledReason))]
        private static async Task ClearDisabledReasonFlagsInternalAsync(ApplicationDbContext context, string componentId,
            ComponentClustersDisabledReason reasonsBitSet)
        {
            // AND NOT clears only the given bits. For example, 0b0110 with 0b0010 cleared becomes
            // 0b0100 and Disabled stays 1. Clearing 0b0100 as well gives 0 and Disabled = 0.
            var cmdText = @"
              update ClusterManagementServers 
              set DisabledReasons = DisabledReasons & ~ @ReasonsBitSet, 
                  Disabled = Convert(bit, DisabledReasons & ~ @ReasonsBitSet) 
              where ComponentId = @ComponentId";

            await MakeDisabledReasonsOperationAsync(context, cmdText, componentId, reasonsBitSet).
                ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a flag update on the context's connection, which the caller must already have
        /// opened. The flags are sent as BigInt. An unknown ComponentId updates no rows and raises
        /// no error.
        /// </summary>
        private static async Task MakeDisabledReasonsOperationAsync(ApplicationDbContext context, string query,
            string componentId, ComponentClustersDisabledReason reasonsBitSet)
        {
            using var cmd = context.Database.Connection().CreateCommand();
            cmd.CommandText = query;
            cmd.CommandTimeout = SqlCommandTimeoutSec;
            var reasonsParameter = new SqlParameter
            {
                ParameterName = "@ReasonsBitSet",
                SqlDbType = SqlDbType.BigInt,
                Direction = ParameterDirection.Input,
                Value = (long) reasonsBitSet
            };
            cmd.Parameters.Add(reasonsParameter);
            var idParameter = new SqlParameter
            {
                ParameterName = "@ComponentId",
                SqlDbType = SqlDbType.NVarChar,
                Direction = ParameterDirection.Input,
                Value = componentId
            };
            cmd.Parameters.Add(idParameter);

            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Maps a stored row to the shared info shape and returns null for null input. The type is
        /// always ManagementServer, because only that table is read.
        /// </summary>
        private static ClusterComponentInfo BuildInfo(ClusterManagementServer info)
        {
            if (info == null)
            {
                return null;
            }
            return new ClusterComponentInfo
            {
                ComponentId = info.ComponentId,
                ComponentType = ComponentType.ManagementServer,
                ComponentMode = info.ComponentMode,
                Host = info.NetworkHost,
                Port = info.NetworkPort,
                Weight = info.Weight,
                Disabled = info.Disabled,
                ClustersDisabledReasons = info.DisabledReasons,
                Version = info.ProductVersion,
                MaintenanceFinishTime = info.MaintenanceFinishTime,
                LastActivityTime = info.LastActivityTime
            };
        }
        /// <summary>
        /// Copies the reported fields of a sub-component into its row. ComponentId and the parent
        /// link are set by the caller, and certificates are merged separately.
        /// </summary>
        private void HealthCheckStateToEntity(HealthCheckState src, ClusterComponentHealthState dst)
        {
            dst.ComponentType = src.ComponentType;
            dst.Address = src.Address;
            dst.ErrorMessage = src.ErrorMessage;
            dst.MemoryUsageInMb = src.MemoryUsageInMb;
            dst.Name = src.Name;
            dst.Status = src.Status;
            dst.Timestamp = src.Timestamp;
            dst.Disabled = src.Disabled;
        }

        /// <summary>
        /// Same field copy as above, for the top-level report.
        /// </summary>
        private void HealthStatusViewToEntity(HealthStatusInternalView src, ClusterComponentHealthState dst)
        {
            dst.ComponentType = src.ComponentType;
            dst.Address = src.Address;
            dst.ErrorMessage = src.ErrorMessage;
            dst.MemoryUsageInMb = src.MemoryUsageInMb;
            dst.Name = src.Name;
            dst.Status = src.Status;
            dst.Timestamp = src.Timestamp;
            dst.Disabled = src.Disabled;
        }

        /// <summary>
        /// Rebuilds the view from a stored row with one level of sub-components and their
        /// certificates. Null collections stay null in the view rather than becoming empty lists.
        /// </summary>
        private HealthStatusInternalView EntityToHealthStatusView(ClusterComponentHealthState src)
        {
            if (src == null)
            {
                return null;
            }
            var res = new HealthStatusInternalView
            {
                ComponentId = src.ComponentId,
                ComponentType = src.ComponentType,
                Address = src.Address,
                ErrorMessage = src.ErrorMessage,
                MemoryUsageInMb = src.MemoryUsageInMb,
                Name = src.Name,
                Status = src.Status,
                Timestamp = src.Timestamp,
                Disabled = src.Disabled
            };

            if (src.SubComponentStates != null)
            {
                res.SubComponentHealthStates = new List<HealthCheckState>();
                foreach (var sub in src.SubComponentStates)
                {
                    var subRes = new HealthCheckState
                    {
                        ComponentId = sub.ComponentId,
                        ComponentType = sub.ComponentType,
                        Address = sub.Address,
                        ErrorMessage = sub.ErrorMessage,
                        MemoryUsageInMb = sub.MemoryUsageInMb,
                        Name = sub.Name,
                        Status = sub.Status,
                        Timestamp = sub.Timestamp,
                        Disabled = sub.Disabled
                    };
                    if (sub.CertificateList != null)
                    {
                        subRes.CertificateList = sub.CertificateList.Select(x => new CertificateData(x.Thumbprint, x.ComponentConnectedTo, x.ExpiryDate,
                            x.CertificateType, x.Protocol, x.ComponentConnectedFrom, x.Port)).ToList();
                    }

                    res.SubComponentHealthStates.Add(subRes);
                }
            }

            if (src.CertificateList != null)
            {
                res.CertificateList = src.CertificateList.Select(x =>
                    new CertificateData(x.Thumbprint, x.ComponentConnectedTo, x.ExpiryDate,
                        x.CertificateType, x.Protocol, x.ComponentConnectedFrom, x.Port)).ToList();
            }

            return res;
        }

        /// <summary>
        /// Makes the certificate rows of parent match newCertificates by thumbprint. The first
        /// stored row for a thumbprint is reused and any extra rows with that thumbprint are
        /// deleted. Unseen thumbprints get new rows, and stored thumbprints not reported are
        /// deleted. A null list therefore deletes all of parent's certificates.
        /// </summary>
        private void SaveCertificatesInfoFor(ApplicationDbContext context, ClusterComponentHealthState parent,
            List<CertificateData> newCertificates, List<ClusterComponentCertificateData> oldCertificates)
        {
            var oldCertsDict = (oldCertificates ?? new List<ClusterComponentCertificateData>()).GroupBy(x => x.Thumbprint)
                .ToDictionary(k => k.Key, v => v.ToList());
            foreach (var newCert in newCertificates ?? new List<CertificateData>())
            {
                // Entries without a thumbprint cannot be matched or keyed, so they are skipped.
                if (newCert == null || newCert.Thumbprint == null) continue;
                ClusterComponentCertificateData cert;
                if (oldCertsDict.TryGetValue(newCert.Thumbprint, out var certs) && certs != null && certs.Any())
                {
                    cert = certs.First();
                    // Removing the key marks the thumbprint as seen, so the cleanup at the end
                    // leaves it alone.
                    oldCertsDict.Remove(newCert.Thumbprint);
                    if (certs.Count > 1)
                    {
                        context.ClusterComponentsHealthCertificatesData.RemoveRange(certs.Skip(1));
                    }
                }
                else
                {
                    cert = new ClusterComponentCertificateData
                    {
                        Thumbprint = newCert.Thumbprint
                    };
                    context.ClusterComponentsHealthCertificatesData.Add(cert);
                }

                // Reattaches the certificate to this state, which also sets the parent on newly
                // created rows.
                cert.ComponentState = parent;
                cert.CertificateName = newCert.CertificateName;
                cert.CertificateType = newCert.CertificateType;
                cert.ComponentConnectedFrom = newCert.ComponentConnectedFrom;
                cert.ComponentConnectedTo = newCert.ComponentConnectedTo;
                cert.ExpiryDate = newCert.ExpiryDate;
                cert.Port = newCert.Port;
                cert.Protocol = newCert.Protocol;
            }

            // Whatever is still in the dictionary was stored but not reported this time.
            if (oldCertsDict.Any())
            {
                context.ClusterComponentsHealthCertificatesData.RemoveRange(oldCertsDict.Values.SelectMany(x => x));
            }
        }

        /// <summary>
        /// Eager-loads the parent, the sub-states with their certificates, and the state's own
        /// certificates.
        /// </summary>
        private IQueryable<ClusterComponentHealthState> AddIncludesForClusterComponentsHealthQuery(
            IQueryable<ClusterComponentHealthState> query)
        {
            return query.Include(x => x.ParentComponentState)
                .Include(x => x.SubComponentStates)
                .Include(x => x.SubComponentStates)
                .ThenInclude(y => y.CertificateList)
                .Include(x=>x.CertificateList);
        }

        /// <summary>
        /// Loads or creates the row for componentId and overwrites only the fields passed as
        /// non-null that differ. It always stamps LastActivityTime and saves. isChanged only
        /// controls the debug log. With onlyLoad and no existing row, nothing is written and an
        /// empty list is returned.
        /// </summary>
        private async Task<List<ClusterComponentInfo>> SyncManagementServersInfoInternalAsync(ApplicationDbContext context,
            string componentId, string version, string ip, int? port,
            ComponentClusterMode? mode, DateTimeOffset? maintenanceFinishTime,
            bool clearMaintenanceTime = false, bool onlyLoad = false)
        {
            var clusterInfo = await context.ClusterManagementServers.FirstOrDefaultAsync(x => x.ComponentId == componentId)
                .ConfigureAwait(false);
            if (clusterInfo == null)
            {
                if (onlyLoad)
                {
                    return new List<ClusterComponentInfo>();
                }

                clusterInfo = new ClusterManagementServer {ComponentId = componentId};
                context.ClusterManagementServers.Add(clusterInfo);
            }

            var isChanged = false;
            if (ip != null && clusterInfo.NetworkHost != ip)
            {
                isChanged = true;
                clusterInfo.NetworkHost = ip;
            }

            if (port != null && clusterInfo.NetworkPort != port.Value)
            {
                isChanged = true;
                clusterInfo.NetworkPort = port.Value;
            }

            if (mode != null && clusterInfo.ComponentMode != mode.Value)
            {
                isChanged = true;
                clusterInfo.ComponentMode = mode.Value;
            }

            if (version != null && clusterInfo.ProductVersion != version)
            {
                isChanged = true;
                clusterInfo.ProductVersion = version;
            }

            // Sets a new maintenance end only when one is given and differs from the stored one.
            if (maintenanceFinishTime != null && clusterInfo.MaintenanceFinishTime != maintenanceFinishTime.Value)
            {
                isChanged = true;
                clusterInfo.MaintenanceFinishTime = maintenanceFinishTime;
            }

            // This runs after the set above, so when both a time and clearMaintenanceTime are
            // given, the field ends up null.
            if (clearMaintenanceTime && clusterInfo.MaintenanceFinishTime != null)
            {
                isChanged = true;
                clusterInfo.MaintenanceFinishTime = null;
            }

            // A heartbeat written on every call, so the save below always has a change even when
            // no field was updated.
            clusterInfo.LastActivityTime = DateTime.UtcNow;

            if (isChanged)
            {
                Log.Debug($"Change config for {{ComponentId}}, updated state: {{ClusterManagementServer}}", componentId,
                    clusterInfo);
            }

            await context.SaveChangesAsync().ConfigureAwait(false);

            // Keeps a single boss: once this id is saved as Boss, every other row still in Boss
            // mode is demoted to Standby and logged.
            if (mode == ComponentClusterMode.Boss)
            {
                var bosses = await context.ClusterManagementServers.ToListAsync().ConfigureAwait(false);
                foreach (var mss in bosses)
                {
                    if (mss.ComponentMode == ComponentClusterMode.Boss && mss.ComponentId != componentId)
                    {
                        mss.ComponentMode = ComponentClusterMode.Standby;
                        Log.Warning($"Remove a boss mode from {{ComponentComponentId}} because a new boss is {{ComponentId}}", mss.ComponentId, componentId);
                    }
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            // No-tracking re-read, so the returned list reflects the stored state after both
            // saves.
            var clusterInfos = await context.ClusterManagementServers.AsNoTracking().ToListAsync().ConfigureAwait(false);
            return clusterInfos.Select(BuildInfo).ToList();
        }
    }
}
