/*
 * Holds one nullable day count under key fileRemovalDelayDays; absent stays null.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class FileStoreFileRemovalConfig
{
    [JsonPropertyName("fileRemovalDelayDays")]
    public int? FileRemovalDelayDays { get; set; }
}
