/*
 * Declares lookups and writes for protocol definitions. Definitions can be found by database id,
 * by internal string id or by device type id. They are added or updated from a profile
 * representation, a name and adapter definition text.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface IProtocolsDatabaseService
{
    ProtocolDefinition FindById(ApplicationDbContext dbContext, int id);
    ProtocolDefinition FindByInternalId(ApplicationDbContext context, string internalId);
    IEnumerable<ProtocolDefinition> FindByDeviceTypeId(ApplicationDbContext context, int deviceTypeId);
    /// <summary>
    /// Returns only the adapter definition text for one protocol id, not the whole definition.
    /// </summary>
    string GetProtocolAdapterDefXmlByProtocolId(ApplicationDbContext dbContext, int protocolId);
    ProtocolDefinition AddProtocol(ApplicationDbContext context, string id, IProfileRepresentation profile, string name, string adapterDef);
    void UpdateProtocol(ApplicationDbContext context, int protocolId, string id, IProfileRepresentation profile, string name, string adapterDef);
    IEnumerable<ProtocolDefinition> GetProtocols(ApplicationDbContext context);
    IDictionary<int, IList<string>> GetProtocolNameDictionaryWithDeviceType(ApplicationDbContext context, string name);
    /// <summary>
    /// Maps each numeric protocol id to its internal id. The lookup declared below is keyed by both
    /// ids together and, unlike the other members, takes no context.
    /// </summary>
    Dictionary<int, string> GetProtocolIdToInternalIdMap(ApplicationDbContext context);

    /// <summary>
    /// Returns the protocol-to-type lookup.
    /// </summary>
    ValueTask<Dictionary<(string internalId, int protocolId), ProtocolLookup>> GetDeviceProtocolToInfoMap();
}
