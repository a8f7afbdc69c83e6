/*
 * Holds one discovered SNMP agent: its address, the accepted public community string, paired
 * private strings, and returned variables.
 */
using System.Collections.Generic;

using Lextm.SharpSnmpLib;

namespace Dratavo.Connect.Protocols.Utilities.SnmpDiscoverer
{
    public class SnmpAgentInfo
    {
        public string IpAddress { get; set; }
        /// <summary>
        /// Only set by broadcast discovery; unicast results leave it null.
        /// </summary>
        public string Description { get; set; }
        public string PublicCommunityString { get; set; }
        public IList<string> PotentialPrivateCommunityStrings { get; set; }
        public IList<Variable> Variables { get; set; }
    }
}
