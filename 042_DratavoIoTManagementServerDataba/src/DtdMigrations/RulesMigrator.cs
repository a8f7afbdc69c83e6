/*
 * Rewrites stored individual automation rules from an older JSON layout to a newer one.
 * MigrateRules runs the single migration step, which loads those rules and skips any whose JSON
 * already contains the overallDeviceTypeIDs text. It reads each remaining rule into
 * InputIndividualAutomationRuleView_Pre2024_1 and copies the shared fields into
 * InputIndividualAutomationRuleView. The single group and device type ids become lists, and each
 * rule is saved on its own, with failures logged per rule without stopping the loop.
 */
using System.Reflection;
using System.Text.Json;
using Newtonsoft.Json;
using Serilog;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.IoT.ManagementServer.Database.DtdMigrations
{
    internal class RulesMigrator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        public void MigrateRules(ApplicationDbContext context)
        {
            MigrateIndividualAutomationRuleTo2024_1(context);
        }

        /// <summary>
        /// Migrates Individual Automation rules from pre 2024.1 style to 2024.1 style.
        /// </summary>
        /// <param name="context">the database context to migrate</param>
        private void MigrateIndividualAutomationRuleTo2024_1(ApplicationDbContext context)
        {
            Log.Information("Migrating Individual Automation Rules...");

            var rules = context.Rules
                .Where(r => r.RuleType == Rule.Types.RuleType.IndividualAutomation)
                .ToList();

            int numChanged = 0;
            int numFailed = 0;

            foreach (var rule in rules)
            {
                try
                {
                    // skip already migrated rule.
                    if (rule.RuleJson.Contains("overallDeviceTypeIDs"))
                    {
                        // Already migrated rules are counted in numFailed, so the final count
                        // labelled skipped holds both these rules and the ones that threw.
                        ++numFailed;
                        continue;
                    }


                    //Deserialise into pre 2024.1 Model
                    var preUpgradeRule = System.Text.Json.JsonSerializer.Deserialize<InputIndividualAutomationRuleView_Pre2024_1>(rule.RuleJson);

                    //Change to 2024.1 Model
                    var postUpgradeRule = new InputIndividualAutomationRuleView();
                    postUpgradeRule.Actions = preUpgradeRule.Actions;
                    postUpgradeRule.ConditionRelation = preUpgradeRule.ConditionRelation;
                    postUpgradeRule.Conditions = preUpgradeRule.Conditions;
                    postUpgradeRule.TimeCondition = preUpgradeRule.TimeCondition;
                    postUpgradeRule.Description = preUpgradeRule.Description;
                    postUpgradeRule.Name = preUpgradeRule.Name;
                    postUpgradeRule.IsTransitionRule = preUpgradeRule.IsTransitionRule;

                    postUpgradeRule.OverallDeviceGroupIds = [];
                    // A missing or null overallDeviceGroupId gives an empty group list rather than
                    // a list holding null.
                    if (preUpgradeRule.OverallDeviceGroupId.HasValue)
                    {
                        postUpgradeRule.OverallDeviceGroupIds.Add(preUpgradeRule.OverallDeviceGroupId.Value);
                    }

                    // pre-2024 rule ONLY had a deviceTypeInDeviceGroup property -- examples show that this was mandatory.
                    postUpgradeRule.OverallDeviceTypeIds = [];
                    // Always exactly one device type id; if the key is absent the int defaults to
                    // 0, so the list becomes [0].
                    postUpgradeRule.OverallDeviceTypeIds.Add(preUpgradeRule.DeviceTypeInDeviceGroups);

                    // The old model has no device ids, so this list starts empty.
                    postUpgradeRule.OverallDeviceIds = [];

                    //Serialise to new JSON
                    string newJson = System.Text.Json.JsonSerializer.Serialize(postUpgradeRule);

                    // Update the rule
                    rule.RuleJson = newJson;

                    // Save changes
                    context.SaveChanges();

                    ++numChanged;
                    Log.Information("migrated rule id {RuleId}", rule.Id);
                }
                catch (Exception ex)
                {
                    ++numFailed;
                    Log.Error(ex, "failed to migrate rule id {RuleId}", rule.Id);
                }
            }

            Log.Information("Migrated Individual Automation Rules. {NumChanged} migrated, {NumFailed} skipped.", numChanged, numFailed);
        }
    }

    //2023 View
    internal class InputIndividualAutomationRuleView_Pre2024_1
    {
        /// <summary>
        /// Each property carries both Newtonsoft and System.Text.Json name attributes, so either
        /// serializer maps the same camelCase keys. This file reads the model only with
        /// System.Text.Json.
        /// </summary>
        [JsonProperty("name")]
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonProperty("isTransitionRule")]
        [System.Text.Json.Serialization.JsonPropertyName("isTransitionRule")]
        public bool IsTransitionRule { get; set; }

        [JsonProperty("overallDeviceGroupId")]
        [System.Text.Json.Serialization.JsonPropertyName("overallDeviceGroupId")]
        public int? OverallDeviceGroupId { get; set; }

        [JsonProperty("deviceTypeInDeviceGroups")]
        [System.Text.Json.Serialization.JsonPropertyName("deviceTypeInDeviceGroups")]
        public int DeviceTypeInDeviceGroups { get; set; }

        [JsonProperty("conditionRelation")]
        [System.Text.Json.Serialization.JsonPropertyName("conditionRelation")]
        public ConditionRelation ConditionRelation { get; set; }

        [JsonProperty("conditions")]
        [System.Text.Json.Serialization.JsonPropertyName("conditions")]
        public List<ConditionView> Conditions { get; set; }

        [JsonProperty("actions")]
        [System.Text.Json.Serialization.JsonPropertyName("actions")]
        public List<ConditionActionView> Actions { get; set; }

        [JsonProperty("timeCondition")]
        [System.Text.Json.Serialization.JsonPropertyName("timeCondition")]
        public TimeConditionView TimeCondition { get; set; }
    }
}
