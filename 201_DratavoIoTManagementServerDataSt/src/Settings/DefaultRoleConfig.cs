/*
 * One optional role Id; null when the key is missing.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings;

public class DefaultRoleConfig
{
    [JsonPropertyName("defaultRoleId")]
    public int? DefaultRoleId { get; set; }
}
