using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Database
{
    /// <summary>
    /// Reads and writes protocol definitions and maps devices to their protocol adapter and
    /// instance.
    /// </summary>
    public class ProtocolsDatabaseService: IProtocolsDatabaseService
    {
        #region Public Methods

        /// <summary>
        ///     Get protocol definition by id.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="id">The protocol definition id.</param>
        /// <returns></returns>
        public ProtocolDefinition FindById(ApplicationDbContext dbContext, int id)
        {
            try
            {
                // Find returns an entity already tracked by this context without a database query;
                // an invalid operation is reported as null.
                return dbContext.ProtocolDefinitions.Find(id);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        ///     Get protocols by device type id.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="deviceTypeId">The device type id.</param>
        /// <returns></returns>
        public IEnumerable<ProtocolDefinition> FindByDeviceTypeId(ApplicationDbContext context,int deviceTypeId)
        {
            // The query selects the navigation property, so each result comes from the join
            // through the mapping table.
            return (from c in context.ProtocolToDeviceType where c.DeviceTypeId == deviceTypeId select c.Protocol).ToList();
        }

        /// <summary>
        ///     Find protocol by internal Id.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="internalId">The protocol internal id.</param>
        /// <returns>  </returns>
        public ProtocolDefinition FindByInternalId(ApplicationDbContext context, string internalId)
        {
            return context.ProtocolDefinitions.FirstOrDefault(c => c.InternalId == internalId);
        }

        /// <summary>
        ///     Get protocol adapter definition XML in the <see cref="ProtocolDefinition"/> for the given <paramref name="protocolId"/>.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="protocolId">The protocol Id.<remarks>Protocol Id is the identifier string as it is defined in the DefinitionManager.</remarks></param>
        /// <returns>The protocol definition XML.</returns>
        public string GetProtocolAdapterDefXmlByProtocolId(ApplicationDbContext dbContext, int protocolId)
        {
            var protocol = FindById(dbContext, protocolId);
            return protocol?.ProtocolAdapterDef;
        }

        /// <summary>
        ///     Add a new protocol.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="id">The protocol internal id.</param>
        /// <param name="profile">The protocol profile.</param>
        /// <param name="name">The name of the protocol.</param>
        /// <param name="adapterDef">The protocol adapter defination.</param>
        /// <returns></returns>
        public ProtocolDefinition AddProtocol(ApplicationDbContext context, string id, Dratavo.Connect.ProtocolDefinitions.Models.Profile.IProfileRepresentation profile, string name, string adapterDef)
        {
            var protocol = new ProtocolDefinition
            {
                InternalId = id,
                Name = name,
                ProtocolProfile = Dratavo.Connect.ProtocolDefinitions.Models.Profile.ProfileRepresentation.Serialize(profile as Dratavo.Connect.ProtocolDefinitions.Models.Profile.ProfileRepresentation),
                ProtocolAdapterDef=adapterDef
            };
            context.ProtocolDefinitions.Add(protocol);
            context.SaveChanges();

            return protocol;
        }

        /// <summary>
        ///     Update a protocol.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="protocolId">The protocol Id.</param>
        /// <param name="profile">The protocol profile.</param>
        /// <param name="name">The name of the protocol.</param>
        /// <param name="adapterDef">The protocol adapter defination .</param>
        /// <param name="id">The protocol internal id.</param>
        public void UpdateProtocol(ApplicationDbContext context, int protocolId, string id, Dratavo.Connect.ProtocolDefinitions.Models.Profile.IProfileRepresentation profile, string name, string adapterDef)
        {
            // An unknown id is ignored without any error or result.
            var protocol = context.ProtocolDefinitions.FirstOrDefault(c => c.Id == protocolId);
            if (protocol != null)
            {
                protocol.Name = name;
                protocol.InternalId = id;
                protocol.ProtocolProfile = Dratavo.Connect.ProtocolDefinitions.Models.Profile.ProfileRepresentation.Serialize(profile as Dratavo.Connect.ProtocolDefinitions.Models.Profile.ProfileRepresentation);
                protocol.ProtocolAdapterDef = adapterDef;
                context.SaveChanges();
            }
        }

        /// <summary>
        ///     Get all protocols.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <returns></returns>
        public IEnumerable<ProtocolDefinition> GetProtocols(ApplicationDbContext context)
        {
            return context.ProtocolDefinitions.ToList();
        }

        /// <summary>
        ///     Get a dictionary that maps the protocol to device type id. Here we used the protocol name .
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="protocolName">The name of the protocol.</param>
        /// <returns></returns>
        public IDictionary<int, IList<string>> GetProtocolNameDictionaryWithDeviceType(ApplicationDbContext context, string protocolName)
        {
            var dict = new Dictionary<int, IList<string>>();

            // A null or empty name matches every protocol; otherwise a definition matches when its
            // name contains the given text.
            var enumerableWithNameToDeviceTypeDics = from protocolDefinition in context.ProtocolDefinitions.Where(d => string.IsNullOrEmpty(protocolName) || d.Name.Contains(protocolName)).ToList()
                let protocolToDeviceTypes = context.ProtocolToDeviceType.Where(c => c.ProtocolId == protocolDefinition.Id)

                where protocolToDeviceTypes != null
                let nameToDeviceTypeDic = protocolToDeviceTypes.ToDictionary(t => t.DeviceTypeId, t => t.Protocol.Name)
                select nameToDeviceTypeDic;

            var pairs = enumerableWithNameToDeviceTypeDics.Select(protocolNameDic => protocolNameDic)
                .SelectMany(protocolNameDic => protocolNameDic);

            // Groups by device type: two protocols both mapped to device type 3 give key 3 with
            // both names.
            foreach (var keyValuePair in pairs)
            {
                if (dict.TryGetValue(keyValuePair.Key, out var names))
                {
                    names.Add(keyValuePair.Value);
                }
                else
                {
                    names = new List<string>{keyValuePair.Value};
                    dict.Add(keyValuePair.Key, names);
                }
            }

            return dict;
        }

        /// <summary>
        /// return protocol Id to Internal id 
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <returns></returns>
        public Dictionary<int, string> GetProtocolIdToInternalIdMap(ApplicationDbContext context)
        {
            var dict = new Dictionary<int, string>();

            // Enumerating the set runs one query over all definitions; each id appears once, so
            // the indexer only adds.
            foreach (var protocolDef in context.ProtocolDefinitions)
            {
                dict[protocolDef.Id] = protocolDef.InternalId;
            }

            return dict;
        }

        public async ValueTask<Dictionary<(string internalId, int protocolId), ProtocolLookup>>
            GetDeviceProtocolToInfoMap()
        {
            var dict = new Dictionary<(string internalId, int protocolId), ProtocolLookup>();

            // Inner joins leave out devices that have no adapter or no instance.
            var rt = await SQLHelper.ExecQueryDataTableAsync(
                MSParameterInfo.SqlConnectionStringMain.connectionStringUseable,
                "select D.InternalId, D.ProtocolId, PA.Id as [paid], [PI].Id as [piid], [PI].Address from Devices D inner join ProtocolAdapters PA on D.ProtocolAdapterId = PA.Id inner join ProtocolInstances [PI] on D.ProtocolInstanceId = [PI].Id");

            foreach (DataRow row in rt.Rows)
            {
                var internalId = row["InternalId"].ToString();
                var protocolId = Convert.ToInt32(row["ProtocolId"]);
                var protocolAdapterId = Convert.ToInt32(row["paid"]);
                var protocolInstanceId = Convert.ToInt32(row["piid"]);
                var protocolInstanceAddress = row["Address"].ToString();

                // A later row with the same internal id and protocol id replaces the earlier one.
                dict[(internalId, protocolId)] = new ProtocolLookup()
                {
                    protocolAdapterId = protocolAdapterId,
                    protocolInstanceId = protocolInstanceId,
                    protocolInstanceAddress = protocolInstanceAddress
                };
            }
            
            return dict;
        }

        #endregion
    }
}
