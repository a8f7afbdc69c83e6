using Lextm.SharpSnmpLib;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// One registered SNMP agent: ApiIpAddress is its address, ApiKey the read (public) community and ApiSecret the
    /// write (private) community.
    /// </summary>
    public class SnmpSettings : SettingsNG
    {
        public VersionCode SnmpVersion { get; set; } = VersionCode.V2;

        /// <summary>
        /// UDP port the agent answers get and set requests on.
        /// </summary>
        public int Port { get; set; } = 161;

        /// <summary>
        /// UDP port this adapter listens on for the agent's traps.
        /// </summary>
        public int TrapPort { get; set; } = 162;
    }
}
