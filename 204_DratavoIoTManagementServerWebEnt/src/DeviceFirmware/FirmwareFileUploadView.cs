/*
 * Upload request for a firmware file: the file itself as an ASP.NET Core IFormFile, plus an
 * optional removal date and description.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.DeviceFirmware;

public class FirmwareFileUploadView
{
    [JsonProperty(propertyName: "file"), JsonPropertyName("file")]
    public IFormFile File { get; set; }

    [JsonProperty(propertyName: "removalDate"), JsonPropertyName("removalDate")]
    public DateTimeOffset? RemovalDate { get; set; }

    [JsonProperty(propertyName: "description"), JsonPropertyName("description")]
    public string? Description { get; set; }
}
