/*
 * Binds a firmware upload: the file plus an optional removal date and description.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;

using Microsoft.AspNetCore.Http;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class FirmwareFileUploadView
{
  /// <summary>
  /// An IFormFile, so the file arrives as a multipart form part, not as JSON text.
  /// </summary>
  [JsonProperty("file")]
  [JsonPropertyName("file")]
  public IFormFile File { get; set; }

  [JsonProperty("removalDate")]
  [JsonPropertyName("removalDate")]
  public DateTimeOffset? RemovalDate { get; set; }

  [JsonProperty("description")]
  [JsonPropertyName("description")]
  public string Description { get; set; }
}
