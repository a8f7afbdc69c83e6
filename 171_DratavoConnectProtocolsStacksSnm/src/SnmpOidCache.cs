/*
 * Caches OID conversions between dotted strings, ObjectIdentifier instances and hyphenated strings
 * in four process-wide concurrent maps, so repeated requests for the same OID return the stored
 * result. The hyphenated form swaps every dot for a hyphen, so 1.3.6.1.2.1.1.5.0 becomes
 * 1-3-6-1-2-1-1-5-0, and GetDottedFromHyphenated reverses that.
 */
using System.Collections.Concurrent;
using Lextm.SharpSnmpLib;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities
{
    public static class SnmpOidCache
    {
        private static ConcurrentDictionary<string, ObjectIdentifier> DottedToObjectIdentifier { get; } = new();
        private static ConcurrentDictionary<ObjectIdentifier, string> ObjectIdentifierToHyphenated { get; } = new();
        private static ConcurrentDictionary<ObjectIdentifier, string> ObjectIdentifierToDotted { get; } = new();
        private static ConcurrentDictionary<string, string> HyphenatedToDotted { get; } = new();

        /// <summary>
        /// GetOrAdd returns the stored instance for a known string, so callers share one
        /// ObjectIdentifier per dotted text; no entry is ever removed.
        /// </summary>
        public static ObjectIdentifier GetObjectIdentifierFromDotted(string dottedOid) =>
            DottedToObjectIdentifier.GetOrAdd(dottedOid, new ObjectIdentifier(dottedOid));

        public static string GetHyphenatedFromObjectIdentifier(ObjectIdentifier oid) =>
            ObjectIdentifierToHyphenated.GetOrAdd(oid, oid.ToString().Replace('.', '-'));

        public static string GetDottedFromObjectIdentifier(ObjectIdentifier oid) =>
            ObjectIdentifierToDotted.GetOrAdd(oid, oid.ToString());

        public static string GetDottedFromHyphenated(string hyphenatedOid) =>
            HyphenatedToDotted.GetOrAdd(hyphenatedOid, hyphenatedOid.Replace('-', '.'));
    }
}
