/*
 * Body that lists request-id and device-id pairs under "data". The list starts empty, so a body
 * without "data" gives an empty list.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Bodies
{
    public class GetAsyncDeviceStateRequestBody
    {
        [JsonPropertyName("data")]
        public List<RequestDeviceIdMap> RequestIdsAndDeviceIds { get; set; } = new List<RequestDeviceIdMap>();
    }
}
