/*
 * Holds the tuning values for device file downloads: how many may run at once, read buffer size in
 * kilobytes, and request timeout in seconds.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

public class FileDownloadFromDeviceSettings
{
    [JsonPropertyName("maxNumberOfConcurrentDownloads")]
    public int MaxNumberOfConcurrentDownloads { get; set; } = 5;

    [JsonPropertyName("maxBufferSizeKb")]
    public int MaxBufferSizeKb { get; set; } = 500;

    [JsonPropertyName("fileDownloadTimeoutSeconds")]
    public int FileDownloadTimeoutSeconds { get; set; } = 60;

    /// <summary>
    /// A single shared instance, so changing its properties changes them for every caller using
    /// Default.
    /// </summary>
    public static FileDownloadFromDeviceSettings Default { get; } = new FileDownloadFromDeviceSettings();
}
