/*
 * Rewrites stored rule JSON for the add-device-to-group action. A true MoveWithinRootGroup input
 * is replaced by a SourceGroupsIDs input that lists group ids read from DeviceGroupClosure. Up
 * reads candidate rules with a LIKE filter, walks each rule's JSON tree to rewrite every object
 * that carries the flag, then writes every candidate rule back by Id. Each database step opens its
 * own connection from Config.ManagementServerConnection. Objects whose flag is false or null, or
 * whose target group is unusable, just lose the flag.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.SqlClient;
    using Dratavo.Connect.Common;
    using System.Collections.Generic;
    using System.Linq;
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public sealed partial class IOT16354 : DbMigration {
        private static readonly ILog Log = LogManager.GetLogger("AddDeviceToGroupActionMigration");

        private const string ActionId = "Global_AddDeviceToGroup";

        /// <summary>
        /// JSON property names inside an action object; MoveFlag is removed and may be replaced by
        /// a SourceGroupIds entry built from the TargetGroupId input.
        /// </summary>
        private const string MoveFlag = "MoveWithinRootGroup";
        private const string TargetGroupId = "GroupID";
        private const string SourceGroupIds = "SourceGroupsIDs";

        public override void Up() {
            Log.Debug("migrating rulejson from SourceGroupsIDs to newer inputs for AddDeviceToGroupAction");

            var rulesToUpdate = ReadRules();
            // ReadRules returns null rather than an empty dictionary when nothing matches, so both
            // cases end the migration here.
            if (rulesToUpdate == null || !rulesToUpdate.Any()) {
                Log.Debug("AddDeviceToGroupAction migration not needed. Skipping");
                return;
            }

            // Select is deferred, so group lookups run while ToDictionary enumerates it, after
            // ReadRules has already closed its connection.
            var updatedRules = rulesToUpdate.Select(kvp => {
                var jToken = JToken.Parse(kvp.Value);
                ReplaceMoveFlagWithSourceGroupIds(jToken);

                // Formatting.None stores compact JSON, so a rule's text can change even when no
                // flag in it was rewritten.
                return new KeyValuePair<int, string>(kvp.Key, jToken.ToString(Formatting.None));
            }).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            UpdateRuleSetNewRuleJson(updatedRules);

            // The count covers every candidate rule, since each one is written back whether or not
            // its JSON changed.
            Log.Debug($"AddDeviceToGroup migration completed. Rules Updated: {rulesToUpdate.Count}");
        }

        private Dictionary<int, string> ReadRules() {
            var read = new Dictionary<int, string>();
            // For example, the pattern '%Global_AddDeviceToGroup%MoveWithinRootGroup%' matches
            // only rows where the action id appears somewhere before the flag name; rules with no
            // flag are never loaded.
            const string query = $@"select [Id], [RuleJson] from [dbo].[Rules] where [Rules].[RuleJson] like '%{ActionId}%{MoveFlag}%'";

            using (var connection = new SqlConnection(Config.ManagementServerConnection)) {
                connection.Open();

                using (var command = new SqlCommand(query, connection)) {
                    using (var reader = command.ExecuteReader()) {
                        // With no rows the empty dictionary is discarded and null is returned.
                        if (!reader.HasRows) {
                            return null;
                        }

                        while (reader.Read()) {
                            // The direct cast requires Id to come back as a 32-bit int.
                            int id = (int)reader["Id"];
                            string json = reader["RuleJson"].ToString();
                            read.Add(id, json);
                        }
                    }
                }
            }

            Log.Debug($"AddDeviceToGroupAction to migrate: {read.Count}");
            return read;
        }

        /// <summary>
        /// Depth-first walk of the whole token tree: objects are rewritten and then descended into,
        /// arrays are descended into, and all other token types are left alone.
        /// </summary>
        private void ReplaceMoveFlagWithSourceGroupIds(JToken token) {
            if (token.Type == JTokenType.Object) {
                var obj = (JObject)token;

                // The object is rewritten before its properties are enumerated, so flag keys are
                // removed or added outside the foreach over them.
                ReplaceWithinObj(obj);

                foreach (JProperty prop in obj.Properties()) {
                    ReplaceMoveFlagWithSourceGroupIds(prop.Value);
                }
            } else if (token.Type == JTokenType.Array) {
                foreach (var child in token.Children()) {
                    ReplaceMoveFlagWithSourceGroupIds(child);
                }
            }
        }

        /// <summary>
        /// Every exit path removes MoveFlag, so after this call no object keeps the flag; only the
        /// last path can add SourceGroupIds.
        /// </summary>
        private void ReplaceWithinObj(JObject obj) {
            if (!obj.ContainsKey(MoveFlag)) {
                return;
            }

            // Covers a flag present with a JSON null value.
            if (obj[MoveFlag] == null || obj[MoveFlag].Type == JTokenType.Null) {
                obj.Remove(MoveFlag);
                return;
            }

            // Only a first value that parses as true triggers the rewrite; false, unparsable or
            // missing values just drop the flag.
            if (!bool.TryParse(obj[MoveFlag].ToObject<ActionInputForMigration>()?.values?.FirstOrDefault(), out var recursiveDelete) || !recursiveDelete) {
                obj.Remove(MoveFlag);
                return;
            }

            // A true flag with no usable target group cannot be expanded, so it is only dropped.
            if (!obj.ContainsKey(TargetGroupId) || obj[TargetGroupId] == null || obj[TargetGroupId].Type == JTokenType.Null) {
                obj.Remove(MoveFlag);
                return;
            }

            // The target's first value must parse as a non-zero int; "0" or text such as "abc"
            // drops the flag.
            if (!int.TryParse(obj[TargetGroupId].ToObject<ActionInputForMigration>()?.values?.FirstOrDefault(), out var targetGroupId) || targetGroupId == 0) {
                obj.Remove(MoveFlag);
                return;
            }
            
            // The flag is removed before the lookup, so if no groups come back the object ends up
            // with neither the flag nor a SourceGroupIds entry.
            obj.Remove(MoveFlag);
            // ToArray forces the lazy query to run now and closes its connection before the JSON
            // is touched.
            var allChildGroupIds = ReadAllGroupsWithinGroupTree(targetGroupId).ToArray();

            if (!allChildGroupIds.Any()) {
                return;
            }

            // All ids go into one comma-joined string, for example groups 5, 7 and 9 become
            // "5,7,9".
            var newParamValue = $"{string.Join(",", allChildGroupIds)}";
            // With the ids above this writes {"id":"SourceGroupsIDs","values":["5,7,9"]},
            // replacing any existing SourceGroupsIDs value.
            obj[SourceGroupIds] = JObject.FromObject(new ActionInputForMigration { id = SourceGroupIds, values = new string[] { newParamValue } });
        }

        /// <summary>
        /// The inner query takes the ParentId from the target's row with the largest Depth among
        /// non-zero parents, and the outer query returns every distinct Id listed under that
        /// ParentId. If the target has no such row the subquery gives NULL and nothing is returned.
        /// </summary>
        private IEnumerable<int> ReadAllGroupsWithinGroupTree(int targetGroupId) {
            // reading the whole tree under parent, instead of only recursive children under target group
            // it'll include siblings as well
            var query = $@"
                SELECT DISTINCT [Id] as GroupId
                FROM [DeviceGroupClosure]
                WHERE [ParentId] = (
					SELECT [ParentId]
					FROM [DeviceGroupClosure]
					WHERE Id = @targetGroupId AND [ParentId] != 0 AND [Depth] = (
						SELECT MAX([DeviceGroupClosure].[Depth])
						FROM [DeviceGroupClosure]
						WHERE [DeviceGroupClosure].[Id] = @targetGroupId AND [ParentId] != 0
					)
				)
            ";

            // As an iterator, the connection opens only when the caller starts enumerating and
            // closes when enumeration finishes or is disposed.
            using (var connection = new SqlConnection(Config.ManagementServerConnection)) {
                connection.Open();

                using (var command = new SqlCommand(query, connection)) {
                    command.Parameters.AddWithValue("@targetGroupId", targetGroupId);

                    using (var reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            yield return reader.GetInt32(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates rules one at a time by Id on a single shared connection; rows not in the
        /// dictionary are untouched.
        /// </summary>
        private void UpdateRuleSetNewRuleJson(Dictionary<int, string> rulesToUpdate) {
            const string query = $@"
                UPDATE [Rules]
                SET [Rules].[RuleJson] = @ruleJson
                WHERE [Rules].[Id] = @ruleId
            ";

            using (var connection = new SqlConnection(Config.ManagementServerConnection)) {
                connection.Open();

                foreach (var kvp in rulesToUpdate) {
                    using (var command = new SqlCommand(query, connection)) {
                        command.Parameters.AddWithValue("@ruleId", kvp.Key);
                        command.Parameters.AddWithValue("@ruleJson", kvp.Value);

                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Down is empty, so rolling back leaves the rewritten JSON in place.
        /// </summary>
        public override void Down() { }
    }

    /// <summary>
    /// Mirrors an action input object in rule JSON; the lowercase property names match the "id" and
    /// "values" keys read by ToObject and written by JObject.FromObject.
    /// </summary>
    internal class ActionInputForMigration {
        public string id { get; set; }
        public string[] values { get; set; }
    }
}
