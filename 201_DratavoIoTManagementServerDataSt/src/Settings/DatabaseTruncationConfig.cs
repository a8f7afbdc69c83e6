/*
 * Holds five TruncationSettings groups plus an archive folder and archive-deletion options, each
 * bound to a camelCase JSON key and exposed through ICommonDbTruncationConfig.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Common.Settings;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public class DatabaseTruncationConfig : ICommonDbTruncationConfig
    {
        /// <summary>
        /// Starts each of the five groups as a fresh TruncationSettings so they are non-null when
        /// the JSON omits them; a deserializer that sets properties after construction keeps these
        /// defaults for absent keys, but an explicit JSON null replaces them with null.
        /// </summary>
        public DatabaseTruncationConfig()
        {
            SystemLogs = new TruncationSettings();
            DeviceHistory = new TruncationSettings();
            DeviceCertsHistory = new TruncationSettings();
            RuleHistory = new TruncationSettings();
            AuditHistory = new TruncationSettings();
        }

        [JsonPropertyName("systemLogs")]
        public TruncationSettings SystemLogs { get; set; }

        [JsonPropertyName("deviceHistory")]
        public TruncationSettings DeviceHistory { get; set; }

        [JsonPropertyName("deviceCertsHistory")]
        public TruncationSettings DeviceCertsHistory { get; set; }

        [JsonPropertyName("ruleHistory")]
        public TruncationSettings RuleHistory { get; set; }

        [JsonPropertyName("auditHistory")]
        public TruncationSettings AuditHistory { get; set; }

        [JsonPropertyName("archiveFolder")]
        public string ArchiveFolder { get; set; }

        [JsonPropertyName("deleteArchives")]
        public bool DeleteArchives { get; set; }

        /// <summary>
        /// Read together with DeleteArchivesTimeUnit; the number alone has no unit, and it defaults
        /// to zero.
        /// </summary>
        [JsonPropertyName("deleteArchivesTimeValue")]
        public int DeleteArchivesTimeValue { get; set; }

        [JsonPropertyName("deleteArchivesTimeUnit")]
        public TimeUnit DeleteArchivesTimeUnit { get; set; }
    }
}
