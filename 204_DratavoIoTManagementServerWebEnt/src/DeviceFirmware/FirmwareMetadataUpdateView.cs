/*
 * Request body that updates a firmware file's metadata: version, device-type ids, models, removal
 * date and description, with fixed wire names for both JSON serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;

public class FirmwareMetadataUpdateView
{
    [JsonProperty(propertyName: "version"), JsonPropertyName("version")]
    public string Version { get; set; }

    /// <summary>
    /// These collections stay null when the request omits them.
    /// </summary>
    [JsonProperty(propertyName: "deviceTypeIds"), JsonPropertyName("deviceTypeIds")]
    public ICollection<int> DeviceTypeIds { get; set; }

    [JsonProperty(propertyName: "models"), JsonPropertyName("models")]
    public ICollection<string> Models { get; set; }

    [JsonProperty(propertyName: "removalDate"), JsonPropertyName("removalDate")]
    public DateTimeOffset? RemovalDate { get; set; }

    /// <summary>
    /// An omitted field deserializes as false; only an explicit true sets it.
    /// </summary>
    [JsonProperty(propertyName: "saveWithoutVersionValidation"), JsonPropertyName("saveWithoutVersionValidation")]
    public bool SaveWithoutVersionValidation { get; set; }

    [JsonProperty(propertyName: "description"), JsonPropertyName("description")]
    public string Description { get; set; }
}
