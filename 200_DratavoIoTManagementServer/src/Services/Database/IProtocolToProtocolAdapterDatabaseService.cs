using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Association rows between protocols and protocol adapters, carrying an initialized flag. Each
    /// association is addressed by the pair of adapter id and protocol id.
    /// </summary>
    public interface IProtocolToProtocolAdapterDatabaseService
    {
        /// <summary>
        /// Gets all protocol-to-protocol adapters association from db.
        /// </summary>
        List<ProtocolToProtocolAdapter> GetAllReadOnly(ApplicationDbContext context);

        /// <summary>
        /// Removes and existing protocol adapter to protocol association in db
        /// </summary>
        Task RemoveProtocolToProtocolAdapter(ApplicationDbContext context, int protocolAdapterId, int protocolId);


        /// <summary>
        /// Create a new association between protocol and protocol adapter.
        /// </summary>
        Task<ProtocolToProtocolAdapter> AddProtocolToProtocolAdapter(ApplicationDbContext context, int protocolId, int protocolAdapterId, bool isInitialized);

        /// <summary>
        /// Update the protocol adapter initialized state
        /// </summary>
        Task<bool> UpdateInitializedState(ApplicationDbContext context, int protocolAdapterId, int protocolId, bool isInitialized);
    }
}
