/*
 * Carries minimum and maximum values between the web layer and the protocol data model's Range.
 * The constructor and ConvertToDataStructure copy the two strings in opposite directions.
 */
using Newtonsoft.Json;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.ProtocolDefinitions.Models.Data;
using Range = Dratavo.IoT.ProtocolDefinitions.Models.Data.Range;
using SystemJson = System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class RangeView
    {
        public RangeView()
        {
        }

        public RangeView(Range range)
        {
            // With a null range, both the maximum and minimum stay null instead of throwing.
            MaxValue = range?.MaxValue;
            MinValue = range?.MinValue;
        }

        /// <summary>
        /// Only the System.Text.Json side passes values through AutoNumberToStringConverter; the
        /// Newtonsoft side has no converter on this property.
        /// </summary>
        [JsonProperty("maxValue")]
        [SystemJson.JsonPropertyName("maxValue"), SystemJson.JsonConverter(typeof(AutoNumberToStringConverter))]
        public string MaxValue { get; set; }

        [JsonProperty("minValue")]
        [SystemJson.JsonPropertyName("minValue"), SystemJson.JsonConverter(typeof(AutoNumberToStringConverter))]
        public string MinValue { get; set; }

        /// <summary>
        /// Builds a new Range from the two strings and does no parsing or comparison, so a minimum
        /// above the maximum passes through unchanged.
        /// </summary>
        public Range ConvertToDataStructure()
        {
            return new Range
            {
                MaxValue = MaxValue,
                MinValue = MinValue
            };
        }
    }
}
