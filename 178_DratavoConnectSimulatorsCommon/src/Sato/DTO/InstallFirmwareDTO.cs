/*
 * Holds a firmware package location and its package type, bound to the url and pkg_type JSON keys.
 */
namespace Dratavo.Connect.Simulators.Common.Sato.DTO;

using System;
using System.Text.Json.Serialization;

public class InstallFirmwareDTO
{
    [JsonPropertyName("url")]
    public Uri File { get; set; }

    [JsonPropertyName("pkg_type")]
    public string PackageType { get; set; }
}
