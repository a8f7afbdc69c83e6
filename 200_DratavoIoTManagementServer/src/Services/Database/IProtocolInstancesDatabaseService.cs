using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Protocol instances, identified either by id or by address plus adapter internal id. Connect
    /// and disconnect return a bool.
    /// </summary>
    public interface IProtocolInstancesDatabaseService
    {
        /// <summary>
        /// Gets all protocol instances from db.
        /// </summary>
        /// <param name="context">db context</param>
        List<ProtocolInstance> GetAllReadOnly(ApplicationDbContext context);

        /// <summary>
        /// Mark a protocol instance as connected
        /// </summary>
        /// <param name="context">db context</param>
        /// <param name="protocolInstanceId">Device protocolId</param>
        Task<bool> ConnectProtocolInstance(ApplicationDbContext context, int protocolInstanceId);

        /// <summary>
        /// Creates or updates an existing protocol instance.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="address">The address (host) of the instance</param>
        /// <param name="protocolId">Protocol id</param>
        /// <param name="protocolAdapterId">Protocol adapter id</param>
        /// <param name="registerApiSettingsJsonSecured">The secured url (host)</param>
        /// <param name="createAsConnected">Pass true to set as connected (default)</param>
        Task<ProtocolInstance> CreateOrUpdateProtocolInstanceAsync(ApplicationDbContext context, string address, int protocolId, int protocolAdapterId, string registerApiSettingsJsonSecured, bool createAsConnected = true);

        /// <summary>
        /// Updates the name property of the protocol instance.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="protocolInstanceId">Protocol instance Id</param>
        /// <param name="name">Name to set</param>
        Task<(string name, string id)> UpdateProtocolInstanceName(ApplicationDbContext context, int protocolInstanceId, string name);

        /// <summary>
        /// Updates several instances at once. The dictionary maps each instance id to its new
        /// register API settings JSON, so each id can appear only once. The updated instances are
        /// returned.
        /// </summary>
        Task<IList<ProtocolInstance>> UpdateProtocolInstanceRegisterApiSettingsJsonAsync(ApplicationDbContext context, Dictionary<int, string> protocolInstanceIdsToUpdatedJson);

        /// <summary>
        /// Marks a Protocol instance as disconnected.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="address">The address (host) of the instance</param>
        /// <param name="protocolAdapterInternalId">Protocol adapter id</param>
        Task<bool> DisconnectProtocolInstance(ApplicationDbContext context, string address, string protocolAdapterInternalId);

        /// <summary>
        /// Marks a Protocol instance as disconnected.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="protocolInstanceId">Protocol instance id</param>
        Task<bool> DisconnectProtocolInstance(ApplicationDbContext context, int protocolInstanceId);

        /// <summary>
        /// Delete a protocol instance with specified id.
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="protocolInstanceId">Protocol instance id</param>
        /// <param name="userId">Id of the user triggered operation.</param>
        Task DeleteProtocolInstanceAsync(ApplicationDbContext context, int protocolInstanceId, int? userId);
    }
}
