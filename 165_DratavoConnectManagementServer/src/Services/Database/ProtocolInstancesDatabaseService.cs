using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    ///     Service for database operations related to Protocol Instances.
    /// </summary>
    public class ProtocolInstancesDatabaseService: IProtocolInstancesDatabaseService
    {
        #region Variables
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Serializes delete operations inside this service instance only; the lock is per
        /// instance, so a second service instance does not wait on it.
        /// </summary>
        private readonly SemaphoreSlim Locker = new SemaphoreSlim(1,1);

        /// <summary>
        /// cache manager instance
        /// </summary>
        public ICacheManager CacheManager;
        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor for a <see cref="ProtocolInstancesDatabaseService" />
        /// </summary>
        /// <param name="cacheManager"> The singelton cachemanager refrence </param>
        public ProtocolInstancesDatabaseService(ICacheManager cacheManager)
        {
            // The cache manager is stored as given and used only when deleting, to clear device
            // links before the row is removed.
            CacheManager = cacheManager;
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Get all protocol instances readonly from the database context.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <returns>List of all protocol instances.</returns>
        public List<ProtocolInstance> GetAllReadOnly(ApplicationDbContext context)
        {
            // Rows are not tracked, so edits to the returned entities are never saved through this
            // context; the adapter mapping is loaded with them.
            return context.ProtocolInstances.AsNoTracking().Include(x => x.ProtocolToProtocolAdapter).ToList();
        }

        /// <summary>
        ///     Connect a protocol instance to the adapter service by specifying the protocol instance ID.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="protocolInstanceId">The protocol instance ID.</param>
        public async Task<bool> ConnectProtocolInstance(ApplicationDbContext context, int protocolInstanceId)
        {
            var protocolInstance = await context.ProtocolInstances.FirstOrDefaultAsync(x => x.Id == protocolInstanceId)
                .ConfigureAwait(false);

            if (protocolInstance == null)
            {
                Log.Error("Failed to connect protocol instance: Protocol instance is missing");
                return false;
            }

            // An instance that is already connected yields false, the same result as a missing
            // one, so callers cannot tell the two apart.
            if (protocolInstance.IsConnected)
            {
                return false;
            }

            // Connecting requires stored registration settings; whitespace counts as missing, and
            // the instance stays disconnected.
            if (string.IsNullOrWhiteSpace(protocolInstance.RegisterAPISettingsJson))
            {
                Log.Error("Failed to connect protocol instance with address {ProtocolInstanceAddress}: Registration credentials are missing", protocolInstance.Address);
                return false;
            }

            protocolInstance.IsConnected = true;

            await context.SaveChangesAsync().ConfigureAwait(false);

            return true;
        }

        /// <summary>
        ///     Creates or updates the given <paramref name="address"/> provisions the database context with these configurations 
        ///     to that protocol instances.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="address">Address of protocol instance (commonly MAC Address).</param>
        /// <param name="protocolId">The protocol Id.</param>
        /// <param name="protocolAdapterId">The protocol adapter Id.</param>
        /// <param name="registerApiSettingsJsonSecured">The secured (encrypted) register API settings.</param>
        /// <param name="createAsConnected">Callers can set a protocol instance to created, so no subsequent connect request from device is required.</param>
        /// <returns>The created or updated protocol instance.</returns>
        public async Task<ProtocolInstance> CreateOrUpdateProtocolInstanceAsync(ApplicationDbContext context,
            string address,
            int protocolId,
            int protocolAdapterId,
            string registerApiSettingsJsonSecured,
            bool createAsConnected= true)
        {
            var protocolToProtocolAdapter = await context.ProtocolToProtocolAdapters.FirstOrDefaultAsync(x =>
                    x.ProtocolId == protocolId && x.ProtocolAdapterId == protocolAdapterId)
                .ConfigureAwait(false);

            if (protocolToProtocolAdapter == null)
            {
                Log.Error("Failed to create or update protocol instance with address {Address}: Protocol to protocol adapter is missing", address);
                return null;
            }

            // Matches by address under this protocol-to-adapter mapping, or an instance with no
            // mapping yet, which is then claimed by this mapping. The same address under another
            // mapping gets a new row.
            var protocolInstance = await context.ProtocolInstances.FirstOrDefaultAsync(c => c.Address.Equals(address) && (c.ProtocolToProtocolAdapterId == protocolToProtocolAdapter.Id || c.ProtocolToProtocolAdapterId == null))
                .ConfigureAwait(false);

            // An existing instance keeps its name and connection state; only the mapping and the
            // settings are replaced.
            if (protocolInstance != null)
            {
                protocolInstance.ProtocolToProtocolAdapterId = protocolToProtocolAdapter.Id;
                protocolInstance.RegisterAPISettingsJson = registerApiSettingsJsonSecured;

                await context.SaveChangesAsync().ConfigureAwait(false);
            }
            else
            {
                // A new instance starts with its address as its name and is connected unless the
                // caller passes false.
                protocolInstance = new ProtocolInstance
                {
                    Name = address,
                    Address = address,
                    ProtocolToProtocolAdapterId = protocolToProtocolAdapter.Id,
                    RegisterAPISettingsJson = registerApiSettingsJsonSecured,
                    IsConnected = createAsConnected
                };

                protocolInstance = context.ProtocolInstances.Add(protocolInstance).Entity;

                await context.SaveChangesAsync().ConfigureAwait(false);
            }

            // Must fetch the protocol instance again, to ensure that all linked entities are available.
            return await context.ProtocolInstances
                .AsNoTracking()
                .Include(x => x.ProtocolToProtocolAdapter)
                .FirstOrDefaultAsync(x => x.Id == protocolInstance.Id)
                .ConfigureAwait(false);
        }

        /// <summary>
        ///     Update the protocol instance name by specifying the protocol instance Id.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="protocolInstanceId">Protocol instance Id.</param>
        /// <param name="name">New protocol instance name.</param>
        public async Task<(string, string)> UpdateProtocolInstanceName(ApplicationDbContext context,
            int protocolInstanceId,
            string name)
        {
            var protocolInstance = await context.ProtocolInstances.FirstOrDefaultAsync(x => x.Id == protocolInstanceId)
                .ConfigureAwait(false);

            if (protocolInstance == null)
            {
                return (null,null);
            }

            var oldName= protocolInstance.Name;
            protocolInstance.Name = name;

            await context.SaveChangesAsync().ConfigureAwait(false);
            return (name, oldName);
        }

        /// <summary>
        ///     Update the protocol instance register API settings.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="protocolInstanceIdsToUpdatedJson">Protocol instance Ids mapped to their updated encrypted register API settings Json.</param>
        /// <returns>The protocol instances affected by this update.</returns>
        public async Task<IList<ProtocolInstance>> UpdateProtocolInstanceRegisterApiSettingsJsonAsync(ApplicationDbContext context,
            Dictionary<int, string> protocolInstanceIdsToUpdatedJson)
        {
            // Ids in the dictionary with no matching row are skipped silently; an empty dictionary
            // saves nothing and returns an empty list.
            var protocolInstances = await context.ProtocolInstances.Where(pi => protocolInstanceIdsToUpdatedJson.ContainsKey(pi.Id)).ToListAsync()
                .ConfigureAwait(false);
            // The lookup cannot miss, because only rows whose id is a key in the dictionary were
            // loaded.
            protocolInstances.ForEach(pi => pi.RegisterAPISettingsJson = protocolInstanceIdsToUpdatedJson[pi.Id]);

            await context.SaveChangesAsync().ConfigureAwait(false);

            return protocolInstances;
        }

        /// <summary>
        ///     Disconnect a protocol instance from the adapter service by specifying the address and protocol adapter Internal Id.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="address"> The MAC address associated with the protocol instance to be disconnected.</param>
        /// <param name="protocolAdapterInternalId">The protocol adapter Internal Id.</param>        
        public async Task<bool> DisconnectProtocolInstance(ApplicationDbContext context, string address, string protocolAdapterInternalId)
        {
            Log.Debug("Disconnecting protocol instance with address {Address} and protocol adapter ID {ProtocolAdapterInternalId}", address,
                protocolAdapterInternalId);
            // This flag makes the filter accept only connected instances; an instance that is
            // already disconnected is not found, and the method returns false.
            var mustBeConnected = true;
            // The instance must be reached through its mapping to an adapter with this internal
            // id, so an instance with no mapping is never matched.
            var protocolInstance = await context.ProtocolInstances.FirstOrDefaultAsync(c => c.Address == address &&
                             c.ProtocolToProtocolAdapter != null && c.ProtocolToProtocolAdapter.ProtocolAdapter != null
                             && c.ProtocolToProtocolAdapter.ProtocolAdapter.InternalId == protocolAdapterInternalId &&
                             (c.IsConnected || c.IsConnected==mustBeConnected))
                .ConfigureAwait(false);

            return await DisconnectProtocolInstanceInternal(context, protocolInstance).ConfigureAwait(false);
        }
        
        /// <summary>
        ///         Delete protocol instance by Id.
        /// </summary>
        /// <param name="context"> The database context.</param>
        /// <param name="protocolInstanceId"> The protocol instance Id.</param>
        /// <param name="userId"> The userId of which performed delete to track who is trggered delete protocol instance action.</param>
        public async Task DeleteProtocolInstanceAsync(ApplicationDbContext context, int protocolInstanceId,int? userId)
        {
            Log.Debug("Deleting protocol instance with Id {ProtocolInstanceId}", protocolInstanceId);
            var protocolInstance = await context.ProtocolInstances.FirstOrDefaultAsync(c => c.Id == protocolInstanceId)
                .ConfigureAwait(false);

            if (protocolInstance == null)
            {
                Log.Error("Failed to delete Protocol instance with Id {ProtocolInstanceId}. Protocol instance not found.",
                    protocolInstanceId);
                return;
            }

            //Take cache manager instance
            var cachedmanager= CacheManager.GetCacheManagerDevice();

            // Taken after the lookup, so a missing instance returns without waiting on the lock.
            await Locker.WaitAsync().ConfigureAwait(false);
            try
            {
                // Every cached device linked to this instance has its link cleared and is marked
                // with the deleting user.
                var devids = cachedmanager.GetAllDeviceIds();
                foreach (var id in devids)
                {
                    var piid = cachedmanager.GetProtocolInstanceId(id);

                    //If the device protocol is match to delelting protocol, the device protocol properties will be set to null.
                    if (piid == protocolInstanceId)
                    {
                        cachedmanager.UpdateDeviceState(id ,null,new SyntheticDTO
                        {
                            ProtocolInstanceId = null,
                        },userId);
                    }
                }

                //Sync dirty data in cacheManager to Db
                await CacheManager.SyncToDBNowBlockingAsync();

                // Removal follows the cache sync; if the sync throws, the instance stays and the
                // lock is still released.
                context.ProtocolInstances.Remove(protocolInstance);

                await context.SaveChangesAsync();

            }
            finally
            {
                //Release thread locker again for continue to process another sync operation.
                Locker.Release();
            }
        }

        /// <summary>
        ///     Disconnect a protocol instance from the adapter service by specifying the protocol instance Id.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="protocolInstanceId">The protocol instance Id</param>
        /// <returns></returns>
        public async Task<bool> DisconnectProtocolInstance(ApplicationDbContext context, int protocolInstanceId)
        {
            var protocolInstance = await context.ProtocolInstances.FirstOrDefaultAsync(c => c.Id == protocolInstanceId)
                .ConfigureAwait(false);
            return await DisconnectProtocolInstanceInternal(context, protocolInstance).ConfigureAwait(false);
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Disconnect the given protocol instance from the adapter service.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="protocolInstance">The protocol instance to disconnect.</param>
        private async Task<bool> DisconnectProtocolInstanceInternal(ApplicationDbContext context, ProtocolInstance protocolInstance)
        {
            if (protocolInstance == null)
            {
                return false;
            }

            // Disconnecting also drops the registration settings, so connecting again first needs
            // new settings from a create or update call.
            protocolInstance.IsConnected = false;
            protocolInstance.RegisterAPISettingsJson = null;


            await context.SaveChangesAsync().ConfigureAwait(false);

            return true;
        }
        #endregion
    }
}
