/*
 * Maps the stored Snap settings, an address and an on/off flag, to a JSON view with fixed
 * camelCase names.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using ConfigModel = Dratavo.Connect.ManagementServer.DataStructures.Settings.SnapConfig;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class SnapConfigView
{
    public SnapConfigView()
    {
    }

    public SnapConfigView(ConfigModel snapConfig)
    {
        Url = snapConfig.Url;
        Enabled = snapConfig.Enabled;
    }

    /// <summary>
    /// After the parameterless constructor this stays null until it is set, despite the null!
    /// initializer.
    /// </summary>
    [JsonProperty("url"), JsonPropertyName("url")]
    public string Url { get; set; } = null!;

    [JsonProperty("enabled"), JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
}
