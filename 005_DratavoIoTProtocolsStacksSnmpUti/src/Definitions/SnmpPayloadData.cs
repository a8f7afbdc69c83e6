/*
 * Describes one OID entry of an SNMP payload and turns it into a SharpSnmpLib Variable. Entries
 * with a ValueTemplate are left to templated SET handling, while others become value-less
 * variables. CreateVariable checks the dotted key, types any value through SnmpTypeMapping and
 * takes the identifier from SnmpOidCache.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lextm.SharpSnmpLib;
using Dratavo.IoT.Common.Definitions.DataTypes;

namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities.Definitions
{
    public class SnmpPayloadData
    {
        public string Key { get; set; }
        public string ValueTemplate { get; set; }
        public Dictionary<string, string> ValueParams { get; set; }
        public PropertyType? DataType { get; set; }
        /// <summary>
        /// SnmpDataTypeOverride is skipped by data-contract serialization, so this raw int carries
        /// the override, and the casts keep both views in step.
        /// </summary>
        public int? SnmpDataTypeOverrideRaw { get; set; }
        [IgnoreDataMember]
        public SnmpType? SnmpDataTypeOverride
        {
            get => (SnmpType?)SnmpDataTypeOverrideRaw;
            set => SnmpDataTypeOverrideRaw = (int?)value;
        }

        public SnmpPayloadData(string key)
        {
            Key = key;
        }

        public SnmpPayloadData(string key, PropertyType dataType)
        {
            Key = key;
            DataType = dataType;
        }

        public SnmpPayloadData(string key, SnmpType snmpDataTypeOverride)
        {
            Key = key;
            SnmpDataTypeOverride = snmpDataTypeOverride;
        }

        public SnmpPayloadData()
        {
        }

        public Variable AsConstantVariable()
        {
            if (!string.IsNullOrWhiteSpace(ValueTemplate))
            {
                // Templated entries yield null here, so a GET list built from every entry holds
                // null for each one.
                return null;
            }

            return CreateVariable(key: Key, value: null, dataType: null, snmpDataTypeOverride: null);
        }

        public static Variable CreateVariable(string key, object value, PropertyType? dataType, SnmpType? snmpDataTypeOverride)
        {
            // Every dot-separated part must parse as uint: "1.3.6" passes, but "1.3.x" or "1..3"
            // returns null.
            if (!key.Split('.').All(s => uint.TryParse(s, out _)))
            {
                return null;
            }

            ISnmpData typedValue = null;
            if (value != null)
            {
                // An explicit SNMP type wins over the DTD type; with neither set, or with a null
                // value, the variable carries no value.
                if (snmpDataTypeOverride.HasValue)
                {
                    typedValue = SnmpTypeMapping.CreateFromSnmpType(snmpDataTypeOverride.Value, value);
                }
                else if (dataType.HasValue)
                {
                    typedValue = SnmpTypeMapping.CreateFromDtdType(dataType.Value, value);
                }
            }

            return new Variable(SnmpOidCache.GetObjectIdentifierFromDotted(key), typedValue);
        }
    }
}
