/*
 * Carries the database truncation and archive settings between the stored DatabaseTruncationConfig
 * and JSON. The two-argument constructor wraps each of the five history categories in a
 * TruncationSettingsView and copies the archive fields, adding a flag about the logging service.
 * ToDatabaseTruncationConfig rebuilds the stored form from the view. GetDbTimeUnitConversion is a
 * standalone helper that scales a time value by its unit.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings
{
    public class DatabaseTruncationConfigView
    {
        public DatabaseTruncationConfigView()
        {
        }

        /// <summary>
        /// The loggingServiceUnreachable flag does not come from the config. The caller supplies
        /// it, and it only travels outward, since the reverse conversion does not carry it back.
        /// </summary>
        public DatabaseTruncationConfigView(DatabaseTruncationConfig databaseTruncationConfig, bool loggingServiceUnreachable)
        {
            SystemLogs = new TruncationSettingsView(databaseTruncationConfig.SystemLogs);
            DeviceHistory = new TruncationSettingsView(databaseTruncationConfig.DeviceHistory);
            DeviceCertsHistory = new TruncationSettingsView(databaseTruncationConfig.DeviceCertsHistory);
            RuleHistory = new TruncationSettingsView(databaseTruncationConfig.RuleHistory);
            AuditHistory = new TruncationSettingsView(databaseTruncationConfig.AuditHistory);
            ArchiveFolder = databaseTruncationConfig.ArchiveFolder;
            DeleteArchives = databaseTruncationConfig.DeleteArchives;
            DeleteArchivesTimeValue = databaseTruncationConfig.DeleteArchivesTimeValue;
            DeleteArchivesTimeUnit = databaseTruncationConfig.DeleteArchivesTimeUnit;
            LoggingServiceUnreachable = loggingServiceUnreachable;
        }

        /// <summary>
        /// SystemLogs, DeviceHistory and RuleHistory are dereferenced directly and must be set, or
        /// this throws. AuditHistory and DeviceCertsHistory may be missing from incoming JSON, and
        /// then each falls back to a fresh TruncationSettings.
        /// </summary>
        public DatabaseTruncationConfig ToDatabaseTruncationConfig()
        {
            return new DatabaseTruncationConfig
            {
                ArchiveFolder = ArchiveFolder,
                DeleteArchives = DeleteArchives,
                DeleteArchivesTimeValue = DeleteArchivesTimeValue,
                DeleteArchivesTimeUnit = DeleteArchivesTimeUnit,
                SystemLogs = SystemLogs.ToTruncationSettings(),
                DeviceHistory = DeviceHistory.ToTruncationSettings(),
                RuleHistory = RuleHistory.ToTruncationSettings(),
                AuditHistory = AuditHistory?.ToTruncationSettings() ?? new TruncationSettings(),
                DeviceCertsHistory = DeviceCertsHistory?.ToTruncationSettings() ?? new TruncationSettings()
            };
        }

        [JsonProperty("systemLogs")]
        [JsonPropertyName("systemLogs")]
        public TruncationSettingsView SystemLogs { get; set; }

        [JsonProperty("deviceHistory")]
        [JsonPropertyName("deviceHistory")]
        public TruncationSettingsView DeviceHistory { get; set; }

        [JsonProperty("deviceCertsHistory")]
        [JsonPropertyName("deviceCertsHistory")]
        public TruncationSettingsView DeviceCertsHistory { get; set; }

        [JsonProperty("ruleHistory")]
        [JsonPropertyName("ruleHistory")]
        public TruncationSettingsView RuleHistory { get; set; }

        [JsonProperty("auditHistory")]
        [JsonPropertyName("auditHistory")]
        public TruncationSettingsView AuditHistory { get; set; }

        [JsonProperty("archiveFolder")]
        [JsonPropertyName("archiveFolder")]
        public string ArchiveFolder { get; set; }

        [JsonProperty("deleteArchives")]
        [JsonPropertyName("deleteArchives")]
        public bool DeleteArchives { get; set; }

        [JsonProperty("deleteArchivesTimeValue")]
        [JsonPropertyName("deleteArchivesTimeValue")]
        public int DeleteArchivesTimeValue { get; set; }

        /// <summary>
        /// Unit for DeleteArchivesTimeValue; the pair is copied together in both directions.
        /// </summary>
        [JsonProperty("deleteArchivesTimeUnit")]
        [JsonPropertyName("deleteArchivesTimeUnit")]
        public TimeUnit DeleteArchivesTimeUnit { get; set; }

        /// <summary>
        /// Set from the constructor's second argument and left out of ToDatabaseTruncationConfig.
        /// </summary>
        [JsonProperty("loggingServiceUnreachable")]
        [JsonPropertyName("loggingServiceUnreachable")]
        public bool LoggingServiceUnreachable { get; set; }

        /// <summary>
        /// Scales dbTimeValue by the unit: weeks multiply by 7 and months by 30, while any other
        /// unit returns the value as given. For example, Weeks with 2 gives 14 and Months with 3
        /// gives 90. It reads no instance state.
        /// </summary>
        public int GetDbTimeUnitConversion(TimeUnit timeUnit, int dbTimeValue)
        {
            var convertedTimeValue = dbTimeValue;
            switch (timeUnit)
            {
                case TimeUnit.Weeks:
                    convertedTimeValue *= 7;
                    break;
                case TimeUnit.Months:
                    convertedTimeValue *= 30;
                    break;
            }

            return convertedTimeValue;
        }

    }
}
