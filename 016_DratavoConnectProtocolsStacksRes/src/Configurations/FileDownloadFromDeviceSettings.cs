/*
 * Holds the limits for downloading files from devices over REST, bound by their JSON names.
 */
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Configurations;

/// <summary>
/// Singleton + options for <c>FileDownload</c> (REST file download from device).
/// </summary>
public class FileDownloadFromDeviceSettings
{
    /// <summary>
    /// Shared instance that keeps these defaults unless a caller changes them through the public
    /// setters.
    /// </summary>
    public static FileDownloadFromDeviceSettings Default { get; } = new();

    [JsonPropertyName("maxNumberOfConcurrentDownloads")]
    public int MaxNumberOfConcurrentDownloads { get; set; } = 5;

    [JsonPropertyName("maxBufferSizeKb")]
    public int MaxBufferSizeKb { get; set; } = 500;

    [JsonPropertyName("fileDownloadTimeoutSeconds")]
    public int FileDownloadTimeoutSeconds { get; set; } = 60;
}
