/*
 * Time buckets for chart data, from Second up to Year.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.IoT.ManagementServer.WebEntities.ChartEntities
{
    /// <summary>
    /// Both JSON libraries write these members as names such as "Hour", not as numbers.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ChartTimeInterval
    {
        Second,

        Minute,

        Hour,

        Day,

        Week,

        Month,

        Year
    }
}
