namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions
{
    /// <summary>
    /// Describes how an incoming trap is matched and mapped into a service message when the
    /// definition's flag is Trap.
    /// </summary>
    public class TrapTemplate
    {
        /// <summary>
        /// Absolute OID for traps not uniquely described by generic specific OIDs. If not provided, the OID must be specified in variable bindings.
        /// </summary>
        public string? Oid { get; set; }

        /// <summary>
        /// Variable key containing the unique alert identifier that disambiguates trap types. Root OIDs must be bound to this key. Required alongside AlertIdsToFilter when used.
        /// </summary>
        public string? AlertIdKey { get; set; } //only use if specific pdus

        /// <summary>
        /// List of specific alert IDs that will trigger execution when matched. Required alongside AlertIdKey when used.
        /// </summary>
        public HashSet<int>? AlertIdsToFilter { get; set; } //only use if specific pdus

        /// <summary>
        /// Provide the general time stamp if not found in the payload and the trap does not inherently store the timestamp (i.e uses specific codes). Optional.
        /// </summary>
        public string? AlertTimestampKey { get; set; } //provide general time stamp if not found in payload and trap does no inherently store, or uses specific codes

        /// <summary>
        /// General alert description if not found in the payload. Optional.
        /// </summary>
        public string? AlertDescriptionKey { get; set; } // General alert description if not found in payload

        /// <summary>
        /// Mapping of variable keys to expected variable indices. All values must be available; ensure keys contain indices only, not OIDs. At least one binding must be defined.
        /// </summary>
        public Dictionary<string, int>? VariableBindings { get; set; }

        /// <summary>
        /// True if depends on OID root paths, false if uses specific codes. Optional.
        /// </summary>
        public bool UsesSpecificCodes { get; set; }
    }
}
