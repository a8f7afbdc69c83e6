/*
 * Maps between a cloud link agent's integer id and its name by delegating to CloudLinkAgentUtils
 * against the injected database; a null id returns a null name without touching the database.
 */
using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence.Abstractions.Deprecated;
using Dratavo.TelnoNex.Persistence.CloudLink;
using System;

namespace Dratavo.TelnoNex.Persistence.Deprecated
{
    public sealed class CloudLinkAgentNameIdMap : ICloudLinkAgentNameIdMap
    {
        private readonly IDatabase _database;

#nullable enable

        public CloudLinkAgentNameIdMap(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

#nullable restore

        public string? GetName(int? id)
        {
            return id == null ? null : CloudLinkAgentUtils.GetFromRecord(_database, id.Value, record => (string)record["CloudLinkAgentName"]);
        }

        /// <summary>
        /// A null or unknown name is passed straight through, so its result depends entirely on
        /// GetIdByName.
        /// </summary>
        public int? GetId(string? agentName)
        {
            return CloudLinkAgentUtils.GetIdByName(_database, agentName);
        }
    }
}
