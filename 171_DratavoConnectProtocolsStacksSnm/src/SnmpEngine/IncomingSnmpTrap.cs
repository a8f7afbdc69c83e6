using Lextm.SharpSnmpLib;
using System.Net;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.SnmpEngine
{
    /// <summary>
    /// Plain data carrier for one accepted trap. Sender and CommunityString are filled in after the
    /// PDU-specific fields.
    /// </summary>
    public class IncomingSnmpTrap
    {
        /// <summary>
        /// IP Address and port of the source of the trap message.
        /// </summary>
        public IPEndPoint? Sender { get; set; }

        /// <summary>
        /// The community string of the SNMP Trap Protocol Data Unit (PDU).
        /// </summary>
        public string? CommunityString { get; set; }

        /// <summary>
        /// The enterprise OID of the SNMPv1 Trap PDU, or the <c>snmpTrapOID.0</c> varbind value of the SNMPv2 Trap PDU.
        /// </summary>
        public ObjectIdentifier? EnterpriseOid { get; set; }

        /// <summary>
        /// The variable bindings of the SNMP Trap PDU.
        /// </summary>
        public IList<Variable>? Variables { get; set; }

        /// <summary>
        /// The generic code enumeration of the SNMPv1 Trap PDU. The value is <c>NULL</c> when it's not a SNMPv1 Trap PDU.
        /// </summary>
        public GenericCode? GenericCode { get; set; }

        /// <summary>
        /// The specific code of the SNMPv1 Trap PDU. The value is <c>0</c> when it's not a SNMPv1 Trap PDU.
        /// </summary>
        public int SpecificCode { get; set; }
    }
}
