/*
 * Describes the data type of a profile or state property: base type, allowed enum values or range,
 * read and write flags, units, display precision, string length, step size and a default. Every
 * member carries the same name for DataContract, System.Text.Json and Newtonsoft.Json attributes,
 * so the JSON keys stay the same whichever serializer is used.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Data;
using Range = Dratavo.Connect.ProtocolDefinitions.Models.Data.Range;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    public class ResourceType
    {
        [DataMember(Name = "type"), JsonPropertyName("type")]
        [Newtonsoft.Json.JsonProperty("type")]
        public Dratavo.Connect.Common.Definitions.DataTypes.PropertyType Type { get; set; }
        [DataMember(Name = "enumValues"), JsonPropertyName("enumValues")]
        [Newtonsoft.Json.JsonProperty("enumValues")]
        public Enum EnumValues { get; set; }
        [DataMember(Name = "rangeValues"), JsonPropertyName("rangeValues")]
        [Newtonsoft.Json.JsonProperty("rangeValues")]
        public Range RangeValues { get; set; }
        [DataMember(Name = "readable"), JsonPropertyName("readable")]
        [Newtonsoft.Json.JsonProperty("readable")]
        public bool Readable { get; set; }
        [DataMember(Name = "writable"), JsonPropertyName("writable")]
        [Newtonsoft.Json.JsonProperty("writable")]
        public bool Writable { get; set; }
        [DataMember(Name = "unitOfMeasure"), JsonPropertyName("unitOfMeasure")]
        [Newtonsoft.Json.JsonProperty("unitOfMeasure")]
        public string UnitOfMeasure { get; set; }
        [DataMember(Name = "displayPrecision"), JsonPropertyName("displayPrecision")]
        [Newtonsoft.Json.JsonProperty("displayPrecision")]
        public string DisplayPrecision { get; set; }
        [DataMember(Name = "preferredMetricUnits"), JsonPropertyName("preferredMetricUnits")]
        [Newtonsoft.Json.JsonProperty("preferredMetricUnits")]
        public string PreferredMetricUnits { get; set; }
        [DataMember(Name = "preferredImperialUnits"), JsonPropertyName("preferredImperialUnits")]
        [Newtonsoft.Json.JsonProperty("preferredImperialUnits")]
        public string PreferredImperialUnits { get; set; }
        [DataMember(Name = "maxStringLength"), JsonPropertyName("maxStringLength")]
        [Newtonsoft.Json.JsonProperty("maxStringLength")]
        public uint? MaxStringLength { get; set; }
        [DataMember(Name = "stepSize"), JsonPropertyName("stepSize")]
        [Newtonsoft.Json.JsonProperty("stepSize")]
        public double? StepSize { get; set; }
        [DataMember(Name = "defaultValue"), JsonPropertyName("defaultValue")]
        [Newtonsoft.Json.JsonProperty("defaultValue")]
        public string DefaultValue { get; set; }
    }
}
