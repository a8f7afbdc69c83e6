/*
 * Maps a stored firmware file and the names of its device types to a view. Missing related
 * collections become empty sequences, so the view's lists are not null after mapping.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;

using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class FirmwareFileView
{
  /// <summary>
  /// Parameterless so serializers can build the view and fill it from JSON.
  /// </summary>
  public FirmwareFileView()
  {
  }

  public FirmwareFileView(FirmwareFile firmware, IEnumerable<string> deviceTypeNames)
  {
    this.Id = firmware.Id;
    this.Name = firmware.Name;
    this.Token = firmware.Token;
    this.Size = firmware.Size;
    // Url takes the file store location from the entity, not a separately built link.
    this.Url = firmware.FileStoreLocation;
    this.LastModified = firmware.LastModified;
    this.RemovalDate = firmware.RemovalDate;
    this.Version = firmware.Version;
    // Select is lazy, so ids are read from the entity's collection when the view is enumerated,
    // for example during serialization. A null navigation collection gives an empty array.
    this.DeviceTypeIds = firmware.FirmwareFileToDeviceTypes?.Select(x => x.DeviceTypeId) ?? Array.Empty<int>();
    // A null name list is replaced by an empty array, so deviceTypeNames is written as [] rather
    // than null.
    this.DeviceTypeNames = deviceTypeNames ?? Array.Empty<string>();
    // Lazy in the same way as DeviceTypeIds; a null collection gives an empty array.
    this.Models = firmware.FirmwareFileToModels?.Select(x => x.Model) ?? Array.Empty<string>();
    this.Extension = firmware.Extension;
    this.IsRemoved = firmware.IsRemoved;
    this.Description = firmware.Description;
  }

  [JsonProperty("id")]
  [JsonPropertyName("id")]
  public int Id { get; set; }

  [JsonProperty("name")]
  [JsonPropertyName("name")]
  public string Name { get; set; }

  [JsonProperty("token")]
  [JsonPropertyName("token")]
  public string Token { get; set; }

  [JsonProperty("url")]
  [JsonPropertyName("url")]
  public string Url { get; set; }

  [JsonProperty("size")]
  [JsonPropertyName("size")]
  public long Size { get; set; }

  [JsonProperty("lastModified")]
  [JsonPropertyName("lastModified")]
  public DateTimeOffset LastModified { get; set; }

  /// <summary>
  /// Null means no removal date is set, as opposed to a specific removal time.
  /// </summary>
  [JsonProperty("removalDate")]
  [JsonPropertyName("removalDate")]
  public DateTimeOffset? RemovalDate { get; set; }

  [JsonProperty("version")]
  [JsonPropertyName("version")]
  public string Version { get; set; }

  [JsonProperty("deviceTypeIds")]
  [JsonPropertyName("deviceTypeIds")]
  public IEnumerable<int> DeviceTypeIds { get; set; }

  [JsonProperty("deviceTypeNames")]
  [JsonPropertyName("deviceTypeNames")]
  public IEnumerable<string> DeviceTypeNames { get; set; }

  [JsonProperty("models")]
  [JsonPropertyName("models")]
  public IEnumerable<string> Models { get; set; }

  [JsonProperty("extension")]
  [JsonPropertyName("extension")]
  public string Extension { get; set; }

  /// <summary>
  /// Copied as stored, with no comparison against RemovalDate here.
  /// </summary>
  [JsonProperty("isRemoved")]
  [JsonPropertyName("isRemoved")]
  public bool IsRemoved { get; set; }

  [JsonProperty("description")]
  [JsonPropertyName("description")]
  public string Description { get; set; }
}
