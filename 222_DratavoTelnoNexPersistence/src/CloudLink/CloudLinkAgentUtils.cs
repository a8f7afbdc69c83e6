/*
 * Two agent lookups shared by the agent collection: one finds the integer key for an agent name,
 * the other loads the row for a key and maps it with the caller's reader.
 */
using Dratavo.Data.SqlClient;
using System.Data;
using System.Linq;

namespace Dratavo.TelnoNex.Persistence.CloudLink
{
    internal static class CloudLinkAgentUtils
    {
        /// <summary>
        /// A null name gives null without querying, and SingleOrDefault throws if more than one row
        /// has that name.
        /// </summary>
        public static int? GetIdByName(IDatabase database, string name)
        {
            if (name == null)
            {
                return default;
            }

            return database.StoredProcedures["[dbo].[GEN_CloudLinkAgent_FindBy_CloudLinkAgentName]"]
                .AddParameter("CloudLinkAgentName", name)
                .ExecuteCollection(record => (int?)record["CloudLinkAgentId"])
                .SingleOrDefault();
        }

        public static T GetFromRecord<T>(IDatabase database, int id, System.Func<IDataRecord, T> reader)
            => database.StoredProcedures["[dbo].[GEN_CloudLinkAgent_Get]"]
                .AddParameter("CloudLinkAgentId", id)
                .ExecuteRecord(reader);
    }
}
