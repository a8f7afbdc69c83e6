/*
 * Carries a range's maximum and minimum as strings between the web layer and the Range data
 * structure, and converts them in both directions.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;
using JsonConverterAttribute = System.Text.Json.Serialization.JsonConverterAttribute;
using Range = Dratavo.Connect.ProtocolDefinitions.Models.Data.Range;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    public class RangeView
    {
        public RangeView()
        {
        }

        /// <summary>
        /// A null range gives a view with both bounds null instead of throwing.
        /// </summary>
        public RangeView(Range range)
        {
            MaxValue = range?.MaxValue;
            MinValue = range?.MinValue;
        }
        
        [JsonProperty("maxValue")]
        [JsonPropertyName("maxValue")]
        [JsonConverter(typeof(Common.Json.AutoNumberToStringConverter))]
        public string MaxValue { get; set; }

        [JsonProperty("minValue")]
        [JsonPropertyName("minValue")]
        [JsonConverter(typeof(Common.Json.AutoNumberToStringConverter))]
        public string MinValue { get; set; }

        /// <summary>
        /// Builds a fresh Range from the current string bounds; a bound that is null stays null.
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
