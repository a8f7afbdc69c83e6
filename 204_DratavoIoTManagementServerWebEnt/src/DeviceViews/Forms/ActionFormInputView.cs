/*
 * Describes one input of a device action for JSON: its id, name and hint, its data type, optional
 * enum or range constraints, units, and limits such as length and step size. Every key is declared
 * for both Newtonsoft and System.Text.Json.
 */
using Newtonsoft.Json;
using Dratavo.IoT.Common.Definitions.DataTypes;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Forms
{
    public class ActionFormInputView
    {
        [JsonProperty("inputId")]
        [JsonPropertyName("inputId")]
        public string InputId { get; set; }

        [JsonProperty("inputName")]
        [JsonPropertyName("inputName")]
        public string InputName { get; set; }

        [JsonProperty("hint")]
        [JsonPropertyName("hint")]
        public string Hint { get; set; }

        /// <summary>
        /// Held as a string whatever the Type is, so numeric or boolean defaults arrive in text
        /// form.
        /// </summary>
        [JsonProperty("defaultValue")]
        [JsonPropertyName("defaultValue")]
        public string DefaultValue { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public PropertyType Type { get; set; }

        [JsonProperty("enum")] 
        [JsonPropertyName("enum")]
        public EnumView Enum { get; set; }

        [JsonProperty("range")] 
        [JsonPropertyName("range")]
        public RangeView Range { get; set; }

        [JsonProperty("unitOfMeasure")]
        [JsonPropertyName("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }

        [JsonProperty("preferredMetricUnits")]
        [JsonPropertyName("preferredMetricUnits")]
        public string PreferredMetricUnits { get; set; }

        [JsonProperty("preferredImperialUnits")]
        [JsonPropertyName("preferredImperialUnits")]
        public string PreferredImperialUnits { get; set; }

        /// <summary>
        /// A plain bool, so an absent key reads as false.
        /// </summary>
        [JsonProperty("optional")]
        [JsonPropertyName("optional")]
        public bool Optional { get; set; }

        /// <summary>
        /// Unsigned and nullable: no negative length can be held, and null means none was set.
        /// </summary>
        [JsonProperty("maxStringLength")]
        [JsonPropertyName("maxStringLength")]
        public uint? MaxStringLength { get; set; }

        [JsonProperty("secret")]
        [JsonPropertyName("secret")]
        public bool Secret { get; set; }

        /// <summary>
        /// Nullable, so a missing step size stays distinct from a step of zero.
        /// </summary>
        [JsonProperty("stepSize")]
        [JsonPropertyName("stepSize")]
        public double? StepSize { get; set; }

        [JsonProperty("argSemanticType")]
        [JsonPropertyName("argSemanticType")]
        public ArgSemanticType? ArgSemanticType { get; set; }
    }
}
