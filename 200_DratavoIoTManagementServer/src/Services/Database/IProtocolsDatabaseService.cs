using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Protocol definitions, looked up by id, internal id or device type, together with maps from
    /// protocol ids to internal ids and device types.
    /// </summary>
    public interface IProtocolsDatabaseService
    {
        /// <summary>
        /// Finds protocol by id
        /// </summary>
        /// <param name="dbContext">Database context</param>
        /// <param name="id">Protocol Id</param>
        ProtocolDefinition FindById(ApplicationDbContext dbContext, int id);

        /// <summary>
        /// Finds protocol by internal id
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="internalId">Protocol internal id</param>
        ProtocolDefinition FindByInternalId(ApplicationDbContext context, string internalId);

        /// <summary>
        /// Finds protocol by device type
        /// </summary>
        /// <param name="context">Database context</param>
        /// <param name="deviceTypeId">Protocol device type id</param>
        IEnumerable<ProtocolDefinition> FindByDeviceTypeId(ApplicationDbContext context, int deviceTypeId);

        /// <summary>
        /// Gets protocol adapter def xml by protocol id
        /// </summary>
        /// <param name="dbContext">Database context</param>
        /// <param name="protocolId">Protocol Id</param>
        string GetProtocolAdapterDefXmlByProtocolId(ApplicationDbContext dbContext, int protocolId);

        /// <summary>
        /// Creates a protocol model and persists in the database.
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="id">Protocol InternalId</param>
        /// <param name="profile">Protocol Profile</param>
        /// <param name="name">Protocol A friendly name of a protocol</param>
        /// <param name="adapterDef">Protocol Definition XML</param>
        ProtocolDefinition AddProtocol(ApplicationDbContext context, string id, IProfileRepresentation profile, string name, string adapterDef);

        /// <summary>
        /// Update protocol model and persists in the database.
        /// </summary>
        /// <param name="context">Db context</param>
        /// <param name="protocolId">Protocol Id</param>
        /// <param name="id">Protocol InternalId</param>
        /// <param name="profile">Protocol Profile</param>
        /// <param name="name">Protocol A friendly name of a protocol</param>
        /// <param name="adapterDef">Protocol Definition XML</param>
        void UpdateProtocol(ApplicationDbContext context, int protocolId, string id, IProfileRepresentation profile, string name, string adapterDef);

        /// <summary>
        /// Gets protocols
        /// </summary>
        /// <param name="context">Db context</param>
        IEnumerable<ProtocolDefinition> GetProtocols(ApplicationDbContext context);

        /// <summary>
        /// Gets a dictionary of protocol InternalId to registered device type (specified by System.Type).
        /// </summary>
        /// <param name="context">The database context</param>
        /// <param name="name">The protocol name to filter by. <c>null</c> value will filter nothing</param>
        IDictionary<int, IList<string>> GetProtocolNameDictionaryWithDeviceType(ApplicationDbContext context, string name);

        /// <summary>
        /// Gets a protocol internal ids mapped by protocol ids.
        /// </summary>
        Dictionary<int, string> GetProtocolIdToInternalIdMap(ApplicationDbContext context);

        /// <summary>
        /// Returns a mapping containing primary device protocols. Keys consist of protocol InternalId and the device type the protocol is registered to, as a value.
        /// </summary>
        /// <returns>Protocol to device map</returns>
        ValueTask<Dictionary<(string internalId, int deviceTypeId), ProtocolLookup>> GetDeviceProtocolToInfoMap();
    }

    /// <summary>
    /// Value returned by GetDeviceProtocolToInfoMap for each (internalId, deviceTypeId) key.
    /// </summary>
    public struct ProtocolLookup
    {
        /// <summary>
        /// Being a struct, a lookup is copied on assignment, so changing a copy does not change the
        /// value stored in the map.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Not initialized by the struct itself, so it is null in a default-constructed value.
        /// </summary>
        public string Name { get; set; }
    }
}
