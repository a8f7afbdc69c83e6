using System;
using System.Collections.Generic;
using Lextm.SharpSnmpLib;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities
{
    /// <summary>
    /// Maps SNMP Types to DTD Types and vice versa and provides helper methods to set and get typed value to/from <see cref="ISnmpData"/> object.
    /// </summary>
    public static class SnmpTypeMapping
    {
        /// <summary>
        /// Several property types share one SNMP type, so converting there and back does not
        /// restore the original type.
        /// </summary>
        private static Dictionary<PropertyType, SnmpType> TypeMapDtdToSnmp = new Dictionary<PropertyType, SnmpType>
        {
            { PropertyType.String, SnmpType.OctetString },
            { PropertyType.Int, SnmpType.Integer32 },
            { PropertyType.UnsignedInt, SnmpType.Integer32 },
            { PropertyType.Short, SnmpType.Integer32 },
            { PropertyType.Float, SnmpType.Unsigned32 },
            { PropertyType.Unsigned16, SnmpType.Integer32 },
            { PropertyType.SingleByte, SnmpType.OctetString },
            { PropertyType.BinaryArray, SnmpType.OctetString },
            { PropertyType.Long, SnmpType.Counter64 },
            { PropertyType.IpAddress, SnmpType.IPAddress }
        };

        /// <summary>
        /// The reverse map differs from the forward one: Counter64 reads back as UnsignedLong while
        /// Long is written as Counter64, and Gauge32 and Unsigned32 both read as Float.
        /// </summary>
        private static Dictionary<SnmpType, PropertyType> TypeMapSnmpToDtd = new Dictionary<SnmpType, PropertyType>
        {
            { SnmpType.Integer32, PropertyType.Int },
            { SnmpType.Counter32, PropertyType.Int },
            { SnmpType.Gauge32, PropertyType.Float },
            { SnmpType.Unsigned32, PropertyType.Float },
            { SnmpType.Counter64, PropertyType.UnsignedLong },
            { SnmpType.OctetString, PropertyType.String },
            { SnmpType.IPAddress, PropertyType.IpAddress }
        };

        /// <summary>
        /// Maps a DTD type to the corresponding SNMP Type.
        /// </summary>
        /// <param name="type">The DTD type to be mapped.</param>
        /// <returns>The corresponding SNMP type.</returns>
        public static SnmpType GetSnmpType(PropertyType type)
        {
            if (TypeMapDtdToSnmp.TryGetValue(type, out var snmpType))
            {
                return snmpType;
            }

            // Unmapped property types give Unknown, and CreateFromSnmpType then returns null for
            // them.
            return SnmpType.Unknown;
        }

        /// <summary>
        /// Maps an SNMP type to the corresponding DTD Type.
        /// </summary>
        /// <param name="type">The SNMP type to be mapped.</param>
        /// <returns>The corresponding DTD type.</returns>
        public static PropertyType GetDtdType(SnmpType type)
        {
            if (TypeMapSnmpToDtd.TryGetValue(type, out var dtdType))
            {
                return dtdType;
            }

            // SNMP types with no entry, such as TimeTicks or ObjectIdentifier, map to None.
            return PropertyType.None;
        }

    /// <summary>
    /// Creates an <see cref="ISnmpData"/> from a dtd type and its value.
    /// </summary>
    /// <param name="dtdType">The dtd type of the property.</param>
    /// <param name="value">The value of the property.</param>
    /// <returns>An <see cref="ISnmpData"/> object or null if the value is not valid for the type.</returns>
        public static ISnmpData CreateFromDtdType(PropertyType dtdType, object value)
        {
            // Example: PropertyType.Float with the value 7 gives Unsigned32 here and is then built
            // as Gauge32 holding 7.
            return CreateFromSnmpType(GetSnmpType(dtdType), value);
        }

        /// <summary>
        /// Creates an <see cref="ISnmpData"/> from a snmp type and its value.
        /// </summary>
        /// <param name="snmpType">The snmp data type of the property.</param>
        /// <param name="value">The value of the property.</param>
        /// <returns>An <see cref="ISnmpData"/> object or null if the value is not valid for the type.</returns>
        public static ISnmpData CreateFromSnmpType(SnmpType snmpType, object value)
        {
            // A null value throws here; every branch parses this string form of the value.
            string valueString = value.ToString();

            switch (snmpType)
            {
                case SnmpType.Integer32:
                    // The Convert calls throw on text that does not parse or falls out of range,
                    // for example a negative number for the unsigned types.
                    return new Integer32(Convert.ToInt32(valueString));

                case SnmpType.Counter32:
                    return new Counter32(Convert.ToUInt32(valueString));

                case SnmpType.Counter64:
                    return new Counter64(Convert.ToUInt64(valueString));

                case SnmpType.Gauge32:
                    return new Gauge32(Convert.ToUInt32(valueString));

                case SnmpType.Unsigned32:
                    // Unsigned32 values are built as Gauge32 instances.
                    return new Gauge32(Convert.ToUInt32(valueString));

                case SnmpType.OctetString:
                    return new OctetString(valueString);

                case SnmpType.IPAddress:
                    return new IP(valueString);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates a value object from an <see cref="ISnmpData"/> object.
        /// </summary>
        /// <param name="data">The <see cref="ISnmpData"/> object containing the data.</param>
        /// <returns>The value represented by the object or null if the value is not valid for the type.</returns>
        public static object CreateValueFromSnmpData(ISnmpData data)
        {
            switch (data.TypeCode)
            {
                case SnmpType.Integer32:
                    return ((Integer32)data).ToInt32();

                case SnmpType.Counter32:
                    return ((Counter32)data).ToUInt32();

                case SnmpType.Counter64:
                    return ((Counter64)data).ToUInt64();

                case SnmpType.Gauge32:
                    return ((Gauge32)data).ToUInt32();

                case SnmpType.Unsigned32:
                    // The cast to Gauge32 matches how CreateFromSnmpType builds Unsigned32 values.
                    return ((Gauge32)data).ToUInt32();

                case SnmpType.OctetString:
                    return ((OctetString)data).ToString();

                case SnmpType.IPAddress:
                    return ((IP)data).ToString();

                default:
                    return null;
            }
        }
    }
}
