/*
 * Turns a protocol-level profile property into the shape the web client reads, flattening fields
 * that live on the property's type object onto the view itself. The converting constructor copies
 * flags straight from the property, reads unit, length, step, default and precision data from
 * property.Type through null-conditional access, wraps range and enum values in their own views,
 * and builds one ProfilePropertyDetailView per property detail. GetSemanticType translates the
 * protocol's semantic-type enum into the parser's SemanticType and is public and static, so it
 * works without a view instance. The empty constructor serves deserialization.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Parser;

namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;

public class ProfilePropertyView
{
    [JsonProperty("id")]
    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("isInherited")]
    [System.Text.Json.Serialization.JsonPropertyName("isInherited")]
    public bool IsInherited { get; set; }

    [JsonProperty("hasConversion")]
    [System.Text.Json.Serialization.JsonPropertyName("hasConversion")]
    public bool HasConversion { get; set; }

    [JsonProperty("type")]
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public PropertyType Type { get; set; }

    [JsonProperty("containerPropertyType")]
    [System.Text.Json.Serialization.JsonPropertyName("containerPropertyType")]
    public ContainerPropertyType ContainerPropertyType { get; set; }

    [JsonProperty("unitOfMeasure")]
    [System.Text.Json.Serialization.JsonPropertyName("unitOfMeasure")]
    public string UnitOfMeasure { get; set; }

    [JsonProperty("preferredMetricUnits")]
    [System.Text.Json.Serialization.JsonPropertyName("preferredMetricUnits")]
    public string PreferredMetricUnits { get; set; }

    [JsonProperty("preferredImperialUnits")]
    [System.Text.Json.Serialization.JsonPropertyName("preferredImperialUnits")]
    public string PreferredImperialUnits { get; set; }

    [JsonProperty("maxStringLength")]
    [System.Text.Json.Serialization.JsonPropertyName("maxStringLength")]
    public uint? MaxStringLength { get; set; }

    [JsonProperty("stepSize")]
    [System.Text.Json.Serialization.JsonPropertyName("stepSize")]
    public double? StepSize { get; set; }

    [JsonProperty("displayPrecision")]
    [System.Text.Json.Serialization.JsonPropertyName("displayPrecision")]
    public double? DisplayPrecision { get; set; }

    [JsonProperty("enum")]
    [System.Text.Json.Serialization.JsonPropertyName("enum")]
    public EnumView Enum { get; set; }

    [JsonProperty("range")]
    [System.Text.Json.Serialization.JsonPropertyName("range")]
    public RangeView Range { get; set; }

    [JsonProperty("isActionAbstract")]
    [System.Text.Json.Serialization.JsonPropertyName("isActionAbstract")]
    public bool IsActionAbstract { get; set; }

    [JsonProperty("overrides")]
    [System.Text.Json.Serialization.JsonPropertyName("overrides")]
    public List<string> Overrides { get; set; }

    /// <summary>
    /// This is the parser's SemanticType, not the protocol enum; the converting constructor maps
    /// between them through GetSemanticType.
    /// </summary>
    [JsonProperty("semanticType")]
    [System.Text.Json.Serialization.JsonPropertyName("semanticType")]
    public SemanticType SemanticType { get; set; }

    [JsonProperty("isAnnotation")]
    [System.Text.Json.Serialization.JsonPropertyName("isAnnotation")]
    public bool IsAnnotation { get; set; }

    [JsonProperty("isCalculated")]
    [System.Text.Json.Serialization.JsonPropertyName("isCalculated")]
    public bool IsCalculated { get; set; }

    [JsonProperty("defaultValue")]
    [System.Text.Json.Serialization.JsonPropertyName("defaultValue")]
    public string DefaultValue { get; set; }

    [JsonProperty("details")]
    [System.Text.Json.Serialization.JsonPropertyName("details")]
    public List<ProfilePropertyDetailView> Details { get; set; }

    public ProfilePropertyView()
    {
    }

    /// <summary>
    /// property and its PropertyDetails are dereferenced without checks, so both must be non-null;
    /// a null property.Type is tolerated and leaves every type-derived field at its default.
    /// </summary>
    public ProfilePropertyView(ProfileProperty property)
    {
        Id = property.Id;
        // Name takes LongName, so the client sees the long form under the name key.
        Name = property.LongName;
        // Type is a non-nullable enum, so with no type object it keeps its default enum value
        // rather than null.
        if (property.Type != null)
        {
            Type = property.Type.Type;
        }
        IsInherited = property.IsInherited;
        HasConversion = property.HasConversion;
        UnitOfMeasure = property.Type?.UnitOfMeasure;
        PreferredMetricUnits = property.Type?.PreferredMetricUnits;
        PreferredImperialUnits = property.Type?.PreferredImperialUnits;
        MaxStringLength = property.Type?.MaxStringLength;
        StepSize = property.Type?.StepSize;
        // Range and Enum are built only when the source values exist; otherwise they stay null and
        // serialize as null.
        Range = property.Type?.RangeValues == null ? null : new RangeView(property.Type.RangeValues);
        Enum = property.Type?.EnumValues == null ? null : new EnumView(property.Type.EnumValues);
        IsActionAbstract = property.IsActionAbstract;
        Overrides = property.Overrides;
        SemanticType = GetSemanticType(property.SemanticType);
        StepSize = property.Type?.StepSize;
        IsAnnotation = property.IsAnnotation;
        IsCalculated = property.IsCalculated;
        DefaultValue = property.Type?.DefaultValue;
        ContainerPropertyType = property.ContainerPropertyType;
        // Details is always a fresh list, empty when the property has no details, so it is never
        // null after this constructor.
        Details = new List<ProfilePropertyDetailView>();
        foreach (var propertyDetail in property.PropertyDetails.Values)
        {
            Details.Add(new ProfilePropertyDetailView(propertyDetail));
        }

        // DisplayPrecision stays null when the text is missing or whitespace. With a culture that
        // uses a dot as decimal separator, "0.01" becomes 0.01; text that double.TryParse rejects
        // leaves the out value at 0, and that 0 is still assigned. Parsing follows the current
        // culture's number format.
        if (!string.IsNullOrWhiteSpace(property.Type?.DisplayPrecision))
        {
            double.TryParse(property.Type?.DisplayPrecision, out var displayPrecision);
            DisplayPrecision = displayPrecision;
        }
    }

    /// <summary>
    /// Maps eight DataPointSemanticType members to their SemanticType counterparts, and every other
    /// value falls to SemanticType.Default. For example, HardwareModel becomes modelId, Fqdn
    /// becomes FQDN and MacAddress becomes macaddress.
    /// </summary>
    public static SemanticType GetSemanticType(DataPointSemanticType semanticType)
    {
        switch (semanticType)
        {
            case DataPointSemanticType.Fqdn:
                return SemanticType.FQDN;
            case DataPointSemanticType.IPv4:
                return SemanticType.IPv4;
            case DataPointSemanticType.IPv6:
                return SemanticType.IPv6;
            case DataPointSemanticType.MacAddress:
                return SemanticType.macaddress;
            case DataPointSemanticType.SerialNumber:
                return SemanticType.serialnumber;
            case DataPointSemanticType.HardwareModel:
                return SemanticType.modelId;
            case DataPointSemanticType.Manufacturer:
                return SemanticType.manufacturer;
            case DataPointSemanticType.FirmwareVersion:
                return SemanticType.firmwareVersion;
            default:
                return SemanticType.Default;
        }
    }
}
