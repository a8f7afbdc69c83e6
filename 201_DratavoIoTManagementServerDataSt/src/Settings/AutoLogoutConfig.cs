/*
 * A single boolean under JSON key enabled; it starts false when absent.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings;

public class AutoLogoutConfig
{
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
}
