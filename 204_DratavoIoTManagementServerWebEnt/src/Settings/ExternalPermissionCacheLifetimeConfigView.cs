using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.WebEntities.Settings;

/// <summary>
/// Settings view for how long external permissions stay cached, in minutes.
/// </summary>
public class ExternalPermissionCacheLifetimeConfigView
{
    public ExternalPermissionCacheLifetimeConfigView()
    {
    }

    public ExternalPermissionCacheLifetimeConfigView(ExternalPermissionCacheLifetimeConfig config)
    {
        // Copied as is; no range check is made here.
        ExternalPermissionCacheLifetimeMinutes = config.ExternalPermissionCacheLifetimeMinutes;
    }

    [JsonProperty("externalPermissionCacheLifetimeMinutes")]
    [JsonPropertyName("externalPermissionCacheLifetimeMinutes")]
    public int ExternalPermissionCacheLifetimeMinutes { get; set; }
}
