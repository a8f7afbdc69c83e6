/*
 * Carries a firmware package URL and a package type, bound to the JSON names url and pkg_type.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia.DTO
{
    public class InstallFirmwareDTO
    {
        [JsonPropertyName("url")]
        public Uri File { get; set; }

        [JsonPropertyName("pkg_type")]
        public string PackageType { get; set; }
    }
}
