using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Instances are looked up by numeric id in some members and by address plus adapter internal id in
/// others.
/// </summary>
public interface IProtocolInstancesDatabaseService
{
    /// <summary>
    /// Gets all readonly protocol instances.
    /// </summary>
    List<ProtocolInstance> GetAllReadOnly(ApplicationDbContext context);

    /// <summary>
    /// Connects a protocol instance, that has already been created.
    /// </summary>
    Task<bool> ConnectProtocolInstance(ApplicationDbContext context, int protocolInstanceId);

    /// <summary>
    /// Creates or updates a protocol instance in the database
    /// </summary>
    /// <remarks>
    /// By default we create it as Connected.
    /// </remarks>
    Task<ProtocolInstance> CreateOrUpdateProtocolInstanceAsync(ApplicationDbContext context, string address, int protocolId, int protocolAdapterId, string registerApiSettingsJsonSecured, bool createAsConnected = true);
    /// <summary>
    /// Returns the old and new names, so the caller can log the rename.
    /// </summary>
    Task<(string OldName, string NewName)> UpdateProtocolInstanceName(ApplicationDbContext context, int protocolInstanceId, string name);
    /// <summary>
    /// The dictionary maps instance id to its new settings JSON, so each id gets exactly one value
    /// per call.
    /// </summary>
    Task<IList<ProtocolInstance>> UpdateProtocolInstanceRegisterApiSettingsJsonAsync(ApplicationDbContext context, Dictionary<int, string> protocolInstanceIdsToUpdatedJson);

    /// <summary>
    /// Sets the IsConnected property to false on a single Device Protocol
    /// </summary>
    Task<bool> DisconnectProtocolInstance(ApplicationDbContext context, string address, string protocolAdapterInternalId);

    /// <summary>
    /// Sets the IsConnected property to false on a single Device Protocol (LEGACY VERSION, only used in requests that are not yet cluster aware)
    /// </summary>
    Task<bool> DisconnectProtocolInstance(ApplicationDbContext context, int protocolInstanceId);

    /// <summary>
    /// Deletes the protocol instance.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="protocolInstanceId">The protocol instance id.</param>
    /// <param name="userId">Id of the user who initiated delete</param>
    Task DeleteProtocolInstanceAsync(ApplicationDbContext context, int protocolInstanceId, int? userId);
}
