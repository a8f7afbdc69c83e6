/*
 * Carries edits to firmware metadata: version, device type ids, models, removal date, description
 * and a flag about version validation.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class FirmwareMetadataUpdateView
{
  [JsonProperty("version")]
  [JsonPropertyName("version")]
  public string Version { get; set; }

  /// <summary>
  /// Collections of ids and model strings; null means the field was omitted.
  /// </summary>
  [JsonProperty("deviceTypeIds")]
  [JsonPropertyName("deviceTypeIds")]
  public ICollection<int> DeviceTypeIds { get; set; }

  [JsonProperty("models")]
  [JsonPropertyName("models")]
  public ICollection<string> Models { get; set; }

  [JsonProperty("removalDate")]
  [JsonPropertyName("removalDate")]
  public DateTimeOffset? RemovalDate { get; set; }

  /// <summary>
  /// False when omitted, so the default keeps version validation in place.
  /// </summary>
  [JsonProperty("saveWithoutVersionValidation")]
  [JsonPropertyName("saveWithoutVersionValidation")]
  public bool SaveWithoutVersionValidation { get; set; }

  [JsonProperty("description")]
  [JsonPropertyName("description")]
  public string Description { get; set; }
}
