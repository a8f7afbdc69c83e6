/*
 * Wraps one on/off flag under JSON key enabled, false by default.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings;

public class AuditLogConfig
{
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
}
