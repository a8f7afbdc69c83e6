using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Protocol adapter records: connection state, name, version, cluster state, creation and
    /// deletion. Adapters are addressed by the int id in most members and by the string internal id
    /// in UpdateProtocolAdapterConnectionStateAsync.
    /// </summary>
    public interface IProtocolAdaptersDatabaseService
    {
        /// <summary>
        /// Gets all protocol adapters from db.
        /// </summary>
        List<ProtocolAdapter> GetAllReadOnly(ApplicationDbContext context);


        /// <summary>
        /// Updates protocol adapter.
        /// </summary>
        Task<ProtocolAdapter> UpdateProtocolAdapterAsync(ApplicationDbContext dbContext, ProtocolAdapter protocolAdapter);

        /// <summary>
        /// Updates connection state of protocol adapter.
        /// </summary>
        /// <param name="context">db context</param>
        /// <param name="internalId">Internal id of protocol adapter</param>
        /// <param name="isConnected">Whether to mark protocol adapter as connected</param>
        /// <param name="address">Updates address of protocol adapter</param>
        Task<ProtocolAdapter> UpdateProtocolAdapterConnectionStateAsync(ApplicationDbContext context, string internalId, bool isConnected, string address, string version, ComponentType? componentType);

        /// <summary>
        /// Updates name of the protocol adapter.
        /// </summary>
        /// <param name="context">db context</param>
        /// <param name="protocolAdapterId">Id of protocol adapter</param>
        /// <param name="name">Name to update</param>
        Task<(string name, string id)> UpdateProtocolAdapterName(ApplicationDbContext context, int protocolAdapterId, string name);

        /// <summary>
        /// Updates version of the protocol adapter.
        /// </summary>
        /// <param name="context">db context</param>
        /// <param name="protocolAdapterId">Id of protocol adapter</param>
        /// <param name="version">Version to update</param>
        Task UpdateProtocolAdapterVersionAsync(ApplicationDbContext context, int protocolAdapterId, string version);

        /// <summary>
        /// Stores the given ProtocolAdapterClusterState on the adapter identified by
        /// protocolAdapterId.
        /// </summary>
        Task UpdateProtocolAdapterClusterState(ApplicationDbContext context, int protocolAdapterId, ProtocolAdapterClusterState clusterState);

        /// <summary>
        /// Deletes the protocol adapter and all dependant entities.
        /// </summary>
        Task<ProtocolAdapter> DeleteProtocolAdapter(ApplicationDbContext context, int protocolAdapterOd, int? userId);


        /// <summary>
        /// Creates a new protocol adapter in db.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="protocolAdapter">The protocol adapter to create</param>
        Task<ProtocolAdapter> CreateProtocolAdaptersAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter);

        /// <summary>
        /// Make all PA state in db to be not connected. This method should only be executed on management server startup.
        /// </summary>
        void SetAllPAStatesDisconnected(ApplicationDbContext context);

        /// <summary>
        /// Set a specific protocol adapter connection state to disconnected in DB.
        /// </summary>
        Task SetPaStateDisconnectedAsync(ApplicationDbContext context, int protocolAdapterInternalId);

    }
}
