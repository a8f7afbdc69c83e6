/*
 * Writes one of three tuning presets into a SQL Server configuration database. The caller's
 * PerformanceProfileType selects a ProfilePayload from a static dictionary. ApplyProfileAsync then
 * opens its own connection and runs its writes in a fixed order: an upsert for each whole
 * ApplicationConfigs value, an in-place JSON_MODIFY for each nested setting, an upsert of the
 * DatabaseTruncationConfig row in Settings, and finally an upsert of the performanceProfile marker
 * key. Payload values are fixed at compile time and reach SQL Server only as command parameters,
 * never spliced into the SQL text.
 */
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Installer.Common.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common.Actions;

/// <summary>
/// V1 performance-profile writer.  Applies the selected profile in a single transaction:
/// <list type="number">
///   <item>Full-replace upserts of <c>actionScheduler</c>, <c>activityTracking</c>,
///   <c>resourceMonitor</c> and <c>maxHistoricalDataDBInsertQueueSize</c> in ApplicationConfigs.</item>
///   <item>Selective <c>JSON_MODIFY</c> on <c>workflowSettings.maxWorkflowTimeInMinutes</c>.</item>
///   <item>Settings truncation upsert and marker upsert.</item>
/// </list>
/// The transaction is rolled back on any failure.
/// </summary>
public class PerformanceProfileActionV1 : PerformanceProfileActionBase
{
    // --- Truncation blobs -----------------------------------------------------------
    public const string TruncationSmall =
        """{"systemLogs":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":1.0,"archive":false},"deviceHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":4.0,"archive":false},"deviceCertsHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":1.0,"archive":false},"ruleHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":1.0,"archive":false},"auditHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":1.0,"archive":false},"archiveFolder":null,"deleteArchives":false,"deleteArchivesTimeValue":0,"deleteArchivesTimeUnit":0}""";

    /// <summary>
    /// Has the same shape and retention settings as TruncationSmall, with every sizeInGb doubled:
    /// systemLogs goes from 1.0 to 2.0 and deviceHistory from 4.0 to 8.0, while timeValue, timeUnit
    /// and the archive fields are unchanged.
    /// </summary>
    public const string TruncationLarge =
        """{"systemLogs":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":2.0,"archive":false},"deviceHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":8.0,"archive":false},"deviceCertsHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":2.0,"archive":false},"ruleHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":2.0,"archive":false},"auditHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":2.0,"archive":false},"archiveFolder":null,"deleteArchives":false,"deleteArchivesTimeValue":0,"deleteArchivesTimeUnit":0}""";

    /// <summary>
    /// Doubles TruncationLarge again (deviceHistory 16.0, the other four categories 4.0), so
    /// Distributed allows four times the Small sizes. The Distributed payload below also differs
    /// from Large in its higher thresholdCpuMultiplier values in resourceMonitor, a 100000
    /// insert-queue size and a 2880-minute workflow limit.
    /// </summary>
    public const string TruncationDistributed =
        """{"systemLogs":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":4.0,"archive":false},"deviceHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":16.0,"archive":false},"deviceCertsHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":4.0,"archive":false},"ruleHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":4.0,"archive":false},"auditHistory":{"enabled":true,"timeValue":1,"timeUnit":2,"sizeInGb":4.0,"archive":false},"archiveFolder":null,"deleteArchives":false,"deleteArchivesTimeValue":0,"deleteArchivesTimeUnit":0}""";

