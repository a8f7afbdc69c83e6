/*
 * Builds the comparison rows an installer screen shows when choosing a performance profile: for
 * each setting, the value now in effect and the value the selected profile would apply. Fixed
 * settings come from a static table of display strings per profile. Database retention rows come
 * from JSON, the current one from the caller and the per-profile ones from built-in literals,
 * parsed into small private DTOs and formatted as size and period. Each row receives a resolver
 * closure so its new value can be recomputed when the user switches profile, without rebuilding
 * the list. Missing, unknown or unparseable data shows as "N/A" instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Installer.Common.Configuration
{
    public static class PerformanceProfileDisplayCatalog
    {
        private const string ActionSchedulerPropertyName = "Action Scheduler";
        private const string ActivityTrackingPropertyName = "Activity Tracking";
        private const string HistoricalDataPropertyName = "Historical Data";
        private const string WorkflowSettingsPropertyName = "Workflow Settings";
        private const string ResourceMonitorPropertyName = "Resource Monitor";
        private const string DatabaseRetentionPropertyName = "Database Retention";

        /// <summary>
        /// Indexed by the JSON timeUnit integer: 0 is Day, 1 Week, 2 Month; FormatRetention shows
        /// any other value as "Unit".
        /// </summary>
        private static readonly string[] TimeUnitNames = new[] { "Day", "Week", "Month" };

        /// <summary>
        /// Keyed by (category, setting name) with values in Small, Large, Distributed order. Values
        /// are display text only, so free-form entries such as "×2 CPU" or "2000 ms delay / 2500
        /// batch" are fine. Rows come from enumerating Keys, so the grid shows them in the
        /// dictionary's enumeration order.
        /// </summary>
        private static readonly IReadOnlyDictionary<(string Category, string Name), (string Small, string Large, string Distributed)> FixedSettings = new Dictionary<(string Category, string Name), (string Small, string Large, string Distributed)>
        {
            // Adding a setting needs only a new entry here; BuildRows and GetFixedValue pick it up
            // with no other change.
            [(ActionSchedulerPropertyName, "CommonActionsQueue")] = ("1250", "2500", "2500"),
            [(ActionSchedulerPropertyName, "FsRelatedActionsQueue")] = ("50", "50", "50"),
            [(ActionSchedulerPropertyName, "LimitedConnectivityDevicesActionsQueue")] = ("1250", "2500", "2500"),
            [(ActionSchedulerPropertyName, "DbOperations")] = ("Default", "Default", "Default"),
            [(ActionSchedulerPropertyName, "SmsMessagesQueue")] = ("2000 ms delay / 2500 batch", "2000 ms delay / 2500 batch", "2000 ms delay / 2500 batch"),
            [(ActionSchedulerPropertyName, "SlackMessagesQueue")] = ("2000 ms delay / 2500 batch", "2000 ms delay / 2500 batch", "2000 ms delay / 2500 batch"),
            [(ActionSchedulerPropertyName, "EmailsQueue")] = ("2000 ms delay / 2500 batch", "2000 ms delay / 2500 batch", "2000 ms delay / 2500 batch"),
            [(ActionSchedulerPropertyName, "WorkflowActionsQueue")] = ("detach 1250 / max 1250 / queue 10,000,000", "detach 2500 / max 2500 / queue 10,000,000", "detach 2500 / max 2500 / queue 10,000,000"),
            [(ActionSchedulerPropertyName, "CertificateGenerationQueue")] = ("detach 50 / max 100", "detach 50 / max 100", "detach 50 / max 100"),
            [(ActionSchedulerPropertyName, "GoogleCloudPubSubActionsQueue")] = ("1250", "2500", "2500"),
            [(ActivityTrackingPropertyName, "PageSize")] = ("1250", "2500", "2500"),
            [(ActivityTrackingPropertyName, "SyncQueueSize")] = ("500000", "500000", "500000"),
            [(ActivityTrackingPropertyName, "StartupResetPageSize")] = ("5000", "10000", "10000"),
            [(ActivityTrackingPropertyName, "StartupResetWatchdogCyclesCount")] = ("1000", "1000", "1000"),
            [(ActivityTrackingPropertyName, "Deactivated")] = ("false", "false", "false"),
            [(HistoricalDataPropertyName, "MaxHistoricalDataDBInsertQueueSize")] = ("20000", "50000", "100000"),
            [(WorkflowSettingsPropertyName, "MaxWorkflowTimeInMinutes")] = ("1440", "1440", "2880"),
            [(ResourceMonitorPropertyName, "GeneralWorkload")] = ("2500", "5000", "5000"),
            [(ResourceMonitorPropertyName, "GeneralWorkloadWorkers")] = ("×2 CPU", "×2 CPU", "×3 CPU"),
            [(ResourceMonitorPropertyName, "FsRelatedActiveTransactions")] = ("100", "100", "100"),
            [(ResourceMonitorPropertyName, "FsRelatedActiveTransactionsWorkers")] = ("×1 CPU", "×1 CPU", "×1 CPU"),
            [(ResourceMonitorPropertyName, "LimitedConnectivityDevicesActiveTransactions")] = ("10,000,000", "10,000,000", "10,000,000"),
            [(ResourceMonitorPropertyName, "LimitedConnectivityDevicesWorkers")] = ("×1 CPU", "×1 CPU", "×1 CPU"),
            [(ResourceMonitorPropertyName, "DbRelatedOperations")] = ("2500", "5000", "5000"),
            [(ResourceMonitorPropertyName, "DbRelatedWorkers")] = ("3 (penalty 1)", "3 (penalty 1)", "3 (penalty 1, ×1 CPU)"),
            [(ResourceMonitorPropertyName, "ActionSchedulerQueueLength")] = ("50,000", "500,000", "500,000"),
            [(ResourceMonitorPropertyName, "SlackWorkers")] = ("1", "1", "1"),
            [(ResourceMonitorPropertyName, "SentSlackMessageOperations")] = ("100", "100", "100"),
            [(ResourceMonitorPropertyName, "EmailWorkers")] = ("1", "1", "1"),
            [(ResourceMonitorPropertyName, "SentEmailOperations")] = ("100", "100", "100"),
            [(ResourceMonitorPropertyName, "SmsWorkers")] = ("1", "1", "1"),
            [(ResourceMonitorPropertyName, "SentSmsMessageOperations")] = ("100", "100", "100"),
            [(ResourceMonitorPropertyName, "WorkflowsWorkers")] = ("×2 CPU", "×2 CPU", "×3 CPU"),
            [(ResourceMonitorPropertyName, "CertificateGenerationWorkers")] = ("1", "1", "1"),
            [(ResourceMonitorPropertyName, "CertificateGenerations")] = ("100", "100", "100"),
            [(ResourceMonitorPropertyName, "GoogleCloudPubSubWorkers")] = ("×2 CPU", "×2 CPU", "×2 CPU"),
            [(ResourceMonitorPropertyName, "GoogleCloudPubSubWorkload")] = ("500", "5000", "1000")
        };

        /// <summary>
        /// Each selector picks one section from a parsed retention config, so the same lambda
        /// serves both the caller's current JSON and every profile's built-in JSON.
        /// </summary>
        private static readonly (string Category, string Name, Func<RetentionConfigJson, RetentionEntryJson> Selector)[] RetentionEntries =
        {
            (DatabaseRetentionPropertyName, "System Logs", c => c.SystemLogs),
            (DatabaseRetentionPropertyName, "Device History", c => c.DeviceHistory),
            (DatabaseRetentionPropertyName, "Device Certificates History", c => c.DeviceCertsHistory),
            (DatabaseRetentionPropertyName, "Rule History", c => c.RuleHistory),
            (DatabaseRetentionPropertyName, "Audit History", c => c.AuditHistory)
        };

        /// <summary>
        /// currentProfile is null when no profile is known yet, and every fixed row then shows
        /// "N/A" as its current value. currentRetentionJson may be null, blank or invalid, which
        /// gives "N/A" for each retention current value.
        /// </summary>
        public static IReadOnlyList<PerformanceProfileSettingRow> BuildRows(
            PerformanceProfileType? currentProfile,
            PerformanceProfileType selectedProfile,
            string currentRetentionJson)
        {
            // Capacity is sized for exactly one row per fixed setting plus one per retention
            // entry.
            var result = new List<PerformanceProfileSettingRow>(FixedSettings.Count + RetentionEntries.Length);

            foreach (var key in FixedSettings.Keys)
            {
                var currentValue = currentProfile.HasValue ? GetFixedValue(key, currentProfile.Value) : "N/A";
                // The lambda captures key, and a foreach variable is fresh on each iteration, so
                // each row resolves its own setting.
                result.Add(new PerformanceProfileSettingRow(
                    key.Category,
                    key.Name,
                    currentValue,
                    selectedProfile,
                    profile => GetFixedValue(key, profile)));
            }

            // Parsed once, outside the loop; a null result makes every retention row show "N/A" as
            // its current value.
            var currentRetention = ParseRetentionConfig(currentRetentionJson);

            foreach (var entry in RetentionEntries)
            {
                // If parsing succeeded but the JSON lacks this section, the selector returns null
                // and FormatRetention still gives "N/A".
                var currentText = FormatRetention(currentRetention == null ? null : entry.Selector(currentRetention));

                // This resolver reparses the profile's JSON literal on every call, so each profile
                // change parses once per retention row.
                result.Add(new PerformanceProfileSettingRow(
                    entry.Category,
                    entry.Name,
                    currentText,
                    selectedProfile,
                    profile => FormatRetention(entry.Selector(GetRetentionConfig(profile)))));
            }

            return result;
        }

        /// <summary>
        /// Any value outside the three named profiles yields an empty description.
        /// </summary>
        public static string GetDescription(PerformanceProfileType profile)
        {
            switch (profile)
            {
                case PerformanceProfileType.Small:
                    return "Enforces strict database retention limits and restricts background task concurrency. Choose this to prioritize core system stability and prevent CPU/memory exhaustion on limited hardware.";
                case PerformanceProfileType.Large:
                    return "Leverages increased hardware capacity to support larger device volumes and longer data retention. Choose this when your server has sufficient CPU and memory (>4 CPU cores and 16GB RAM) to handle heavier processing workloads.";
                case PerformanceProfileType.Distributed:
                    return "Maximizes resource allocation and queue capacities for the Management Server. Choose this only when the MS is deployed on dedicated hardware, completely separated from Protocol Adapters.";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Two cases give "N/A": a key absent from FixedSettings, or a profile outside the three
        /// handled cases.
        /// </summary>
        private static string GetFixedValue((string Category, string Name) key, PerformanceProfileType profile)
        {
            if (!FixedSettings.TryGetValue(key, out var values))
            {
                return "N/A";
            }

            switch (profile)
            {
                case PerformanceProfileType.Small:
                    return values.Small;
                case PerformanceProfileType.Large:
                    return values.Large;
                case PerformanceProfileType.Distributed:
                    return values.Distributed;
                default:
                    return "N/A";
            }
        }

        /// <summary>
        /// Each call returns a freshly parsed object. All three literals use timeValue 1 and
        /// timeUnit 2 and differ only in sizes; for example, Large deviceHistory formats as "8 GB /
        /// 1 Month". Fields such as enabled, archive and archiveFolder are dropped, because the
        /// DTOs declare no matching properties and System.Text.Json ignores unknown members by
        /// default.
        /// </summary>
        private static RetentionConfigJson GetRetentionConfig(PerformanceProfileType profile)
        {
            switch (profile)
            {
                case PerformanceProfileType.Small:
                    return ParseRetentionConfig(@"{""systemLogs"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":1.0,""archive"":false},""deviceHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":4.0,""archive"":false},""deviceCertsHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":1.0,""archive"":false},""ruleHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":1.0,""archive"":false},""auditHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":1.0,""archive"":false},""archiveFolder"":null,""deleteArchives"":false,""deleteArchivesTimeValue"":0,""deleteArchivesTimeUnit"":0}");
                case PerformanceProfileType.Large:
                    return ParseRetentionConfig(@"{""systemLogs"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":2.0,""archive"":false},""deviceHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":8.0,""archive"":false},""deviceCertsHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":2.0,""archive"":false},""ruleHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":2.0,""archive"":false},""auditHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":2.0,""archive"":false},""archiveFolder"":null,""deleteArchives"":false,""deleteArchivesTimeValue"":0,""deleteArchivesTimeUnit"":0}");
                case PerformanceProfileType.Distributed:
                    return ParseRetentionConfig(@"{""systemLogs"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":4.0,""archive"":false},""deviceHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":16.0,""archive"":false},""deviceCertsHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":4.0,""archive"":false},""ruleHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":4.0,""archive"":false},""auditHistory"":{""enabled"":true,""timeValue"":1,""timeUnit"":2,""sizeInGb"":4.0,""archive"":false},""archiveFolder"":null,""deleteArchives"":false,""deleteArchivesTimeValue"":0,""deleteArchivesTimeUnit"":0}");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Blank input and malformed JSON both yield null rather than an exception; the JSON
        /// literal null also deserializes to null.
        /// </summary>
        private static RetentionConfigJson ParseRetentionConfig(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                return JsonSerializer.Deserialize<RetentionConfigJson>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The "0.#" format keeps at most one decimal, so 16.0 prints as "16". A TimeValue of
        /// exactly 1 keeps the unit singular, and any other value, including 0, adds "s". Trace:
        /// size 16.0, value 1, unit 2 gives "16 GB / 1 Month"; size 2.0, value 3, unit 9 gives "2
        /// GB / 3 Units".
        /// </summary>
        private static string FormatRetention(RetentionEntryJson entry)
        {
            if (entry == null)
            {
                return "N/A";
            }

            // The bounds check keeps a negative or too-large timeUnit from the JSON from indexing
            // outside TimeUnitNames.
            var unit = (entry.TimeUnit >= 0 && entry.TimeUnit < TimeUnitNames.Length)
                ? TimeUnitNames[entry.TimeUnit]
                : "Unit";

            var pluralSuffix = entry.TimeValue == 1 ? string.Empty : "s";

            return $"{entry.SizeInGb:0.#} GB / {entry.TimeValue} {unit}{pluralSuffix}";
        }

        /// <summary>
        /// Maps only the three fields the display uses. Names must match the JsonPropertyName
        /// values exactly, because default System.Text.Json matching is case-sensitive.
        /// </summary>
        private sealed class RetentionEntryJson
        {
            [JsonPropertyName("sizeInGb")]
            public double SizeInGb { get; set; }

            [JsonPropertyName("timeValue")]
            public int TimeValue { get; set; }

            [JsonPropertyName("timeUnit")]
            public int TimeUnit { get; set; }
        }

        /// <summary>
        /// A section missing from the JSON leaves its property null, and the display then shows
        /// "N/A" for it.
        /// </summary>
        private sealed class RetentionConfigJson
        {
            [JsonPropertyName("systemLogs")]
            public RetentionEntryJson SystemLogs { get; set; }

            [JsonPropertyName("deviceHistory")]
            public RetentionEntryJson DeviceHistory { get; set; }

            [JsonPropertyName("deviceCertsHistory")]
            public RetentionEntryJson DeviceCertsHistory { get; set; }

            [JsonPropertyName("ruleHistory")]
            public RetentionEntryJson RuleHistory { get; set; }

            [JsonPropertyName("auditHistory")]
            public RetentionEntryJson AuditHistory { get; set; }
        }
    }
}
