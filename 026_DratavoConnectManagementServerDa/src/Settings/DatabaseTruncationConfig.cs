/*
 * Database truncation settings that implement the shared ICommonDbTruncationConfig contract and
 * serialize to JSON with camelCase keys. Each of the five history sections carries its own
 * TruncationSettings object, alongside an archive folder and archive deletion options.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.Settings;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class DatabaseTruncationConfig : ICommonDbTruncationConfig
{
    /// <summary>
    /// System.Text.Json calls this parameterless constructor first and then sets only the keys
    /// found in the JSON. A section missing from stored JSON therefore keeps an empty
    /// TruncationSettings instead of null, but an explicit null in the JSON still overwrites it.
    /// </summary>
    public DatabaseTruncationConfig()
    {
        // ArchiveFolder is not set here, so it stays null until JSON supplies it.
        SystemLogs = new TruncationSettings();
        DeviceHistory = new TruncationSettings();
        DeviceCertsHistory = new TruncationSettings();
        RuleHistory = new TruncationSettings();
        AuditHistory = new TruncationSettings();
    }

    /// <inheritdoc cref="ICommonDbTruncationConfig.SystemLogs" />
    [JsonPropertyName("systemLogs")]
    public TruncationSettings SystemLogs { get; set; }

    /// <inheritdoc cref="ICommonDbTruncationConfig.DeviceHistory" />
    [JsonPropertyName("deviceHistory")]
    public TruncationSettings DeviceHistory { get; set; }

    /// <inheritdoc cref="ICommonDbTruncationConfig.DeviceCertsHistory" />
    [JsonPropertyName("deviceCertsHistory")]
    public TruncationSettings DeviceCertsHistory { get; set; }

    /// <inheritdoc cref="ICommonDbTruncationConfig.RuleHistory" />
    [JsonPropertyName("ruleHistory")]
    public TruncationSettings RuleHistory { get; set; }

    /// <inheritdoc cref="ICommonDbTruncationConfig.AuditHistory" />
    [JsonPropertyName("auditHistory")]
    public TruncationSettings AuditHistory { get; set; }

    /// <inheritdoc cref="ICommonDbTruncationConfig.ArchiveFolder" />
    [JsonPropertyName("archiveFolder")]
    public string ArchiveFolder { get; set; }

    /// <inheritdoc cref="ICommonDbTruncationConfig.DeleteArchives" />
    [JsonPropertyName("deleteArchives")]
    public bool DeleteArchives { get; set; }

    /// <inheritdoc cref="ICommonDbTruncationConfig.DeleteArchivesTimeValue" />
    [JsonPropertyName("deleteArchivesTimeValue")]
    public int DeleteArchivesTimeValue { get; set; }

    /// <inheritdoc cref="ICommonDbTruncationConfig.DeleteArchivesTimeUnit" />
    [JsonPropertyName("deleteArchivesTimeUnit")]
    public TimeUnit DeleteArchivesTimeUnit { get; set; }
}
