using Dratavo.Connect.Common.Settings;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Configuration class for log database truncation settings.
/// </summary>
public class LogDatabaseTruncationConfig : ICommonDbTruncationConfig, IDbTruncationConfig
{
    /// <summary>
    /// Gets or sets a value indicating whether log database truncation is enabled.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the time value for log database truncation.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("timeValue")]
    public int TimeValue { get; set; }

    /// <summary>
    /// Gets or sets the time unit for log database truncation.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("timeUnit")]
    public TimeUnit TimeUnit { get; set; }

    /// <summary>
    /// Gets or sets the size in gigabytes for log database truncation.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("sizeInGb")]
    public double SizeInGb { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether log database archiving is enabled.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("archive")]
    public bool Archive { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether archived log databases should be deleted.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("deleteArchives")]
    public bool DeleteArchives { get; set; }

    /// <summary>
    /// Gets or sets the time value for deleting archived log databases.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("deleteArchivesTimeValue")]
    public int DeleteArchivesTimeValue { get; set; }

    /// <summary>
    /// Gets or sets the time unit for deleting archived log databases.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("deleteArchivesTimeUnit")]
    public TimeUnit DeleteArchivesTimeUnit { get; set; }

    /// <summary>
    /// Gets or sets the folder path where archived log databases are stored.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("archiveFolder")]
    public string ArchiveFolder { get; set; } = null!;
}
