using System.Collections.Generic;
using Lextm.SharpSnmpLib;

namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities
{
    /// <summary>
    /// A representation for typical snmp handler action result.
    /// </summary>
    public class SnmpActionResult
    {
        /// <summary>
        /// Gets or sets the variable list of the response message.
        /// </summary>
        public IList<Variable> Variables { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sent request has timed out.
        /// </summary>
        public bool Timeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the response was a protocol error.
        /// </summary>
        public bool ProtocolError { get; set; }
    }
}
