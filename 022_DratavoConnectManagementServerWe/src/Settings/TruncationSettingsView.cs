/*
 * Converts truncation settings both ways: the constructor reads a model into this view, and
 * ToTruncationSettings builds a model from it. Both mappings list the same five fields, so a field
 * added to one must be added to the other or it is lost on the round trip.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using ConfigModel = Dratavo.Connect.ManagementServer.DataStructures.Settings.TimeUnit;
using TruncationSettingsModel = Dratavo.Connect.ManagementServer.DataStructures.Settings.TruncationSettings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class TruncationSettingsView
{
    public TruncationSettingsView()
    {
    }

    public TruncationSettingsView(TruncationSettingsModel truncationSettings)
    {
        Enabled = truncationSettings.Enabled;
        TimeValue = truncationSettings.TimeValue;
        TimeUnit = truncationSettings.TimeUnit;
        SizeInGb = truncationSettings.SizeInGb;
        Archive = truncationSettings.Archive;
    }

    /// <summary>
    /// Returns a new model on each call, not tied to any model this view was built from; values
    /// pass through unchecked.
    /// </summary>
    public TruncationSettingsModel ToTruncationSettings() =>
        new TruncationSettingsModel
        {
            Enabled = Enabled,
            TimeValue = TimeValue,
            TimeUnit = TimeUnit,
            SizeInGb = SizeInGb,
            Archive = Archive
        };

    [JsonProperty("enabled"), JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("timeValue"), JsonPropertyName("timeValue")]
    public int TimeValue { get; set; }

    [JsonProperty("timeUnit"), JsonPropertyName("timeUnit")]
    public ConfigModel TimeUnit { get; set; }

    [JsonProperty("sizeInGb"), JsonPropertyName("sizeInGb")]
    public double SizeInGb { get; set; }

    [JsonProperty("archive"), JsonPropertyName("archive")]
    public bool Archive { get; set; }
}
