namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions;

using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Common.Definitions.DataTypes;
using Lextm.SharpSnmpLib;

/// <summary>
/// Encapsulates the data associated with an SNMP payload.
/// </summary>
public class SnmpPayloadData
{
    /// <summary>
    /// Gets or sets the key.
    /// </summary>
    /// <value>The key.</value>
    public string Key { get; set; }
    /// <summary>
    /// Gets or sets the value template that is substituted for payload values.
    /// </summary>
    /// <value>The value template.</value>
    public string ValueTemplate { get; set; }
    /// <summary>
    /// Gets or sets the value parameters.
    /// </summary>
    /// <value>The value parameters.</value>
    public Dictionary<string, string> ValueParams { get; set; }
    /// <summary>
    /// Gets or sets the type of the data.
    /// </summary>
    /// <value>The type of the data.</value>
    public PropertyType? DataType { get; set; }
    /// <summary>
    /// Serialized form of <see cref="SnmpDataTypeOverride"/>. Persisted as an integer because the underlying <see cref="SnmpType"/>
    /// enum is not JSON-serializable by the generic protocol-setting serializer.
    /// </summary>
    public int? SnmpDataTypeOverrideRaw { get; set; }
    /// <summary>
    /// Gets or sets an override of the SNMP data type used when building the variable. When set, takes
    /// precedence over <see cref="DataType"/>; used when the DTD type cannot represent the on-wire SNMP type.
    /// </summary>
    [IgnoreDataMember]
    public SnmpType? SnmpDataTypeOverride
    {
        // Any stored integer is cast without checking that it names a defined type, so a raw value
        // round-trips unchanged.
        get => this.SnmpDataTypeOverrideRaw == null ? null : (SnmpType)this.SnmpDataTypeOverrideRaw.Value;
        set => this.SnmpDataTypeOverrideRaw = value == null ? null : (int)value.Value;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SnmpPayloadData"/> class.
    /// </summary>
    /// <param name="key">The key.</param>
    public SnmpPayloadData(string key)
    {
        this.Key = key;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SnmpPayloadData"/> class.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="dataType">The type of the data.</param>
    public SnmpPayloadData(string key, PropertyType dataType)
    {
        this.Key = key;
        this.DataType = dataType;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SnmpPayloadData"/> class with an explicit SNMP data type override.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="snmpDataTypeOverride">The SNMP data type override.</param>
    public SnmpPayloadData(string key, SnmpType snmpDataTypeOverride)
    {
        this.Key = key;
        this.SnmpDataTypeOverride = snmpDataTypeOverride;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="SnmpPayloadData"/> class.
    /// </summary>
    public SnmpPayloadData()
    {}
    /// <summary>
    /// Returns a constant variable from a data object
    /// </summary>
    /// <returns>Variable or null.</returns>
    public Variable AsConstantVariable()
    {
        // An entry with a template has no fixed value, so it yields no constant variable.
        if (!string.IsNullOrWhiteSpace(this.ValueTemplate))
        {
            return null;
        }

        // No value is passed, so the constant variable holds only the identifier.
        return CreateVariable(this.Key, null, null, null);
    }
    /// <summary>
    /// Creates a variable from a data object
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <param name="dataType">Type of the data.</param>
    /// <param name="snmpDataTypeOverride">Optional SNMP-level override of the data type; takes precedence when set.</param>
    /// <returns>Variable or null.</returns>
    public static Variable CreateVariable(string key, object value, PropertyType? dataType, SnmpType? snmpDataTypeOverride)
    {
        // Every dot-separated segment must parse as an unsigned integer, so an empty segment such
        // as in "1..3" or a leading dot rejects the key, while a null key throws here.
        if (!key.Split('.').All(s => uint.TryParse(s, out _)))
        {
            //Key is not a valid OID.
            return null;
        }

        ISnmpData snmpData = null;

        // A null value, or a value with neither type set, leaves the data null, and the variable
        // still carries the identifier.
        if (value != null)
        {
            // The override is checked before the general type, so an entry with both set always
            // uses the override.
            if (snmpDataTypeOverride != null)
            {
                snmpData = SnmpTypeMapping.CreateFromSnmpType(snmpDataTypeOverride.Value, value);
            }
            else if (dataType != null)
            {
                snmpData = SnmpTypeMapping.CreateFromDtdType(dataType.Value, value);
            }
        }

        return new Variable(SnmpOidCache.GetObjectIdentifierFromDotted(key), snmpData);
    }
}
