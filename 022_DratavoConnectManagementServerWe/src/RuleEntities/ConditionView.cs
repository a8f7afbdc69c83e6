namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

/// <summary>
/// One condition in a rule, targeting devices, device types, or device types inside device groups.
/// </summary>
public class ConditionView
{
    [JsonProperty("deviceIDs")]
    [JsonPropertyName("deviceIDs")]
    public List<int>? DeviceIds { get; set; }

    [JsonProperty("deviceTypeIDs")]
    [JsonPropertyName("deviceTypeIDs")]
    public List<int>? DeviceTypeIds { get; set; }

    [JsonProperty("deviceTypeInDeviceGroups")]
    [JsonPropertyName("deviceTypeInDeviceGroups")]
    public DeviceTypeInDeviceGroups DeviceTypeInDeviceGroups { get; set; } = default!;

    /// <summary>
    /// Determines whether a condition must apply to all properties or any of the listed properties
    /// when two or more properties are linked in the condition. 
    /// </summary>
    [JsonProperty("anyOrAll")]
    [JsonPropertyName("anyOrAll")]
    public AnyAllSelector? AnyOrAll { get; set; }

    /// <summary>
    /// If IsPropertyToPropertyComparison is true, the value is the "graph-name" of a different
    /// property onw which the condition is based. (The "graph name" is the name of a property.
    /// In some places (the GUI, especially) it is referred to as the "map" or "path".)
    /// (The "stored property graph name" is the path of a actual StoredPropertyDefinition that is associated with the device type here)
    /// If IsPropertyToPropertyComparison is false, the value of the condition is
    /// the comparison value.
    /// </summary>
    [JsonProperty("property")]
    [JsonPropertyName("property")]
    public string Property { get; set; } = default!;

    /// <summary>
    /// Tells how Property and ComparisonValue, both held as strings, are to be interpreted.
    /// </summary>
    [JsonProperty("propertyType")]
    [JsonPropertyName("propertyType")]
    public PropertyType PropertyType { get; set; }

    /// <summary>
    /// The ComparisonOperator MUST be a value that maps to the ComparisonOperator enumeration,
    /// because the user inputs a list of definitions from which the GUI chooses. So in the
    /// Database schema, we can treat that as a closed set which we can control.
    /// </summary>
    [JsonProperty("comparisonOperator")]
    [JsonPropertyName("comparisonOperator")]
    public string ComparisonOperator { get; set; }

    /// <summary>
    /// The ComparisonValue is stored as a string because we could be comparing a number, dateTime,
    /// or string. All of which will happen to work.
    /// 
    /// </summary>
    [JsonProperty("comparisonValue")]
    [JsonPropertyName("comparisonValue")]
    public string? ComparisonValue { get; set; }

    /// <summary>
    /// Some conditions involve comparing a reported property against a non-reported property.
    /// For example, you could compare the device's current property "SomeDevicePropertyName"
    /// to a non-reported stored property "SomeStoredPropertyName".
    /// In that case, the condition must specify that this is a property-to-property comparison.
    /// </summary>
    [JsonProperty("isPropertyToPropertyComparison")]
    [JsonPropertyName("isPropertyToPropertyComparison")]
    public bool IsPropertyToPropertyComparison { get; set; }
}
