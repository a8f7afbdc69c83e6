using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Every member works on the caller's context; async members need it to stay open until their task
/// finishes.
/// </summary>
public interface IProtocolAdaptersDatabaseService
{
    /// <summary>
    /// Gets all readonly protocol adapters
    /// </summary>
    List<ProtocolAdapter> GetAllReadOnly(ApplicationDbContext context);

    /// <summary>
    /// Updates a protocol adapter
    /// </summary>
    Task<ProtocolAdapter> UpdateProtocolAdapterAsync(ApplicationDbContext dbContext, ProtocolAdapter protocolAdapter);

    /// <summary>
    /// Updates a protocol adapter and sets the IsConnected property, returns the updated protocol adapter
    /// </summary>
    Task<ProtocolAdapter> UpdateProtocolAdapterConnectionStateAsync(ApplicationDbContext context, string internalId, bool isConnected, string address, string version, ComponentType? componentType, ProtocolAdapterPurpose? purpose);

    /// <summary>
    /// Sets the protocol adapter name
    /// </summary>
    Task<(string? NewName, string? OldName)> UpdateProtocolAdapterName(ApplicationDbContext context, int protocolAdapterId, string name);

    /// <summary>
    /// Updates protocol adapter cluster state.
    /// </summary>
    Task UpdateProtocolAdapterClusterState(ApplicationDbContext context, int protocolAdapterId, ProtocolAdapterClusterState clusterState);

    /// <summary>
    /// Updates a protocol adapter version.
    /// </summary>
    Task UpdateProtocolAdapterVersionAsync(ApplicationDbContext context, int protocolAdapterId, string version);

    /// <summary>
    /// Deletes the specified protocol adapter from the database.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="protocolAdapterOd">The ID of the protocol adapter to delete.</param>
    /// <param name="userId">The ID of the user initiating the deletion.</param>
    /// <returns>The deleted protocol adapter.</returns>
    Task<ProtocolAdapter> DeleteProtocolAdapter(ApplicationDbContext context, int protocolAdapterOd, int? userId);

    /// <summary>
    /// Creates a new protocol adapters, it is only intended to be called by the API
    /// </summary>
    Task<ProtocolAdapter> CreateProtocolAdaptersAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter);

    /// <summary>
    /// Sets the IsConnected property to false on all Protocol Adapters
    /// </summary>
    void SetAllPAStatesDisconnected(ApplicationDbContext context);

    /// <summary>
    /// Sets the IsConnected property to false on a single Protocol Adapter
    /// </summary>
    Task SetPaStateDisconnectedAsync(ApplicationDbContext context, int protocolAdapterInternalId);
}
