/*
 * Describes one input field of an action form: its id and display name, hint, default value, data
 * type and the constraints that may apply to it. Enum and Range are object-valued constraints,
 * while MaxStringLength, StepSize and ArgSemanticType are nullable, so an absent JSON value stays
 * null instead of becoming zero. Units are plain strings for the measured unit plus metric and
 * imperial preferences. Every property is named for both Newtonsoft.Json and System.Text.Json, so
 * either serializer uses the same camelCase keys.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;

public class ActionFormInputView
{
    [JsonProperty("inputId")]
    [System.Text.Json.Serialization.JsonPropertyName("inputId")]
    public string InputId { get; set; }

    [JsonProperty("inputName")]
    [System.Text.Json.Serialization.JsonPropertyName("inputName")]
    public string InputName { get; set; }

    [JsonProperty("hint")]
    [System.Text.Json.Serialization.JsonPropertyName("hint")]
    public string Hint { get; set; }

    /// <summary>
    /// Held as text whatever Type says, so a numeric or boolean default travels in its string form.
    /// </summary>
    [JsonProperty("defaultValue")]
    [System.Text.Json.Serialization.JsonPropertyName("defaultValue")]
    public string DefaultValue { get; set; }

    [JsonProperty("type")]
    [System.Text.Json.Serialization.JsonPropertyName("type")]
    public PropertyType Type { get; set; }

    /// <summary>
    /// The JSON key is the C# keyword enum; the property is named Enum and the attributes keep the
    /// lowercase key.
    /// </summary>
    [JsonProperty("enum")]
    [System.Text.Json.Serialization.JsonPropertyName("enum")]
    public EnumView Enum { get; set; }

    [JsonProperty("range")]
    [System.Text.Json.Serialization.JsonPropertyName("range")]
    public RangeView Range { get; set; }

    [JsonProperty("unitOfMeasure")]
    [System.Text.Json.Serialization.JsonPropertyName("unitOfMeasure")]
    public string UnitOfMeasure { get; set; }

    [JsonProperty("preferredMetricUnits")]
    [System.Text.Json.Serialization.JsonPropertyName("preferredMetricUnits")]
    public string PreferredMetricUnits { get; set; }

    [JsonProperty("preferredImperialUnits")]
    [System.Text.Json.Serialization.JsonPropertyName("preferredImperialUnits")]
    public string PreferredImperialUnits { get; set; }

    [JsonProperty("optional")]
    [System.Text.Json.Serialization.JsonPropertyName("optional")]
    public bool Optional { get; set; }

    [JsonProperty("maxStringLength")]
    [System.Text.Json.Serialization.JsonPropertyName("maxStringLength")]
    public uint? MaxStringLength { get; set; }

    [JsonProperty("secret")]
    [System.Text.Json.Serialization.JsonPropertyName("secret")]
    public bool Secret { get; set; }

    [JsonProperty("stepSize")]
    [System.Text.Json.Serialization.JsonPropertyName("stepSize")]
    public double? StepSize { get; set; }

    [JsonProperty("argSemanticType")]
    [System.Text.Json.Serialization.JsonPropertyName("argSemanticType")]
    public ArgSemanticType? ArgSemanticType { get; set; }
}
