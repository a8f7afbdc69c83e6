/*
 * Database entity storing, for a rule, when network information was last fetched.
 */
using System;

using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class RegistryServiceFetches : IDatabaseEntity
    {
        public int Id { get; set; }

        public int RuleId { get; set; }

        public DateTimeOffset LastNetworkInfoFetch { get; set; }

        public virtual Rule Rule { get; set; }
    }
}
