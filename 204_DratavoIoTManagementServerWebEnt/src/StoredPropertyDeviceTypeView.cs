/*
 * Holds the device-type side of a stored property: the type ids and action name that
 * StoredPropertyView reads and writes through its own flat properties.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class StoredPropertyDeviceTypeView
{
    [JsonProperty("deviceTypeIds")]
    [JsonPropertyName("deviceTypeIds")]
    public int[] DeviceTypeIds { get; set; }

    [JsonProperty("actionName")]
    [JsonPropertyName("actionName")]
    public string ActionName { get; set; }
}
