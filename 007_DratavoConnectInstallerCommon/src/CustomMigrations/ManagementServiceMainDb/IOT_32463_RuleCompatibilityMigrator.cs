/*
 * Repairs stored action and enrollment rules whose actions are bound to device types that cannot
 * run them, and deletes rules that have nothing left to target. ApplyAsync opens one SQL
 * connection and builds two lookups once: the action ids each device type's profile declares, and
 * the actions each action configuration contains. It then reads the target rules into memory and
 * passes each rule's JSON through RepairRuleJson, which deserializes it into lightweight views,
 * strips incompatible device type bindings, drops actions left without scope and reserializes.
 * Repaired rules are updated one at a time inside the loop, while rules to delete are queued and
 * removed together with their dependent rows after the loop.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Installer.Common.CustomMigrationsManagement;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Configurations;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

namespace Dratavo.Connect.Installer.Common.CustomMigrations.ManagementServiceMainDb;

[CustomMigration(3, "DratavoConnectManagementServer")]
internal class IOT_32463_RuleCompatibilityMigrator : IMigration
{
    /// <summary>
    /// The logger is tagged with this class's type, found through reflection, so every entry
    /// carries this class as its source context.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Any action id starting with this prefix counts as supported on every device type.
    /// ApplyConfigurationActionId shares the prefix, so it must be tested first.
    /// </summary>
    private const string GlobalActionPrefix = "Global_";
    private const string ApplyConfigurationActionId = "Global_ApplyConfiguration";
    /// <summary>
    /// Key in an action's inputs whose first value holds the referenced action configuration id as
    /// a decimal string.
    /// </summary>
    private const string ApplyConfigurationInputId = "Configuration";
    public const string Id = "IOT-32463-RuleCompatibilityMigrator";

    public string MigrationId => Id;

    /// <summary>
    /// Error handling works at three levels. A failed lookup load aborts before any rule is
    /// touched. A failure on one rule is logged and that rule keeps its stored JSON. A failed
    /// delete batch is logged, and deletedCount stays 0.
    /// </summary>
    public async Task ApplyAsync(MigrationContext context)
    {
        await using var connection = new SqlConnection(context.ConnectionString);
        await connection.OpenAsync();

        Dictionary<int, HashSet<string>> deviceTypeActionIds;
        Dictionary<int, List<ActionConfigurationActionView>> actionConfigurations;

        // Both lookups are loaded before any write, so a load failure leaves the database exactly
        // as it was.
        try
        {
            deviceTypeActionIds = await LoadDeviceTypeActionIdsAsync(connection);
            actionConfigurations = await LoadActionConfigurationsAsync(connection);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to load device type profiles or action configurations for rule compatibility repair. Skipping repair.");
            return;
        }

        // With no device types at all, every device type a rule binds would be unknown, so every
        // non-global action would look unsupported. Repair is skipped rather than stripping every
        // binding.
        if (deviceTypeActionIds.Count == 0)
        {
            Log.Debug("No device types found, skipping rule compatibility repair.");
            return;
        }

        // All target rules are read into a list first, so no data reader is still open on the
        // connection when the update and delete commands run on it.
        var targetRules = await FetchTargetRulesAsync(connection);

        var repairedCount = 0;
        var deletedCount = 0;
        var ruleIdsToDelete = new List<int>();

        foreach (var rule in targetRules)
        {
            // FetchTargetRulesAsync already drops NULL JSON. This check also skips empty strings.
            if (string.IsNullOrEmpty(rule.RuleJson))
            {
                continue;
            }

            try
            {
                // When needsWrite is false, the returned JSON is the input unchanged and is not
                // used.
                var (needsWrite, deleteRule, repairedRuleJson) = RepairRuleJson(rule.RuleType, rule.RuleJson, deviceTypeActionIds, actionConfigurations);

                // A rule marked for deletion is not rewritten, even if its repair changed it. Its
                // id is queued so all deletions happen in one pass after the loop.
                if (deleteRule)
                {
                    ruleIdsToDelete.Add(rule.RuleId);
                    Log.Information("Rule {RuleId} ({RuleType}) has no remaining compatible actions/device types after compatibility repair and will be deleted.", rule.RuleId, rule.RuleType);
                    continue;
                }

                if (needsWrite)
                {
                    // Each update commits on its own, so a later failure does not undo rules
                    // already repaired.
                    await UpdateRuleJsonAsync(connection, rule.RuleId, repairedRuleJson);
                    repairedCount++;
                    Log.Information("Repaired incompatible action/device-type bindings on rule {RuleId} ({RuleType}).", rule.RuleId, rule.RuleType);
                }
            }
            catch (Exception ex)
            {
                // This catch covers JSON parse errors in the repair and failed updates. The loop
                // then moves on to the next rule.
                Log.Error(ex, "Failed to repair rule {RuleId} ({RuleType}) for compatibility. Leaving rule as-is.", rule.RuleId, rule.RuleType);
            }
        }

        if (ruleIdsToDelete.Count > 0)
        {
            try
            {
                await DeleteIrreparableRulesAsync(connection, ruleIdsToDelete);
                // The count is set only after DeleteIrreparableRulesAsync returns without
                // throwing.
                deletedCount = ruleIdsToDelete.Count;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to delete irreparable rules {RuleIds}.", string.Join(",", ruleIdsToDelete));
            }
        }

        Log.Information("Rule compatibility repair complete. {RepairedCount} rule(s) repaired, {DeletedCount} rule(s) deleted.", repairedCount, deletedCount);
    }

    /// <summary>
    /// Builds a map from device type id to the keys of the profile's Actions dictionary. The set
    /// ignores case, so an action id "REBOOT" matches a profile key "Reboot". A NULL, empty or
    /// unparsable profile still gets an entry, with an empty set. That device type then supports
    /// only global actions.
    /// </summary>
    private static async Task<Dictionary<int, HashSet<string>>> LoadDeviceTypeActionIdsAsync(SqlConnection connection)
    {
        var result = new Dictionary<int, HashSet<string>>();

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT [Id], [DeviceProfile] FROM [dbo].[DeviceTypes]";
        await using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var deviceTypeId = reader.GetInt32(0);
            var deviceProfileJson = reader.IsDBNull(1) ? null : reader.GetString(1);

            if (string.IsNullOrEmpty(deviceProfileJson))
            {
                result[deviceTypeId] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                continue;
            }

            try
            {
                var profile = ProfileRepresentation.Deserialize(deviceProfileJson);
                // A profile that deserializes to null, or has null Actions, also yields an empty
                // set.
                result[deviceTypeId] = new HashSet<string>(profile?.Actions?.Keys ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not parse device profile for device type {DeviceTypeId}. Treating it as having no actions for repair purposes.", deviceTypeId);
                result[deviceTypeId] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
        }

        return result;
    }

    /// <summary>
    /// Builds a map from configuration id to the list of actions stored in its
    /// ActionConfigurationInputs JSON. NULL, empty, unparsable or null-deserializing input becomes
    /// an empty list, and IsActionConfigurationSupportedByDeviceType rejects an empty list, so such
    /// a configuration is treated as unsupported.
    /// </summary>
    private static async Task<Dictionary<int, List<ActionConfigurationActionView>>> LoadActionConfigurationsAsync(SqlConnection connection)
    {
        var result = new Dictionary<int, List<ActionConfigurationActionView>>();

        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT [Id], [ActionConfigurationInputs] FROM [dbo].[ActionConfiguration]";
        await using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var configurationId = reader.GetInt32(0);
            var inputsJson = reader.IsDBNull(1) ? null : reader.GetString(1);

            if (string.IsNullOrEmpty(inputsJson))
            {
                result[configurationId] = new List<ActionConfigurationActionView>();
                continue;
            }

            try
            {
                result[configurationId] = JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(inputsJson, JsonSerializerUtilities.DefaultOptions)
                                          ?? new List<ActionConfigurationActionView>();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not parse action configuration {ConfigurationId}. Treating it as incompatible for repair purposes.", configurationId);
                result[configurationId] = new List<ActionConfigurationActionView>();
            }
        }

        return result;
    }

    /// <summary>
    /// Returns id, type and JSON for rules whose RuleType is one of the interpolated enum integers.
    /// RepairRuleJson later dispatches on that same type.
    /// </summary>
    private static async Task<List<(int RuleId, RuleType RuleType, string RuleJson)>> FetchTargetRulesAsync(SqlConnection connection)
    {
        var rules = new List<(int RuleId, RuleType RuleType, string RuleJson)>();

        await using var command = connection.CreateCommand();

        var actionRuleType = (int)RuleType.Action;
        var actionInputRuleType = (int)RuleType.Action;
        var enrollmentSchedulerRuleType = (int)RuleType.Enrollment;

        command.CommandText = $"""
                               SELECT [Id], [RuleType], [RuleJson] 
                               FROM [dbo].[Rules] 
                               WHERE [RuleType] IN ({actionRuleType}, {actionInputRuleType}, {enrollmentSchedulerRuleType})
                               """;

        await using var reader = await command.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            // Rows with NULL RuleJson are dropped here, so GetString never sees a NULL value.
            if (reader.IsDBNull(2)) continue;
            rules.Add((reader.GetInt32(0), (RuleType)reader.GetInt32(1), reader.GetString(2)));
        }

        return rules;
    }

    /// <summary>
    /// Replaces the whole RuleJson column of one rule, passing the JSON and the id as typed
    /// parameters.
    /// </summary>
    private static async Task UpdateRuleJsonAsync(SqlConnection connection, int ruleId, string newRuleJson)
    {
        await using var updateCommand = new SqlCommand("UPDATE [dbo].[Rules] SET [RuleJson] = @RuleJson WHERE [Id] = @Id", connection);
        updateCommand.Parameters.Add("@RuleJson", System.Data.SqlDbType.NVarChar).Value = newRuleJson;
        updateCommand.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = ruleId;
        await updateCommand.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Each id gets one batch. It first deletes the email, SMS and Slack templates and the
    /// auto-enrollment schedules that reference the rule, then the rule row itself, so no dependent
    /// row is left pointing at a deleted rule. If a batch throws, the loop stops, and the remaining
    /// ids are left in place for ApplyAsync to log.
    /// </summary>
    private static async Task DeleteIrreparableRulesAsync(SqlConnection connection, IReadOnlyCollection<int> ruleIds)
    {
        if (ruleIds.Count == 0) return;

        foreach (var id in ruleIds)
        {
            using var deleteCommand = connection.CreateCommand();
            deleteCommand.CommandText = """
                                        DELETE FROM [dbo].[EmailTemplates] WHERE [RuleId] = @RuleId;
                                        DELETE FROM [dbo].[SmsTemplates] WHERE [RuleId] = @RuleId;
                                        DELETE FROM [dbo].[SlackMessageTemplates] WHERE [RuleId] = @RuleId;
                                        DELETE FROM [dbo].[AutoEnrollmentSchedules] WHERE [EnrollmentRuleId] = @RuleId;
                                        
                                        DELETE FROM [dbo].[Rules] WHERE [Id] = @RuleId;
                                    """;
            deleteCommand.Parameters.Add("@RuleId", System.Data.SqlDbType.Int).Value = id;
            await deleteCommand.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Returns whether an action (<paramref name="actionId"/>) can be legitimately applied to a device of the
    /// supplied device type, based on the device type's profile and its global action prefix.
    /// </summary>
    private static bool IsActionSupportedByDeviceType(
        string actionId,
        IDictionary<string, InputView>? inputs,
        int deviceTypeId,
        IReadOnlyDictionary<int, HashSet<string>> deviceTypeActionIds,
        IReadOnlyDictionary<int, List<ActionConfigurationActionView>> actionConfigurations,
        HashSet<int>? parentConfigurationIds = null)
    {
        // An empty action id has nothing to check against, so it does not make a device type
        // incompatible.
        if (string.IsNullOrEmpty(actionId))
        {
            return true;
        }

        // This test must come before the prefix test. Otherwise "Global_ApplyConfiguration" would
        // pass as a plain global action, and the configuration it references would never be
        // inspected.
        if (actionId == ApplyConfigurationActionId)
        {
            return IsActionConfigurationSupportedByDeviceType(
                inputs,
                deviceTypeId,
                deviceTypeActionIds,
                actionConfigurations,
                parentConfigurationIds);
        }

        if (actionId.StartsWith(GlobalActionPrefix, StringComparison.Ordinal))
        {
            // Global actions are always supported regardless of the device type.
            return true;
        }

        if (!deviceTypeActionIds.TryGetValue(deviceTypeId, out var supportedActions))
        {
            // Unknown device type - be conservative and treat it as incompatible so we repair it.
            return false;
        }

        // Membership uses the loader's case-insensitive comparer.
        return supportedActions.Contains(actionId);
    }

    /// <summary>
    /// Resolves an update-configuration action to its referenced action configuration, then requires
    /// every operation inside that configuration to be supported by the device type.
    /// </summary>
    private static bool IsActionConfigurationSupportedByDeviceType(
        IDictionary<string, InputView>? inputs,
        int deviceTypeId,
        IReadOnlyDictionary<int, HashSet<string>> deviceTypeActionIds,
        IReadOnlyDictionary<int, List<ActionConfigurationActionView>> actionConfigurations,
        HashSet<int>? parentConfigurationIds)
    {
        // A configuration action whose inputs carry no readable configuration id is rejected
        // outright.
        if (!TryGetActionConfigurationId(inputs, out var configurationId))
        {
            return false;
        }

        // parentConfigurationIds holds the configurations on the current recursion path. The set
        // is created on the first level and shared with nested calls through
        // IsActionSupportedByDeviceType. If Add returns false, this configuration is already on
        // the path, so it references itself directly or indirectly. For example, configuration 5
        // containing an ApplyConfiguration action that points back to 5 returns false here.
        parentConfigurationIds ??= new HashSet<int>();
        if (!parentConfigurationIds.Add(configurationId))
        {
            Log.Warning("Circular action configuration reference detected for configuration {ConfigurationId}. Treating it as incompatible for repair purposes.", configurationId);
            return false;
        }

        try
        {
            // The empty check matters because All over an empty list returns true, which would
            // accept a configuration containing no actions.
            if (!actionConfigurations.TryGetValue(configurationId, out var configurationActions) || configurationActions.Count == 0)
            {
                // Missing or empty referenced configurations are stale and cannot be treated as legitimate scope.
                return false;
            }

            // Nested configuration actions recurse through IsActionSupportedByDeviceType with the
            // same path set. A single unsupported nested action makes the whole configuration
            // unsupported for this device type.
            return configurationActions.All(action => IsActionSupportedByDeviceType(
                action.ActionId,
                action.Inputs,
                deviceTypeId,
                deviceTypeActionIds,
                actionConfigurations,
                parentConfigurationIds));
        }
        finally
        {
            // Removing the id on exit keeps the set limited to the current path. Two sibling
            // actions that both reference configuration 7 therefore each add and remove 7 in turn,
            // and neither is reported as circular.
            parentConfigurationIds.Remove(configurationId);
        }
    }

    /// <summary>
    /// Reads the configuration id from the first value of the Configuration input. It returns false
    /// with configurationId 0 when inputs are null, the key is absent, or there are no values.
    /// </summary>
    private static bool TryGetActionConfigurationId(IDictionary<string, InputView>? inputs, out int configurationId)
    {
        configurationId = 0;

        if (inputs is not null
            && inputs.TryGetValue(ApplyConfigurationInputId, out var configurationInput)
            && configurationInput?.Values is { Count: > 0 })
        {
            // For example, Values ["12", "9"] gives 12 and true, while ["abc"] gives false.
            return int.TryParse(configurationInput.Values[0], out configurationId);
        }

        return false;
    }

    /// <summary>
    /// Returns (needsWrite, shouldDelete, repairedRuleJson) for a single rule.
    /// </summary>
    private static (bool NeedsWrite, bool ShouldDelete, string RuleJson) RepairRuleJson(
        RuleType ruleType,
        string ruleJson,
        IReadOnlyDictionary<int, HashSet<string>> deviceTypeActionIds,
        IReadOnlyDictionary<int, List<ActionConfigurationActionView>> actionConfigurations)
    {
        // Rule types without a repair path come back unchanged with no write and no delete.
        return ruleType switch
        {
            RuleType.Action or RuleType.Action => RepairActionRule(ruleJson, deviceTypeActionIds, actionConfigurations),
            RuleType.Enrollment => RepairEnrollmentRule(ruleJson, deviceTypeActionIds, actionConfigurations),
            _ => (false, false, ruleJson)
        };
    }

    private static (bool NeedsWrite, bool ShouldDelete, string RuleJson) RepairActionRule(
        string ruleJson,
        IReadOnlyDictionary<int, HashSet<string>> deviceTypeActionIds,
        IReadOnlyDictionary<int, List<ActionConfigurationActionView>> actionConfigurations)
    {
        // A JSON literal null yields a null rule, and the rule is then left as it is.
        var rule = JsonSerializer.Deserialize<LegacyInputActionRuleView>(ruleJson, JsonSerializerUtilities.DefaultOptions);
        if (rule is null)
        {
            return (false, false, ruleJson);
        }

        // Incompatibility is computed over the device types the actions bind, then removed from
        // every action's bindings.
        var incompatibleDeviceTypeIds = FindIncompatibleDeviceTypeIds(
            rule.Actions,
            deviceTypeActionIds,
            actionConfigurations);
        var wasRepaired = RepairActions(rule.Actions, incompatibleDeviceTypeIds);

        // An action rule with no actions left is deleted. This includes a rule that had no actions
        // before repair, which returns (false, true).
        if (rule.Actions is null || rule.Actions.Count == 0)
        {
            return (wasRepaired, true, ruleJson);
        }

        if (!wasRepaired)
        {
            return (false, false, ruleJson);
        }

        // Properties the views do not model live in extension data, so reserializing writes them
        // back alongside the repaired fields.
        return (true, false, JsonSerializer.Serialize(rule, JsonSerializerUtilities.DefaultOptions));
    }

    private static (bool NeedsWrite, bool ShouldDelete, string RuleJson) RepairEnrollmentRule(
        string ruleJson,
        IReadOnlyDictionary<int, HashSet<string>> deviceTypeActionIds,
        IReadOnlyDictionary<int, List<ActionConfigurationActionView>> actionConfigurations)
    {
        // Enrollment rules are checked against their overallDeviceTypeIDs list rather than each
        // action's own bindings.
        var rule = JsonSerializer.Deserialize<LegacyInputEnrollmentRuleView>(ruleJson, JsonSerializerUtilities.DefaultOptions);
        if (rule is null)
        {
            return (false, false, ruleJson);
        }

        // Determine incompatible device type ids from all verifiable actions in the rule.
        // If an action has no ActionId (can't verify), we skip it for this check
        var incompatibleFromOverall = rule.OverallDeviceTypeIds?
            .Where(deviceTypeId =>
                (rule.Actions ?? []).Any(action => !string.IsNullOrEmpty(action.ActionId)
                                                   && !IsActionSupportedByDeviceType(action.ActionId, action.Inputs, deviceTypeId, deviceTypeActionIds, actionConfigurations)))
            .ToHashSet()
            ?? [];

        // Remove incompatible device type ids from the rule's overall device types.
        var wasRepaired = false;
        if (incompatibleFromOverall.Count > 0 && rule.OverallDeviceTypeIds is not null)
        {
            var repairedDeviceTypeIds = rule.OverallDeviceTypeIds
                .Where(deviceTypeId => !incompatibleFromOverall.Contains(deviceTypeId))
                .ToList();
            if (repairedDeviceTypeIds.Count != rule.OverallDeviceTypeIds.Count)
            {
                Log.Information("Removing {RemovedCount} incompatible device type id(s) from enrollment rule's overallDeviceTypeIDs.", rule.OverallDeviceTypeIds.Count - repairedDeviceTypeIds.Count);
                rule.OverallDeviceTypeIds = repairedDeviceTypeIds;
                wasRepaired = true;
            }
        }

        // If all overall device types were incompatible, delete
        if (rule.OverallDeviceTypeIds is null || rule.OverallDeviceTypeIds.Count == 0)
        {
            return (wasRepaired, true, ruleJson);
        }

        // Remove the incompatible device types from each action's own device-type scope and drop
        // actions left without any scope.
        var repairedActions = RepairActions(rule.Actions, incompatibleFromOverall);
        // The flag combines changes to the overall list and changes to the actions, so either one
        // triggers a write.
        wasRepaired |= repairedActions;

        if (rule.Actions is null || rule.Actions.Count == 0)
        {
            return (wasRepaired, true, ruleJson);
        }

        if (!wasRepaired)
        {
            return (false, false, ruleJson);
        }

        return (true, false, JsonSerializer.Serialize(rule, JsonSerializerUtilities.DefaultOptions));
    }

    /// <summary>
    /// Scans the rule actions and returns the set of device type ids bound to them that do not
    /// support at least one of the rule's actions.
    /// </summary>
    private static HashSet<int> FindIncompatibleDeviceTypeIds(
        List<LegacyConditionActionView>? actions,
        IReadOnlyDictionary<int, HashSet<string>> deviceTypeActionIds,
        IReadOnlyDictionary<int, List<ActionConfigurationActionView>> actionConfigurations)
    {
        // An empty result means RepairActions has nothing to strip, though it can still remove
        // actions without scope.
        var incompatibleDeviceTypeIds = new HashSet<int>();
        if (actions is null || actions.Count == 0)
        {
            return incompatibleDeviceTypeIds;
        }

        // The candidate types are the distinct union of every action's DeviceTypeIds and its
        // deviceTypeInDeviceGroups type. DeviceIds contribute nothing here.
        foreach (var deviceTypeId in actions.SelectMany(action =>
                         (action.DeviceTypeIds ?? new List<int>())
                         .Concat(action.DeviceTypeInDeviceGroups is null
                             ? Enumerable.Empty<int>()
                             : new[] { action.DeviceTypeInDeviceGroups.DeviceTypeId }))
                     .Distinct())
        {
            // Each candidate is tested against every action in the rule, not just the actions
            // bound to it. If action A uses "Reboot" on type 1 and action B uses a global action
            // on type 2, type 2 is still marked incompatible when its profile lacks "Reboot".
            var isIncompatible = actions.Any(action => !string.IsNullOrEmpty(action.ActionId)
                                                       && !IsActionSupportedByDeviceType(
                                                           action.ActionId,
                                                           action.Inputs,
                                                           deviceTypeId,
                                                           deviceTypeActionIds,
                                                           actionConfigurations));

            if (isIncompatible)
            {
                incompatibleDeviceTypeIds.Add(deviceTypeId);
            }
        }

        return incompatibleDeviceTypeIds;
    }

    /// <summary>
    /// Removes device-type bindings that refer to incompatible device types, returning true when
    /// anything was changed.
    /// </summary>
    private static bool RepairActions(
        List<LegacyConditionActionView>? actions,
        IReadOnlySet<int> incompatibleDeviceTypeIds)
    {
        // Rules without actions report no change here, and their callers decide on deletion from
        // the empty list.
        if (actions is null || actions.Count == 0)
        {
            return false;
        }

        var repaired = false;
        var actionsWithNoCompatibleTargets = new List<LegacyConditionActionView>();

        foreach (var action in actions)
        {
            // Actions without an id are left entirely alone, including their bindings, and are
            // never removed for lacking scope.
            if (string.IsNullOrEmpty(action.ActionId))
            {
                continue;
            }

            // The whole group binding, including its group ids, is dropped when its single device
            // type is incompatible.
            if (action.DeviceTypeInDeviceGroups is not null
                && incompatibleDeviceTypeIds.Contains(action.DeviceTypeInDeviceGroups.DeviceTypeId))
            {
                Log.Information("Removing incompatible deviceTypeInDeviceGroups binding (deviceTypeId={DeviceTypeId}) for action {ActionId}.", action.DeviceTypeInDeviceGroups.DeviceTypeId, action.ActionId);
                action.DeviceTypeInDeviceGroups = null;
                repaired = true;
            }

            // Only ids in the incompatible set are filtered out. For example, [1, 2, 3] with {2}
            // becomes [1, 3], and the change is flagged.
            if (action.DeviceTypeIds is { Count: > 0 })
            {
                var repairedIds = action.DeviceTypeIds
                    .Where(deviceTypeId => !incompatibleDeviceTypeIds.Contains(deviceTypeId))
                    .ToList();

                if (repairedIds.Count != action.DeviceTypeIds.Count)
                {
                    Log.Information("Removing {RemovedCount} incompatible device type id(s) for action {ActionId}.", action.DeviceTypeIds.Count - repairedIds.Count, action.ActionId);
                    action.DeviceTypeIds = repairedIds;
                    repaired = true;
                }
            }

            // After repair, if the action has no remaining device type scope OR specific device target
            // left, flag it as irreparable and remove it here.
            var hasDeviceScope = action.DeviceTypeInDeviceGroups is not null
                                 || ((action.DeviceTypeIds?.Count) ?? 0) > 0
                                 || ((action.DeviceIds?.Count) ?? 0) > 0;

            if (!hasDeviceScope)
            {
                actionsWithNoCompatibleTargets.Add(action);
            }
        }

        // Removal happens after the loop because changing the list while enumerating it with
        // foreach throws.
        if (actionsWithNoCompatibleTargets.Count > 0)
        {
            foreach (var action in actionsWithNoCompatibleTargets)
            {
                Log.Information("Removing action {ActionId} that has no remaining compatible device type scope.", action.ActionId);
                actions.Remove(action);
            }

            repaired = true;
        }

        return repaired;
    }

    /// <summary>
    /// Minimal shape of a deviceTypeInDeviceGroups binding inside a rule action.
    /// </summary>
    private sealed class LegacyDeviceTypeInDeviceGroups
    {
        /// <summary>
        /// Property names are pinned explicitly to the stored JSON names.
        /// </summary>
        [JsonPropertyName("deviceGroupIds")]
        public List<int>? DeviceGroupIds { get; set; }

        [JsonPropertyName("deviceTypeId")]
        public int DeviceTypeId { get; set; }

        /// <summary>
        /// Extension data keeps any other properties of the binding, so they survive a round trip
        /// through serialization.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }

    /// <summary>
    /// Shared view of a rule action/condition (used by ActionRuleJsonView.Actions and both
    /// EnrollmentRuleJsonView.Conditions / EnrollmentRuleJsonView.Actions).
    /// </summary>
    private sealed class LegacyConditionActionView
    {
        /// <summary>
        /// The "IDs" capitalization in these names is part of the stored format, so it is pinned
        /// here.
        /// </summary>
        [JsonPropertyName("deviceTypeIDs")]
        public List<int>? DeviceTypeIds { get; set; }

        [JsonPropertyName("deviceIDs")]
        public List<int>? DeviceIds { get; set; }

        [JsonPropertyName("deviceTypeInDeviceGroups")]
        public LegacyDeviceTypeInDeviceGroups? DeviceTypeInDeviceGroups { get; set; }

        [JsonPropertyName("actionId")]
        public string? ActionId { get; set; }

        /// <summary>
        /// Inputs are read so ApplyConfiguration actions can find their referenced configuration
        /// id.
        /// </summary>
        [JsonPropertyName("inputs")]
        public IDictionary<string, InputView>? Inputs { get; set; }

        /// <summary>
        /// Any action properties not modeled here, such as action-specific settings, are kept and
        /// written back unchanged.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }

    /// <summary>
    /// Only actions are modeled. Every other property of an action rule passes through extension
    /// data untouched.
    /// </summary>
    private sealed class LegacyInputActionRuleView
    {
        [JsonPropertyName("actions")]
        public List<LegacyConditionActionView>? Actions { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }

    /// <summary>
    /// Only the overall device type list and actions are modeled. Any conditions in the stored JSON
    /// are kept in extension data and are not repaired.
    /// </summary>
    private sealed class LegacyInputEnrollmentRuleView
    {
        [JsonPropertyName("overallDeviceTypeIDs")]
        public List<int>? OverallDeviceTypeIds { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }

        [JsonPropertyName("actions")]
        public List<LegacyConditionActionView>? Actions { get; set; }
    }
}
