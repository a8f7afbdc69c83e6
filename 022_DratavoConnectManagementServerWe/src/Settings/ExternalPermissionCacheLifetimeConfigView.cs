/*
 * Carries the external-permission cache lifetime, in minutes, between the stored settings object
 * and JSON. Newtonsoft.Json and System.Text.Json both use the same camelCase key for it.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class ExternalPermissionCacheLifetimeConfigView
{
    public ExternalPermissionCacheLifetimeConfigView()
    {
    }

    /// <summary>
    /// Copies the single value from the stored config, so a null config throws
    /// NullReferenceException.
    /// </summary>
    public ExternalPermissionCacheLifetimeConfigView(ExternalPermissionCacheLifetimeConfig config)
    {
        ExternalPermissionCacheLifetimeMinutes = config.ExternalPermissionCacheLifetimeMinutes;
    }

    [JsonProperty("externalPermissionCacheLifetimeMinutes")]
    [JsonPropertyName("externalPermissionCacheLifetimeMinutes")]
    public int ExternalPermissionCacheLifetimeMinutes { get; set; }
}
