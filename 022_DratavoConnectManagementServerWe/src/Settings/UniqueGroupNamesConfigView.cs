/*
 * Wraps the stored unique-group-names setting, a single enabled flag, in a JSON view.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using ConfigModel = Dratavo.Connect.ManagementServer.DataStructures.Settings.UniqueGroupNamesConfig;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class UniqueGroupNamesConfigView
{
    public UniqueGroupNamesConfigView()
    {
    }

    public UniqueGroupNamesConfigView(ConfigModel defaultRoleConfig)
    {
        Enabled = defaultRoleConfig.Enabled;
    }

    /// <summary>
    /// Nullable, so a request that omits enabled leaves it null rather than false.
    /// </summary>
    [JsonProperty("enabled"), JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }
}
