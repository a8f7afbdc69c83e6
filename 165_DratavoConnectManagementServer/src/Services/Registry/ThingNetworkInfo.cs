/*
 * One element of the registry's things/info array, pairing a device UUID and data ID with its
 * ThingInfo and the time it last sent data.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.Services.Registry;

public class ThingNetworkInfo
{
    [JsonPropertyName("thingDataId")]
    public long ThingDataId { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("lastSetDataFromThing")]
    public DateTimeOffset? LastSetDataFromThing { get; set; }

    [JsonPropertyName("thingInfo")]
    public ThingInfo ThingInfo { get; set; }

    public override string ToString()
    {
        return $"uuid:{Uuid} {ThingInfo} from {LastSetDataFromThing?.ToString("yyyy-MM-dd HH:mm:ss")}";
    }
}