    // --- Per-profile payloads -------------------------------------------------------
    private static readonly IReadOnlyDictionary<PerformanceProfileType, ProfilePayload> ProfilePayloads =
        new Dictionary<PerformanceProfileType, ProfilePayload>
        {
            [PerformanceProfileType.Small] = new(
                FullReplacements:
                [
                    new("actionScheduler", """{"queueTimeoutMin":1440,"queues":[{"queueId":"CommonActionsQueue","detachMinUnitsAmount":1250},{"queueId":"FsRelatedActionsQueue","detachMinUnitsAmount":50},{"queueId":"LimitedConnectivityDevicesActionsQueue","detachMinUnitsAmount":1250},{"queueId":"DbOperations"},{"queueId":"SmsMessagesQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"SlackMessagesQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"EmailsQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"WorkflowActionsQueue","detachMinUnitsAmount":1250,"maxUnitsAmountToProcess":1250,"maxQueueLength":10000000},{"queueId":"CertificateGenerationQueue","detachMinUnitsAmount":50,"maxUnitsAmountToProcess":100},{"queueId":"GoogleCloudPubSubActionsQueue","detachMinUnitsAmount":1250}]}"""),
                    new("activityTracking", """{"deactivated":false,"syncQueueSize":500000,"pageSize":1250,"startupResetPageSize":5000,"startupResetWatchdogCyclesCount":1000}"""),
                    new("resourceMonitor", """{"resourceConfiguration":[{"typeId":"GeneralWorkload","threshold":2500},{"typeId":"GeneralWorkloadWorkers","Threshold":0,"thresholdCpuMultiplier":2},{"typeId":"FsRelatedActiveTransactions","threshold":100},{"typeId":"FsRelatedActiveTransactionsWorkers","threshold":0,"thresholdCpuMultiplier":1},{"typeId":"LimitedConnectivityDevicesActiveTransactions","threshold":10000000},{"typeId":"LimitedConnectivityDevicesWorkers","threshold":0,"thresholdCpuMultiplier":1},{"typeId":"DbRelatedOperations","threshold":2500},{"typeId":"DbRelatedWorkers","threshold":3,"softMaintenancePenalty":1},{"typeId":"ActionSchedulerQueueLength","threshold":50000},{"typeId":"SlackWorkers","threshold":1},{"typeId":"SentSlackMessageOperations","threshold":100},{"typeId":"EmailWorkers","threshold":1},{"typeId":"SentEmailOperations","threshold":100},{"typeId":"SmsWorkers","threshold":1},{"typeId":"SentSmsMessageOperations","threshold":100},{"typeId":"WorkflowsWorkers","Threshold":1,"thresholdCpuMultiplier":2},{"typeId":"CertificateGenerationWorkers","threshold":1},{"typeId":"CertificateGenerations","threshold":100},{"typeId":"GoogleCloudPubSubWorkers","threshold":0,"thresholdCpuMultiplier":2},{"typeId":"GoogleCloudPubSubWorkload","threshold":2500}]}"""),
                    new("maxHistoricalDataDBInsertQueueSize", "20000")
                ],
                JsonModifications:
                [
                    new("workflowSettings", "$.maxWorkflowTimeInMinutes", "1440")
                ],
                TruncationConfigJson: TruncationSmall),

            [PerformanceProfileType.Large] = new(
                FullReplacements:
                [
                    new("actionScheduler", """{"queueTimeoutMin":1440,"queues":[{"queueId":"CommonActionsQueue","detachMinUnitsAmount":2500},{"queueId":"FsRelatedActionsQueue","detachMinUnitsAmount":50},{"queueId":"LimitedConnectivityDevicesActionsQueue","detachMinUnitsAmount":2500},{"queueId":"DbOperations"},{"queueId":"SmsMessagesQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"SlackMessagesQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"EmailsQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"WorkflowActionsQueue","detachMinUnitsAmount":2500,"maxUnitsAmountToProcess":2500,"maxQueueLength":10000000},{"queueId":"CertificateGenerationQueue","detachMinUnitsAmount":50,"maxUnitsAmountToProcess":100},{"queueId":"GoogleCloudPubSubActionsQueue","detachMinUnitsAmount":2500}]}"""),
                    new("activityTracking", """{"deactivated":false,"syncQueueSize":500000,"pageSize":2500,"startupResetPageSize":10000,"startupResetWatchdogCyclesCount":1000}"""),
                    new("resourceMonitor", """{"resourceConfiguration":[{"typeId":"GeneralWorkload","threshold":5000},{"typeId":"GeneralWorkloadWorkers","Threshold":0,"thresholdCpuMultiplier":2},{"typeId":"FsRelatedActiveTransactions","threshold":100},{"typeId":"FsRelatedActiveTransactionsWorkers","threshold":0,"thresholdCpuMultiplier":1},{"typeId":"LimitedConnectivityDevicesActiveTransactions","threshold":10000000},{"typeId":"LimitedConnectivityDevicesWorkers","threshold":0,"thresholdCpuMultiplier":1},{"typeId":"DbRelatedOperations","threshold":5000},{"typeId":"DbRelatedWorkers","threshold":3,"softMaintenancePenalty":1},{"typeId":"ActionSchedulerQueueLength","threshold":500000},{"typeId":"SlackWorkers","threshold":1},{"typeId":"SentSlackMessageOperations","threshold":100},{"typeId":"EmailWorkers","threshold":1},{"typeId":"SentEmailOperations","threshold":100},{"typeId":"SmsWorkers","threshold":1},{"typeId":"SentSmsMessageOperations","threshold":100},{"typeId":"WorkflowsWorkers","Threshold":1,"thresholdCpuMultiplier":2},{"typeId":"CertificateGenerationWorkers","threshold":1},{"typeId":"CertificateGenerations","threshold":100},{"typeId":"GoogleCloudPubSubWorkers","threshold":0,"thresholdCpuMultiplier":2},{"typeId":"GoogleCloudPubSubWorkload","threshold":5000}]}"""),
                    new("maxHistoricalDataDBInsertQueueSize", "50000")
                ],
                JsonModifications:
                [
                    new("workflowSettings", "$.maxWorkflowTimeInMinutes", "1440")
                ],
                TruncationConfigJson: TruncationLarge),

            [PerformanceProfileType.Distributed] = new(
                FullReplacements:
                [
                    new("actionScheduler", """{"queueTimeoutMin":1440,"queues":[{"queueId":"CommonActionsQueue","detachMinUnitsAmount":2500},{"queueId":"FsRelatedActionsQueue","detachMinUnitsAmount":50},{"queueId":"LimitedConnectivityDevicesActionsQueue","detachMinUnitsAmount":2500},{"queueId":"DbOperations"},{"queueId":"SmsMessagesQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"SlackMessagesQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"EmailsQueue","AggregationDelayMs":2000,"AggregationBucketLimit":2500},{"queueId":"WorkflowActionsQueue","detachMinUnitsAmount":2500,"maxUnitsAmountToProcess":2500,"maxQueueLength":10000000},{"queueId":"CertificateGenerationQueue","detachMinUnitsAmount":50,"maxUnitsAmountToProcess":100},{"queueId":"GoogleCloudPubSubActionsQueue","detachMinUnitsAmount":2500}]}"""),
                    new("activityTracking", """{"deactivated":false,"syncQueueSize":500000,"pageSize":2500,"startupResetPageSize":10000,"startupResetWatchdogCyclesCount":1000}"""),
                    new("resourceMonitor", """{"resourceConfiguration":[{"typeId":"GeneralWorkload","threshold":5000},{"typeId":"GeneralWorkloadWorkers","Threshold":0,"thresholdCpuMultiplier":3},{"typeId":"FsRelatedActiveTransactions","threshold":100},{"typeId":"FsRelatedActiveTransactionsWorkers","threshold":0,"thresholdCpuMultiplier":1},{"typeId":"LimitedConnectivityDevicesActiveTransactions","threshold":10000000},{"typeId":"LimitedConnectivityDevicesWorkers","threshold":0,"thresholdCpuMultiplier":1},{"typeId":"DbRelatedOperations","threshold":5000},{"typeId":"DbRelatedWorkers","threshold":3,"softMaintenancePenalty":1,"thresholdCpuMultiplier":1},{"typeId":"ActionSchedulerQueueLength","threshold":500000},{"typeId":"SlackWorkers","threshold":1},{"typeId":"SentSlackMessageOperations","threshold":100},{"typeId":"EmailWorkers","threshold":1},{"typeId":"SentEmailOperations","threshold":100},{"typeId":"SmsWorkers","threshold":1},{"typeId":"SentSmsMessageOperations","threshold":100},{"typeId":"WorkflowsWorkers","Threshold":1,"thresholdCpuMultiplier":3},{"typeId":"CertificateGenerationWorkers","threshold":1},{"typeId":"CertificateGenerations","threshold":100},{"typeId":"GoogleCloudPubSubWorkers","threshold":0,"thresholdCpuMultiplier":2},{"typeId":"GoogleCloudPubSubWorkload","threshold":5000}]}"""),
                    new("maxHistoricalDataDBInsertQueueSize", "100000")
                ],
                JsonModifications:
                [
                    new("workflowSettings", "$.maxWorkflowTimeInMinutes", "2880")
                ],
                TruncationConfigJson: TruncationDistributed)
        };

