using System.Collections.Concurrent;
using Lextm.SharpSnmpLib;

namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities
{
    /// <summary>
    /// Converts between multiple representations of an OID.
    /// </summary>
    /// <remarks>
    /// This class just does some caching to avoid having to do the same conversions over and over again on the same OIDs.
    /// </remarks>
    public static class SnmpOidCache
    {
        /// <summary>
        /// Each direction of conversion keeps its own unbounded map, so every distinct OID seen
        /// stays cached for the life of the process.
        /// </summary>
        private static ConcurrentDictionary<string, ObjectIdentifier> DottedToObjectIdentifier { get; } = new ConcurrentDictionary<string, ObjectIdentifier>();
        private static ConcurrentDictionary<ObjectIdentifier, string> ObjectIdentifierToHyphenated { get; } = new ConcurrentDictionary<ObjectIdentifier, string>();
        private static ConcurrentDictionary<ObjectIdentifier, string> ObjectIdentifierToDotted { get; } = new ConcurrentDictionary<ObjectIdentifier, string>();
        private static ConcurrentDictionary<string, string> HyphenatedToDotted { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Converts a dotted form OID to a <see cref="ObjectIdentifier"/>.
        /// </summary>
        /// <param name="dottedOid">The OID in its dotted form.</param>
        /// <returns>The OID in its <see cref="ObjectIdentifier"/> form.</returns>
        public static ObjectIdentifier GetObjectIdentifierFromDotted(string dottedOid)
        {
            // The ObjectIdentifier argument is built before GetOrAdd runs, so parsing happens even
            // on a cache hit; only the stored instance is reused.
            return DottedToObjectIdentifier.GetOrAdd(dottedOid, new ObjectIdentifier(dottedOid));
        }

        /// <summary>
        /// Converts a <see cref="ObjectIdentifier"/> to a hyphenated form.
        /// </summary>
        /// <param name="oid">The OID in its <see cref="ObjectIdentifier"/> form.</param>
        /// <returns>The OID in its hyphenated form.</returns>
        public static string GetHyphenatedFromObjectIdentifier(ObjectIdentifier oid)
        {
            // Example: 1.3.6.1.2.1.1.5.0 becomes 1-3-6-1-2-1-1-5-0.
            return ObjectIdentifierToHyphenated.GetOrAdd(oid, oid.ToString().Replace('.', '-'));
        }

        /// <summary>
        /// Converts a <see cref="ObjectIdentifier"/> to a dotted form.
        /// </summary>
        /// <param name="oid">The OID in its <see cref="ObjectIdentifier"/> form.</param>
        /// <returns>The OID in its dotted form.</returns>
        public static string GetDottedFromObjectIdentifier(ObjectIdentifier oid)
        {
            // The cached string is whatever ObjectIdentifier.ToString returns for this instance.
            return ObjectIdentifierToDotted.GetOrAdd(oid, oid.ToString());
        }

        /// <summary>
        /// Converts a hyphenated form OID to a dotted form.
        /// </summary>
        /// <param name="hyphenatedOid">The OID in its hyphenated form.</param>
        /// <returns>The OID in its dotted form.</returns>
        public static string GetDottedFromHyphenated(string hyphenatedOid)
        {
            // Plain character replacement with no validation, so any hyphen in the input turns
            // into a dot.
            return HyphenatedToDotted.GetOrAdd(hyphenatedOid, hyphenatedOid.Replace('-', '.'));
        }
    }
}
