/*
 * Declares the link records between protocols and protocol adapters. Each link holds an
 * initialized flag that is set on creation and can be changed later.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface IProtocolToProtocolAdapterDatabaseService
{
    List<ProtocolToProtocolAdapter> GetAllReadOnly(ApplicationDbContext context);
    Task RemoveProtocolToProtocolAdapter(ApplicationDbContext context, int protocolAdapterId, int protocolId);
    /// <summary>
    /// Takes protocolId before protocolAdapterId, which is the reverse of Remove and
    /// UpdateInitializedState, so the arguments must follow this order.
    /// </summary>
    Task<ProtocolToProtocolAdapter> AddProtocolToProtocolAdapter(ApplicationDbContext context, int protocolId, int protocolAdapterId, bool isInitialized);
    Task<bool> UpdateInitializedState(ApplicationDbContext context, int protocolAdapterId, int protocolId, bool isInitialized);
}
