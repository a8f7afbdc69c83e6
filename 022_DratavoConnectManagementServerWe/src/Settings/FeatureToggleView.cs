/*
 * Carries one feature toggle between the settings data and web JSON, copying its name and on or
 * off flag under camelCase names both serializers use.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

/// <summary>
/// View of one named feature switch and whether it is on.
/// </summary>
public class FeatureToggleView
{
    public FeatureToggleView()
    {
    }

    public FeatureToggleView(FeatureToggle featureToggle)
    {
        // A null featureToggle throws here, since its members are read without a check.
        ToggleName = featureToggle.ToggleName;
        IsEnabled  = featureToggle.IsEnabled;
    }

    [JsonProperty("toggleName")]
    [JsonPropertyName("toggleName")]
    public string ToggleName { get; set; }

    [JsonProperty("isEnabled")]
    [JsonPropertyName("isEnabled")]
    public bool IsEnabled { get; set; }
}
