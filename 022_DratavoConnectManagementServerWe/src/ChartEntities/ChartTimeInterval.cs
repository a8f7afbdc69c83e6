using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using McJson = System.Text.Json.Serialization.JsonConverterAttribute;
using McStringEnumConverter = System.Text.Json.Serialization.JsonStringEnumConverter;

namespace Dratavo.Connect.ManagementServer.WebEntities.ChartEntities
{
    /// <summary>
    /// The time interval to return
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [McJson(typeof(McStringEnumConverter))]
    public enum ChartTimeInterval
    {
        /// <summary>
        /// Second
        /// </summary>
        Second = 0,

        /// <summary>
        /// Minute
        /// </summary>
        Minute = 1,

        /// <summary>
        /// Hour
        /// </summary>
        Hour = 2,

        /// <summary>
        /// Day
        /// </summary>
        Day = 3,

        /// <summary>
        /// Week
        /// </summary>
        Week = 4,

        /// <summary>
        /// Month
        /// </summary>
        Month = 5,

        /// <summary>
        /// Year
        /// </summary>
        Year = 6
    }
}
