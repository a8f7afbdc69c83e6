/*
 * Carries the file removal delay, in days, from the stored config to JSON and back, under one key
 * for both serializers.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class FileStoreFileRemovalConfigView
{
    public FileStoreFileRemovalConfigView()
    {
    }

    public FileStoreFileRemovalConfigView(FileStoreFileRemovalConfig config)
    {
        FileRemovalDelayDays = config.FileRemovalDelayDays;
    }

    /// <summary>
    /// Nullable, so a config with no delay set serializes as null rather than 0.
    /// </summary>
    [JsonProperty("fileRemovalDelayDays")]
    [JsonPropertyName("fileRemovalDelayDays")]
    public int? FileRemovalDelayDays { get; set; }
}