    /// <summary>
    /// The static Serilog.Log type has to be fully qualified here because this field's own name
    /// hides it inside the class.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext<PerformanceProfileActionV1>();

    // Upsert helper — UPDATE-then-INSERT for [Key]/[Value] tables, so a missing key is
    // INSERTed and the tool stays idempotent against fresh tenants.
    private const string UpsertAppConfigSql =
        "UPDATE [dbo].[ApplicationConfigs] SET [Value] = @value WHERE [Key] = @key;\r\n"
        + "IF @@ROWCOUNT = 0\r\n"
        + "    INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (@key, @value);";

    // JSON_MODIFY pattern.  A [Value] that is not valid JSON is replaced by an empty object
    // before the path is set; the value is written as an integer.
    private const string JsonModifySql =
        "UPDATE [dbo].[ApplicationConfigs]\r\n"
        + "SET [Value] = JSON_MODIFY(\r\n"
        + "                IIF(ISJSON([Value]) = 1, [Value], '{}'), \r\n"
        + "                @path, \r\n"
        + "                CAST(@value AS INT)\r\n"
        + "              )\r\n"
        + "WHERE [Key] = @key;";

    // Settings table upsert — UPDATE-then-INSERT for the truncation config.
    private const string UpsertSettingSql =
        "UPDATE [dbo].[Settings] SET [Json] = @json WHERE [Name] = @name;\r\n"
        + "IF @@ROWCOUNT = 0\r\n"
        + "    INSERT INTO [dbo].[Settings] ([Name], [Json]) VALUES (@name, @json);";

