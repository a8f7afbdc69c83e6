/*
 * Builds the API view of a stored firmware file, copying its metadata and flattening the
 * device-type and model link collections to plain lists. Device type names come from the caller,
 * not from the firmware entity.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using SystemFirmwareFile = Dratavo.IoT.ManagementServer.DataStructures.FirmwareFiles.FirmwareFile;

namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;

public class FirmwareFileView
{
    /// <summary>
    /// The parameterless constructor leaves the three collections null, unlike the mapping
    /// constructor.
    /// </summary>
    public FirmwareFileView()
    {
    }

    public FirmwareFileView(SystemFirmwareFile firmware, IEnumerable<string> deviceTypeNames)
    {
        Id = firmware.Id;
        Name = firmware.Name;
        Token = firmware.Token;
        Size = firmware.Size;
        // The file store location is exposed under the url name.
        Url = firmware.FileStoreLocation;
        LastModified = firmware.LastModified;
        RemovalDate = firmware.RemovalDate;
        Version = firmware.Version;
        // A null link collection becomes an empty array, so the JSON shows [] rather than null.
        // Select is lazy: the ids are read from the entity's collection when the view is
        // enumerated or serialized, not here.
        DeviceTypeIds = firmware.FirmwareFileToDeviceTypes?.Select(x => x.DeviceTypeId) ?? Array.Empty<int>();
        // Example: a null deviceTypeNames argument serializes as "deviceTypeNames": [].
        DeviceTypeNames = deviceTypeNames ?? Array.Empty<string>();
        // Same null-to-empty rule and deferred reading as DeviceTypeIds.
        Models = firmware.FirmwareFileToModels?.Select(x => x.Model) ?? Array.Empty<string>();
        Extension = firmware.Extension;
        IsRemoved = firmware.IsRemoved;
        Description = firmware.Description;
    }

    [JsonProperty("id"), JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("name"), JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("token"), JsonPropertyName("token")]
    public string Token { get; set; }

    [JsonProperty("url"), JsonPropertyName("url")]
    public string Url { get; set; }

    [JsonProperty("size"), JsonPropertyName("size")]
    public long Size { get; set; }

    [JsonProperty("lastModified"), JsonPropertyName("lastModified")]
    public DateTimeOffset LastModified { get; set; }

    [JsonProperty("removalDate"), JsonPropertyName("removalDate")]
    public DateTimeOffset? RemovalDate { get; set; }

    [JsonProperty("version"), JsonPropertyName("version")]
    public string Version { get; set; }

    [JsonProperty("deviceTypeIds"), JsonPropertyName("deviceTypeIds")]
    public IEnumerable<int> DeviceTypeIds { get; set; }

    [JsonProperty("deviceTypeNames"), JsonPropertyName("deviceTypeNames")]
    public IEnumerable<string> DeviceTypeNames { get; set; }

    [JsonProperty("models"), JsonPropertyName("models")]
    public IEnumerable<string> Models { get; set; }

    [JsonProperty("extension"), JsonPropertyName("extension")]
    public string Extension { get; set; }

    [JsonProperty("isRemoved"), JsonPropertyName("isRemoved")]
    public bool IsRemoved { get; set; }

    [JsonProperty("description"), JsonPropertyName("description")]
    public string Description { get; set; }
}
