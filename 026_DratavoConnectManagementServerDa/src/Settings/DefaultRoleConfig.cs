/*
 * Nullable role id, so the JSON can leave the default role unset.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class DefaultRoleConfig
{
    [JsonPropertyName("defaultRoleId")] public int? DefaultRoleId { get; set; }
}
