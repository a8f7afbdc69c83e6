/*
 * Translates between the platform's PropertyType values and SharpSnmpLib SNMP types, and converts
 * values into SNMP data objects and back. Two private maps drive the type lookups, and unmapped
 * types fall back to SnmpType.Unknown or PropertyType.@null. CreateFromDtdType chains the type
 * lookup into CreateFromSnmpType, which builds the ISnmpData from the value's string form.
 */
using System.Net;
using Lextm.SharpSnmpLib;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities
{
    public static class SnmpTypeMapping
    {
        /// <summary>
        /// The keys are the xsd names of the definitions' PropertyType (160); it has no enumeration type.
        /// Several platform types share one SNMP type, so this map is not reversible: Date, Short
        /// and Time all become Integer32, and Enumeration and DateTime become OctetString.
        /// </summary>
        private static Dictionary<PropertyType, SnmpType> TypeMapDtdToSnmp = new()
        {
            {PropertyType.@string, SnmpType.OctetString},
            {PropertyType.integer, SnmpType.Integer32},
            {PropertyType.date, SnmpType.Integer32},
            {PropertyType.@short, SnmpType.Integer32},
            {PropertyType.@float, SnmpType.Unsigned32},
            {PropertyType.time, SnmpType.Integer32},
            {PropertyType.datetime, SnmpType.OctetString},
            {PropertyType.@long, SnmpType.Counter64},
            {PropertyType.ipv4, SnmpType.IPAddress}
        };

        /// <summary>
        /// Kept as a separate map because the forward one cannot be inverted, so a round trip can
        /// change the type: float goes to Unsigned32 and back to float, but long goes to Counter64
        /// and comes back as double, and date comes back as integer.
        /// </summary>
        private static Dictionary<SnmpType, PropertyType> TypeMapSnmpToDtd = new()
        {
            {SnmpType.Integer32, PropertyType.integer},
            {SnmpType.Counter32, PropertyType.integer},
            {SnmpType.Unsigned32, PropertyType.@float},
            {SnmpType.Gauge32, PropertyType.@float},
            {SnmpType.Counter64, PropertyType.@double},
            {SnmpType.OctetString, PropertyType.@string},
            {SnmpType.IPAddress, PropertyType.ipv4}
        };

        /// <summary>
        /// A platform type missing from the map yields SnmpType.Unknown, which CreateFromSnmpType
        /// then turns into null.
        /// </summary>
        public static SnmpType GetSnmpType(PropertyType type) =>
            TypeMapDtdToSnmp.TryGetValue(type, out var snmpType) ? snmpType : SnmpType.Unknown;

        /// <summary>
        /// Unmapped SNMP types fall back to PropertyType.@null (the definitions have no dynamic type) rather than failing.
        /// </summary>
        public static PropertyType GetDtdType(SnmpType type) =>
            TypeMapSnmpToDtd.TryGetValue(type, out var dtdType) ? dtdType : PropertyType.@null;

        public static ISnmpData? CreateFromDtdType(PropertyType dtdType, object? value) => CreateFromSnmpType(GetSnmpType(dtdType), value);

        public static ISnmpData? CreateFromSnmpType(SnmpType snmpType, object? value)
        {
            // Every value goes through its string form and is parsed with Convert, so 42, 42L and
            // "42" all give Integer32 42. A non-numeric string throws FormatException, and a
            // number outside the target range, such as 5000000000 for Integer32, throws
            // OverflowException.
            var str = value.ToString();
            return snmpType switch
            {
                SnmpType.Integer32 => new Integer32(Convert.ToInt32(str)),
                SnmpType.Counter32 => new Counter32(Convert.ToUInt32(str)),
                SnmpType.Counter64 => new Counter64(Convert.ToUInt64(str)),
                SnmpType.Unsigned32 => new Gauge32(Convert.ToUInt32(str)), // We use Gauge32 for Unsigned32
                SnmpType.Gauge32 => new Gauge32(Convert.ToUInt32(str)),
                SnmpType.OctetString => new OctetString(str),
                SnmpType.IPAddress => new IP(str),
                _ => null
            };
        }

        /// <summary>
        /// Unwraps data by its TypeCode into an int, uint, ulong or string and returns null for any
        /// other type. Unsigned32 is cast to Gauge32, matching the type that CreateFromSnmpType
        /// builds for it.
        /// </summary>
        public static object? CreateValueFromSnmpData(ISnmpData data)
        {
            return data.TypeCode switch
            {
                SnmpType.Integer32 => ((Integer32)data).ToInt32(),
                SnmpType.Counter32 => ((Counter32)data).ToUInt32(),
                SnmpType.Counter64 => ((Counter64)data).ToUInt64(),
                SnmpType.Unsigned32 => ((Gauge32)data).ToUInt32(),
                SnmpType.Gauge32 => ((Gauge32)data).ToUInt32(),
                SnmpType.OctetString => ((OctetString)data).ToString(),
                SnmpType.IPAddress => ((IP)data).ToString(),
                _ => null
            };
        }
    }
}
