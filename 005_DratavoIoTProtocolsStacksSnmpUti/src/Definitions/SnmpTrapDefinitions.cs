using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities.Definitions
{
    public enum TrapVersion
    {
        Trapv1,
        Trapv2
    }

    public class TrapTemplate
    {
        /// <summary>
        /// The fields below name the trap OID and the variable keys for the alert id, timestamp and
        /// description.
        /// </summary>
        public string Oid { get; set; }
        public string AlertIdKey { get; set; }
        /// <summary>
        /// Alert ids contained in this set are meant to be filtered out.
        /// </summary>
        public HashSet<int> AlertIdsToFilter { get; set; }
        public string AlertTimestampKey { get; set; }
        public string AlertDescriptionKey { get; set; }
        public Dictionary<string, int> VariableBindings { get; set; }
        public bool UsesSpecificCodes { get; set; }
    }
}
