using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using McJson = System.Text.Json.Serialization.JsonConverterAttribute;
using McStringEnumConverter = System.Text.Json.Serialization.JsonStringEnumConverter;

namespace Dratavo.Connect.ManagementServer.WebEntities.ChartEntities
{
    /// <summary>
    /// The kind of chart to be rendered.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [McJson(typeof(McStringEnumConverter))]
    public enum ChartType
    {
        /// <summary>
        /// Area
        /// </summary>
        Area = 0,
        /// <summary>
        /// Donut
        /// </summary>
        Donut = 1
    }
}
