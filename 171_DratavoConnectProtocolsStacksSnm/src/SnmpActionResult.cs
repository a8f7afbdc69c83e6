/*
 * Holds the outcome of one SNMP exchange: the returned variables plus timeout and protocol-error
 * flags.
 */
using Lextm.SharpSnmpLib;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities
{
    public class SnmpActionResult
    {
        public IList<Variable>? Variables { get; set; }
        public bool Timeout { get; set; }
        public bool ProtocolError { get; set; }
    }
}
