/*
 * Serializable switch for automatic logout, read and written under JSON key enabled.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class AutoLogoutConfig
{
    [JsonPropertyName("enabled")] public bool Enabled { get; set; }
}
