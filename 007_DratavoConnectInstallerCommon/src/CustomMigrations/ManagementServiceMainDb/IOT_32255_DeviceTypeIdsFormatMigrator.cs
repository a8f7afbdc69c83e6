using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Installer.Common.CustomMigrationsManagement;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common.CustomMigrations.ManagementServiceMainDb
{
    /// <summary>
    /// IOT-32255 data migration.
    ///
    /// <para>
    /// Rewrites the <c>deviceTypeInDeviceGroups</c> node inside a notification (action) rule, or a data
    /// collection task of the reporting tool, from the singular
    /// <c>{ "status": ..., "deviceTypeId": &lt;id&gt; }</c> to the plural
    /// <c>{ "status": ..., "deviceTypeIds": [ &lt;id&gt; ] }</c>, straight in the <c>Rules</c> table.
    /// </para>
    ///
    /// <para>
    /// Only rules of <c>RuleType</c> 2 and 3 are processed, and within those only rules whose serialized blob literally
    /// contains <c>"deviceTypeId"</c> (the singular key) are touched - every other rule type is left alone.
    /// </para>
    ///
    /// <para>
    /// <list type="bullet">
    /// <item>Blobs are parsed - never blindly string-replaced - so only the real <c>deviceTypeId</c> property of a
    /// <c>deviceTypeInDeviceGroups</c> node is renamed (and only when that node is actually present).</item>
    /// <item>Any per-rule failure is logged and skipped; the migration as a whole is never aborted.</item>
    /// </list>
    /// </para>
    /// </summary>
    [CustomMigration(4u, "DratavoConnectManagementServer")]
    internal class IOT_32255_DeviceTypeIdsFormatMigrator : IMigration
    {
        public const string Id = "IOT-32255-DeviceTypeIdsFormatMigrator";

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public string MigrationId => Id;

        public async Task ApplyAsync(MigrationContext context)
        {
            await using var connection = new SqlConnection(context.ConnectionString);
            await connection.OpenAsync();

            // All matching rules are read into memory first so the reader is closed before any
            // UPDATE runs on this same connection, since one connection cannot run a command while
            // a reader is still open on it.
            var rules = await FetchActionRulesAsync(connection);
            Log.Information(
                "IOT-32255 migration: found {Total} action/data-collection rule(s) containing \"deviceTypeId\" to inspect.",
                rules.Count);

            var upgradedCount = 0;
            var skippedCount = 0;

            foreach (var (id, name, ruleJson) in rules)
            {
                // The SQL LIKE may match regardless of case, depending on collation, so this
                // ordinal, case-sensitive check decides which rules go on to be parsed.
                if (string.IsNullOrEmpty(ruleJson) || !ruleJson.Contains("\"deviceTypeId\""))
                {
                    skippedCount++;
                    continue;
                }

                try
                {
                    var newRuleJson = UpgradeRuleJson(ruleJson);

                    if (newRuleJson is null)
                    {
                        skippedCount++;
                        Log.Debug(
                            "IOT-32255 migration: rule {RuleId} ('{RuleName}') contained \"deviceTypeId\" but no deviceTypeInDeviceGroups node required rewriting.",
                            id, name);
                        continue;
                    }

                    // Each rule is updated on its own with no surrounding transaction, so rules
                    // upgraded before a later failure stay upgraded.
                    await UpdateRuleJsonAsync(connection, id, newRuleJson);
                    upgradedCount++;
                    Log.Information(
                        "IOT-32255 migration: upgraded rule {RuleId} ('{RuleName}') - \"deviceTypeId\" to \"deviceTypeIds\".",
                        id, name);
                }
                catch (Exception ex)
                {
                    // Never abort the whole migration for a single unparseable/unwriteable rule.
                    Log.Error(ex,
                        "IOT-32255 migration: failed to upgrade rule {RuleId} ('{RuleName}'). Leaving as-is.", id,
                        name);
                }
            }

            Log.Information(
                "IOT-32255 migration complete: {Upgraded} rule(s) upgraded, {Skipped} skipped.",
                upgradedCount, skippedCount);
        }

        /// <summary>
        /// Re-writes <paramref name="ruleJson"/>, renaming any <c>"deviceTypeId"</c> property under a
        /// <c>"deviceTypeInDeviceGroups"</c> node to a single-element <c>"deviceTypeIds"</c> array.
        /// Returns <see langword="null"/> when nothing had to be changed.
        ///
        /// <para>
        /// The whole JSON tree is walked and only the <c>deviceTypeId</c> property of a
        /// <c>deviceTypeInDeviceGroups</c> node is touched; all other values are copied verbatim.
        /// </para>
        /// </summary>
        private static string? UpgradeRuleJson(string ruleJson)
        {
            // Malformed JSON throws a JsonException here, and ApplyAsync logs it and skips the
            // rule.
            using var document = JsonDocument.Parse(ruleJson);

            using var stream = new MemoryStream();
            using var writer = new Utf8JsonWriter(stream,
                new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

            var changed = RewriteElement(document.RootElement, writer);
            // The writer buffers output, so it must be flushed before the stream bytes are read.
            writer.Flush();

            // Returning null tells the caller not to issue an UPDATE, so rules with no rewrite are
            // not written back.
            return changed ? Encoding.UTF8.GetString(stream.ToArray()) : null;
        }

        private static bool RewriteElement(JsonElement element, Utf8JsonWriter writer)
        {
            var changed = false;

            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    writer.WriteStartObject();

                    foreach (var property in element.EnumerateObject())
                    {
                        // A deviceTypeInDeviceGroups that is null or not an object goes through
                        // the generic path and is copied unchanged.
                        if (property.NameEquals("deviceTypeInDeviceGroups")
                            && property.Value.ValueKind == JsonValueKind.Object)
                        {
                            writer.WritePropertyName("deviceTypeInDeviceGroups");
                            changed |= RewriteDeviceTypeInDeviceGroups(property.Value, writer);
                        }
                        else
                        {
                            writer.WritePropertyName(property.Name);
                            changed |= RewriteElement(property.Value, writer);
                        }
                    }

                    writer.WriteEndObject();
                    break;

                case JsonValueKind.Array:
                    writer.WriteStartArray();

                    foreach (var item in element.EnumerateArray())
                    {
                        changed |= RewriteElement(item, writer);
                    }

                    writer.WriteEndArray();
                    break;

                default:
                    // Scalars (numbers, strings, booleans, null) are copied verbatim - never re-typed or coerced.
                    element.WriteTo(writer);
                    break;
            }

            return changed;
        }

        private static bool RewriteDeviceTypeInDeviceGroups(JsonElement element, Utf8JsonWriter writer)
        {
            var changed = false;

            writer.WriteStartObject();

            foreach (var property in element.EnumerateObject())
            {
                if (property.NameEquals("deviceTypeId"))
                {
                    writer.WritePropertyName("deviceTypeIds");
                    writer.WriteStartArray();
                    // For example, {"status":1,"deviceTypeId":7} becomes
                    // {"status":1,"deviceTypeIds":[7]}. GetInt32 throws if the value is not a
                    // number that fits an Int32, such as a string or null. The caller catches
                    // this, and the rule is left unchanged.
                    writer.WriteNumberValue(property.Value.GetInt32());
                    writer.WriteEndArray();
                    changed = true;
                }
                else
                {
                    writer.WritePropertyName(property.Name);
                    // Values inside this node are copied as they are, so a nested
                    // deviceTypeInDeviceGroups is not rewritten.
                    property.Value.WriteTo(writer);
                }
            }

            writer.WriteEndObject();
            return changed;
        }

        private static async Task<List<(int id, string name, string? ruleJson)>> FetchActionRulesAsync(SqlConnection connection)
        {
            var rules = new List<(int id, string name, string? ruleJson)>();

            await using var command = connection.CreateCommand();
            command.CommandText = @"
                SELECT [Id], [Name], [RuleJson]
                FROM [dbo].[Rules]
                WHERE [RuleType] IN (@ActionType, @DataCollectionType)
                  AND [RuleJson] LIKE '%""deviceTypeId""%'";
            command.Parameters.Add("@ActionType", SqlDbType.Int).Value = 2;
            command.Parameters.Add("@DataCollectionType", SqlDbType.Int).Value = 3;

            await using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Rules with a NULL RuleJson have nothing to rewrite and are not returned.
                if (reader.IsDBNull(2))
                {
                    continue;
                }

                // A NULL Name is shown as "(unnamed)" only for logging and is never written back.
                var name = reader.IsDBNull(1) ? "(unnamed)" : reader.GetString(1);
                rules.Add((reader.GetInt32(0), name, reader.GetString(2)));
            }

            return rules;
        }

        private static async Task UpdateRuleJsonAsync(SqlConnection connection, int ruleId, string newRuleJson)
        {
            await using var command = new SqlCommand(
                "UPDATE [dbo].[Rules] SET [RuleJson] = @RuleJson WHERE [Id] = @Id",
                connection);
            command.Parameters.Add("@RuleJson", SqlDbType.NVarChar).Value = newRuleJson;
            command.Parameters.Add("@Id", SqlDbType.Int).Value = ruleId;

            await command.ExecuteNonQueryAsync();
        }
    }
}
