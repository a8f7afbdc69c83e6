/*
 * Carries one integer setting under JSON key externalPermissionCacheLifetimeMinutes; an absent key
 * leaves zero.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class ExternalPermissionCacheLifetimeConfig
{
    [JsonPropertyName("externalPermissionCacheLifetimeMinutes")]
    public int ExternalPermissionCacheLifetimeMinutes { get; set; }
}
