/*
 * Converts stored rules of RuleType 5 from an older JSON shape to the current one. MigrateRules is
 * the entry point and runs this single migration. It reads Id and RuleJson over a raw
 * SqlConnection built from the EF context's connection string and skips rules already in the new
 * shape. Each remaining rule is deserialized into the local pre-2024_1 type and its fields are
 * copied into the current view type, with single values turned into lists. Each rule is then
 * written back with its own parameterized UPDATE on the same open connection, inside its own try.
 */
using Serilog;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.Text.Json;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.Database.DtdMigrations
{
    /// <summary>
    /// Utility class for data migrations between 2023_3 and 2024_1.
    /// </summary>
    internal class RulesMigrator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Migrates all data that can be migrated. Failures will be logged but do not cause the other migrations to also fail.
        /// </summary>
        /// <param name="context"></param>
        public void MigrateRules(ApplicationDbContext context)
        {
            // Opening the connection and reading the rules happen outside the per-rule try, so
            // errors there reach the caller.
            MigrateIndividualAutomationRuleTo2024_1(context);
        }

        /// <summary>
        /// Migrate Individual Automation rules from RuleType=5 (pre-2024_2 IndividualAutomationRule)
        /// Changes a single deviceTypeInDeviceGroups to a list of overallDeviceTypeInDeviceGroups
        /// Changes a single OverallDeviceGroupId to a list of OverallDeviceGroupIds
        /// Adds an OverallDeviceIds array for any migrated rules.
        /// Data over SqlConnection instead of EntityFramework for performance reasons (retrieving all columns for 55k rules made JSON deserialization very expensive)
        /// </summary>
        /// <param name="context"></param>
        private void MigrateIndividualAutomationRuleTo2024_1(ApplicationDbContext context)
        {
            // The using declaration keeps the connection open until the method returns, covering
            // the read and every update.
            using var c = new SqlConnection(context.Database.GetConnectionString());
            c.Open();

            var rulesToMigrate = new List<(int Id, string RuleJson)>();
            using (var getRulesCmd = new SqlCommand(
                 "SELECT [Id], [RuleJson] " +
                 " FROM [dbo].[Rules]" +
                 " WHERE [RuleType] = @RuleType", c))
            {
                getRulesCmd.Parameters.Add("@RuleType", System.Data.SqlDbType.Int).Value = 5;
                // The reader is disposed before any UPDATE runs. A SqlConnection cannot run
                // another command while a reader on it is still open, unless multiple active
                // result sets are enabled.
                using (var r = getRulesCmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // Rows with NULL RuleJson are left out, so they are neither migrated nor
                        // counted.
                        if (!r.IsDBNull(1))
                            rulesToMigrate.Add((r.GetInt32(0), r.GetString(1)));
                    }
                }
            }

            Log.Information("Migrating {Rules} Individual Automation Rules...", rulesToMigrate.Count);

            int migratedCount = 0;
            int skippedCount = 0;
            foreach (var ruleToMigrate in rulesToMigrate)
            {
                try
                {
                    // Case-sensitive substring test. Any rule whose text already holds it is
                    // counted as skipped and left unchanged, so running this again does not
                    // convert a rule twice.
                    if (ruleToMigrate.RuleJson.Contains("overallDeviceTypeIDs"))
                    {
                        //already migrated
                        skippedCount++;
                        continue;
                    }

                    // If the stored JSON is the literal null, rule is null and the next line
                    // throws. That exception is caught and logged below like any other failure.
                    InputIndividualAutomationRuleView_Pre2024_1? rule = System.Text.Json.JsonSerializer.Deserialize<InputIndividualAutomationRuleView_Pre2024_1>(ruleToMigrate.RuleJson);
                    var updatedJson = new InputIndividualAutomationRuleView();
                    updatedJson.Actions = rule.Actions;
                    updatedJson.ConditionRelation = rule.ConditionRelation;
                    updatedJson.Conditions = rule.Conditions;
                    updatedJson.TimeCondition = rule.TimeCondition;
                    updatedJson.Description = rule.Description;
                    updatedJson.Name = rule.Name;
                    updatedJson.IsTransitionRule = rule.IsTransitionRule;

                    // Example: overallDeviceGroupId 12 becomes [12], and an absent or null group
                    // id becomes [].
                    updatedJson.OverallDeviceGroupIds = new List<int>();
                    if (rule.OverallDeviceGroupId.HasValue)
                        updatedJson.OverallDeviceGroupIds.Add(rule.OverallDeviceGroupId.Value);

                    updatedJson.OverallDeviceTypeIds = new List<int>();
                    // Always a one-item list. A missing deviceTypeInDeviceGroups deserializes as
                    // 0, giving [0].
                    updatedJson.OverallDeviceTypeIds.Add(rule.DeviceTypeInDeviceGroups);

                    updatedJson.OverallDeviceIds = new List<int>();

                    var updatedJsonText = System.Text.Json.JsonSerializer.Serialize(updatedJson);

                    // Each rule is saved by its own statement with no transaction, so rules
                    // written before a failure stay written.
                    using var cmd = new SqlCommand(
                        "UPDATE [dbo].[Rules]" +
                        " SET [RuleJson] = @RuleJson" +
                        " WHERE [Id] = @Id", c);
                    cmd.Parameters.Add("@RuleJson", System.Data.SqlDbType.NVarChar).Value = updatedJsonText;
                    cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = ruleToMigrate.Id;
                    cmd.ExecuteNonQuery();
                    migratedCount++;
                    Log.Information("migrated rule id {RuleId}", ruleToMigrate.Id);
                }
                catch (Exception ex)
                {
                    // A failed rule adds to neither counter.
                    Log.Error(ex, "failed to migrate");
                }
            }
            // The second figure is skippedCount, the rules already migrated. Failures are not
            // included, so the two figures can sum to less than the count logged before the loop.
            Log.Information("Migrated Individual Automation Rules. {NumChanged} migrated, {NumFailed} skipped.", migratedCount, skippedCount);
        }
    }

    /// <summary>
    /// Define an entity out here instead of referencing ManagementServer.WebEntities directly, to avoid a large refactor of type props
    /// Migrations are supposed to be self-contained and not reference other types.
    /// </summary>
    internal class InputIndividualAutomationRuleView_Pre2024_1 
    {
        /// <summary>
        /// Each property carries both a Newtonsoft and a System.Text.Json name so either serializer
        /// maps the same JSON fields. This file reads with System.Text.Json.
        /// </summary>
        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonProperty("description")]
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonProperty("isTransitionRule")]
        [System.Text.Json.Serialization.JsonPropertyName("isTransitionRule")]
        public bool IsTransitionRule { get; set; }

        /// <summary>
        /// Nullable, so an absent group id can be told apart from a real one. That decides between
        /// an empty list and a one-item list.
        /// </summary>
        [JsonProperty("overallDeviceGroupId")]
        [System.Text.Json.Serialization.JsonPropertyName("overallDeviceGroupId")]
        public int? OverallDeviceGroupId { get; set; }

        /// <summary>
        /// Not nullable, so a missing field reads as 0.
        /// </summary>
        [JsonProperty("deviceTypeInDeviceGroups")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceTypeInDeviceGroups")]
        public int DeviceTypeInDeviceGroups { get; set; }

        [JsonProperty("conditionRelation")]
        [System.Text.Json.Serialization.JsonPropertyName("conditionRelation")]
        public ConditionRelation ConditionRelation { get; set; }

        [JsonProperty("conditions")]
        [System.Text.Json.Serialization.JsonPropertyName("conditions")]
        public List<ConditionView>? Conditions { get; set; }

        [JsonProperty("actions")]
        [System.Text.Json.Serialization.JsonPropertyName("actions")]
        public List<ConditionActionView>? Actions { get; set; }

        [JsonProperty("timeCondition")]
        [System.Text.Json.Serialization.JsonPropertyName("timeCondition")]
        public TimeConditionView? TimeCondition { get; set; }
    }

}