    /// <summary>
    /// Requires profile to be a key of ProfilePayloads, and the connection string must reach a
    /// database that already has the ApplicationConfigs and Settings tables, since no table is
    /// created here. The method owns its connection and transaction and disposes both on exit.
    /// </summary>
    public override async Task ApplyProfileAsync(string connectionString, PerformanceProfileType profile, CancellationToken ct = default)
    {
        // Looking up the payload before any connection is opened means an unmapped value fails
        // without touching the database.
        if (!ProfilePayloads.TryGetValue(profile, out var payload))
        {
            // Any value other than Small, Large or Distributed, such as an integer cast to the
            // enum, ends here.
            throw new ArgumentOutOfRangeException(nameof(profile), profile, "Unknown performance profile.");
        }

        Log.Information("Applying performance profile {Profile} via raw SQL (V1)", profile);

        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(ct).ConfigureAwait(false);
        // BeginTransactionAsync returns a DbTransaction, so the cast to SqlTransaction is needed
        // to hand it to the SqlCommand constructors below. Because of await using, the transaction
        // is disposed before the connection, in reverse declaration order.
        await using var transaction = (SqlTransaction)await connection
            .BeginTransactionAsync(IsolationLevel.ReadCommitted, ct)
            .ConfigureAwait(false);

        // Everything from the first upsert through the commit sits inside one try, so a failure at
        // any step reaches the rollback below.
        try
        {
            // Each profile lists four entries, and each one replaces the whole stored value. For
            // example, with Small the key maxHistoricalDataDBInsertQueueSize ends up holding the
            // text 20000, whether or not the row existed before.
            foreach (var entry in payload.FullReplacements)
            {
                // A fresh command per entry keeps parameter sets apart. Each command must carry
                // the transaction, because SqlClient refuses to run a command on a connection with
                // a pending local transaction unless the command is enlisted in it.
                await using var cmd = new SqlCommand(UpsertAppConfigSql, connection, transaction);
                cmd.Parameters.Add("@key", SqlDbType.NVarChar, 256).Value = entry.Key;
                // Size -1 maps to nvarchar(max), so the multi-kilobyte JSON blobs are sent without
                // a length limit.
                cmd.Parameters.Add("@value", SqlDbType.NVarChar, -1).Value = entry.Value;
                // Runs the UPDATE and, only when it matched no row, the INSERT, both in one batch.
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                // Per-key debug entries show how far the loop got when a later failure is logged.
                Log.Debug("Upserted ApplicationConfigs['{Key}']", entry.Key);
            }

            // Each profile has one entry here, setting workflowSettings.maxWorkflowTimeInMinutes
            // while keeping the rest of that JSON object.
            foreach (var entry in payload.JsonModifications)
            {
                // Unlike the upsert loop, this statement has no INSERT branch: if no
                // ApplicationConfigs row has the key workflowSettings, zero rows change and no
                // error is raised.
                await using var cmd = new SqlCommand(JsonModifySql, connection, transaction);
                cmd.Parameters.Add("@key", SqlDbType.NVarChar, 256).Value = entry.Key;
                // JSON_MODIFY runs in its default lax mode, so a missing property is added. For
                // example, a stored Value that is not JSON becomes
                // {"maxWorkflowTimeInMinutes":1440}.
                cmd.Parameters.Add("@path", SqlDbType.NVarChar, 256).Value = entry.JsonPath;
                // The value travels as text and is cast to INT in SQL, so "1440" is stored as the
                // JSON number 1440 rather than the string "1440". A non-numeric value would make
                // the CAST fail and roll back the whole transaction.
                cmd.Parameters.Add("@value", SqlDbType.NVarChar, -1).Value = entry.Value;
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                Log.Debug("JSON_MODIFY ApplicationConfigs['{Key}']['{Path}']", entry.Key, entry.JsonPath);
            }

            // Truncation rules live in the Settings table, keyed by Name with a Json column,
            // rather than in ApplicationConfigs, which is why this step uses separate SQL text.
            await using (var truncCmd = new SqlCommand(UpsertSettingSql, connection, transaction))
            {
                // The row name is fixed, and each profile changes only the JSON stored under it.
                truncCmd.Parameters.Add("@name", SqlDbType.NVarChar, 256).Value = "DatabaseTruncationConfig";
                // Trim removes any surrounding whitespace before storage. The blob is written
                // whole, replacing every retention setting previously stored under this name.
                truncCmd.Parameters.Add("@json", SqlDbType.NVarChar, -1).Value = payload.TruncationConfigJson.Trim();
                await truncCmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
                Log.Debug("Upserted Settings['{Name}']", "DatabaseTruncationConfig");
            }

            // The marker reuses the ApplicationConfigs upsert and runs last. Because it shares the
            // transaction, the performanceProfile key shows a new name only if every earlier write
            // also commits.
            await using (var markerCmd = new SqlCommand(UpsertAppConfigSql, connection, transaction))
            {
                markerCmd.Parameters.Add("@key", SqlDbType.NVarChar, 256).Value = "performanceProfile";
                // ToString yields the enum member name, for example "Distributed" at 11
                // characters, well within the 64-character parameter.
                markerCmd.Parameters.Add("@value", SqlDbType.NVarChar, 64).Value = profile.ToString();
                await markerCmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }

            // Nothing written above becomes visible to other sessions reading committed data until
            // this call succeeds.
            await transaction.CommitAsync(ct).ConfigureAwait(false);
            Log.Information("Performance profile {Profile} applied successfully (V1)", profile);
        }
        catch (Exception ex)
        {
            // The failure is logged before the rollback, so the original exception is recorded
            // whatever the rollback then does.
            Log.Error(ex, "Failed to apply performance profile {Profile}; rolling back", profile);
            await transaction.RollbackAsync(ct).ConfigureAwait(false);
            // A bare throw keeps the original stack trace, so callers still see the failure after
            // the rollback.
            throw;
        }
    }

    /// <summary>
    /// A key and value pair that UpsertAppConfigSql writes whole into ApplicationConfigs.
    /// </summary>
    private sealed record FullReplaceEntry(string Key, string Value);

    /// <summary>
    /// Value is kept as text and cast to INT by JsonModifySql, so it must hold an integer literal.
    /// JsonPath is passed to JSON_MODIFY unchanged.
    /// </summary>
    private sealed record JsonModifyEntry(string Key, string JsonPath, string Value);

    /// <summary>
    /// Holds everything one profile writes: whole-value upserts, nested JSON edits and the Settings
    /// truncation blob, which ApplyProfileAsync applies in that order.
    /// </summary>
    private sealed record ProfilePayload(
        IReadOnlyList<FullReplaceEntry> FullReplacements,
        IReadOnlyList<JsonModifyEntry> JsonModifications,
        string TruncationConfigJson);
}
