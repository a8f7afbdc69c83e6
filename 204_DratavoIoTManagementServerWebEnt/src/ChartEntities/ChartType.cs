/*
 * Chart kinds: Area or Donut.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dratavo.IoT.ManagementServer.WebEntities.ChartEntities
{
    /// <summary>
    /// Both JSON libraries write names, so renaming a member changes the JSON.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ChartType
    {
        Area,
        Donut
    }
}
