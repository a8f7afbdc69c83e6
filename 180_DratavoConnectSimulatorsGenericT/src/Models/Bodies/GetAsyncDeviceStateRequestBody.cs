/*
 * Body holding RequestDeviceIdMap entries under data; omitting data leaves an empty list rather
 * than null.
 */
using Dratavo.Connect.Common;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Bodies
{
    public class GetAsyncDeviceStateRequestBody
    {
        [JsonPropertyName("data")]
        public List<RequestDeviceIdMap> RequestIdsAndDeviceIds { get; set; } = new();
    }
}
