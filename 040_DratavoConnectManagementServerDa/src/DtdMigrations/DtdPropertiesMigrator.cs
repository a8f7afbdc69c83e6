/*
 * Renames property or action ids across stored data, using a map from old id to new id.
 * EditProperties and EditActions put the EF context and the map into fields, then call the update
 * steps in a fixed order joined by &&. The first step that returns false stops the chain, and that
 * false is returned. Rules, user preferences, saved report queries and action configurations are
 * changed through the EF context, with one SaveChanges per step. Device state properties and
 * canvases are changed with raw SQL on connections built from Config.ManagementServerConnection.
 * The steps log a warning and return false on the failures they catch.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BlushingPenguin.JsonPath;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Serialization;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.Connect.ManagementServer.Database.DtdMigrations
{
    public class DtdPropertiesMigrator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Command timeout in seconds for every raw SQL command built here. Zero means SqlCommand
        /// waits without limit.
        /// </summary>
        private int SqlCommandTimeout = 300;
        private ApplicationDbContext context;
        /// <summary>
        /// Shared by every step. The entry methods assign it before calling any step, so a step
        /// cannot run without it.
        /// </summary>
        private Dictionary<string, string> oldToNewMap;

        public bool EditProperties(ApplicationDbContext context, Dictionary<string, string> prop, bool timeoutEnabled)
        {
            bool ranSuccessfully = true;
            // The zero is written to the field and never reset, so it stays for later calls on the
            // same instance, EditActions included.
            if (!timeoutEnabled)
            {
                SqlCommandTimeout = 0;
            }
            this.context = context;
            oldToNewMap = prop;

            // Rules are rewritten first. The device property table is then re-keyed before the
            // canvases, preferences and reports that refer to the same names.
            return ranSuccessfully && UpdateRules() && UpdateDeviceProperties() && UpdateCanvases() && UpdateUserPreferences() && UpdateReportsQueries();
        }

        public bool EditActions(ApplicationDbContext context, Dictionary<string, string> prop)
        {
            bool ranSuccessfully = true;
            this.context = context;
            oldToNewMap = prop;

            // The device property table, user preferences and report queries are left untouched
            // here. Action configurations are rewritten instead.
            return ranSuccessfully && UpdateRules() && UpdateCanvases() && UpdateConfigs();
        }

        private bool UpdateRules()
        {
            try
            {
                // Renames whole ids only (quoted, or inside a %macro%) over the whole rule JSON,
                // not a key that is part of a longer name. Map entries apply in enumeration order,
                // so a later key can match text written by an earlier value.
                foreach (var rule in context.Rules)
                {
                    foreach (var item in oldToNewMap)
                    {
                        // Example for key "cpu": it matches in "\"cpu\"" and "%cpu%", but not in
                        // "cpu_load", "cpu#avg" or "net.cpu", because \w covers the underscore.
                        var wholeId = new Regex($@"(?<![\w#.-]){Regex.Escape(item.Key)}(?![\w#.-])");
                        if (wholeId.IsMatch(rule.RuleJson))
                        {
                            // The evaluator returns the new id as literal text, so a '$' in it is
                            // not read as a substitution pattern.
                            rule.RuleJson = wholeId.Replace(rule.RuleJson, _ => item.Value);
                        }
                    }
                    // This is a literal text test with no whitespace. It only finds the flag when
                    // it is written compactly and followed by another member.
                    if (rule.RuleJson.Contains("\"isDataCollectionRule\":true,"))
                    {
                        var jsonObj = JsonNode.Parse(rule.RuleJson);
                        var collectedDeviceProperties = jsonObj.SelectToken("collectedDeviceProperties", false);
                        List<string> propsList = JsonSerializer.Deserialize<List<string>>(collectedDeviceProperties);
                        // Renames can turn two entries into the same id, and Distinct keeps the
                        // first. Example: ["a","b"] with a→b becomes ["b","b"], then ["b"].
                        propsList = propsList.Distinct().ToList();
                        collectedDeviceProperties.ReplaceWith(JsonSerializer.SerializeToNode(propsList));
                        rule.RuleJson = JsonSerializer.Serialize(jsonObj, JsonSerializerOptions.Default);
                    }
                }
                // One save covers all rules. An exception before this line leaves nothing from
                // this step saved.
                context.SaveChanges();
                Log.Debug("Successfully edited rules");
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to edit Rules");
                return false;
            }
        }

        private bool UpdateDeviceProperties()
        {
            List<Tuple<string, int>> oldPropIds = new List<Tuple<string, int>>();
            List<Tuple<string, int>> newPropIds = new List<Tuple<string, int>>();
            // Ends as the Id of the last row read before the loop stops. New ids are counted
            // upward from it.
            int highestId = 0;
            Stopwatch sw = new Stopwatch();
            SqlConnection sqlConnection = new SqlConnection(Config.ManagementServerConnection);


            StringBuilder query = new StringBuilder();
            query.AppendLine("select * from [DratavoConnectManagementServer].[dbo].[DeviceStateProperties]");
            try
            {
                sqlConnection.Open();
                using (SqlCommand command = new SqlCommand(query.ToString(), sqlConnection))
                {
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Reading stops at this row. Rows after it are neither collected nor
                        // counted into highestId.
                        if (reader["Name"].ToString() == "synthetic#last_connection_update_time")
                        {
                            break;
                        }
                        highestId = int.Parse(reader["Id"].ToString());
                        // A name can land in both lists when it is a key in one entry and a value
                        // in another.
                        if (oldToNewMap.ContainsKey(reader["Name"].ToString()))
                        {
                            oldPropIds.Add(Tuple.Create(reader["Name"].ToString(), highestId));
                        }
                        if (oldToNewMap.ContainsValue(reader["Name"].ToString()))
                        {
                            newPropIds.Add(Tuple.Create(reader["Name"].ToString(), highestId));
                        }
                    }
                    reader.Close();
                }
                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to read device state properties");
                return false;
            }

            // With no old names in the table there is nothing to move, so this counts as success.
            // It also means the map has at least one entry below, so the VALUES lists are never
            // empty before the trailing comma is trimmed.
            if (oldPropIds.Count == 0)
            {
                //done earlier
                return true;
            }

            query.Clear();
            List<string> newValues = oldToNewMap.Values.ToList();
            newValues.Sort();
            query.Append("DECLARE @table TABLE(old nvarchar(256), new nvarchar(256), newId int) INSERT INTO @table(old, new, newId) VALUES");

            List<SqlParameter> insertParameters = new List<SqlParameter>();
            int paramIndex = 0;
            foreach (KeyValuePair<string, string> kvp in oldToNewMap)
            {
                // Every map entry takes the next id, even when its new name already exists or
                // repeats.
                highestId++;
                // Records the first candidate id for a new name not yet known. Ids only grow, so
                // this matches the Min(newId) row the insert keeps.
                if (newPropIds.FirstOrDefault(y => y.Item1 == kvp.Value) == null)
                {
                    newPropIds.Add(Tuple.Create(kvp.Value, highestId));
                }
                query.Append($" (@old{paramIndex}, @new{paramIndex}, {highestId}),");
                insertParameters.Add(new SqlParameter($"@old{paramIndex}", kvp.Key));
                insertParameters.Add(new SqlParameter($"@new{paramIndex}", kvp.Value));
                paramIndex++;
            }
            query.Remove(query.Length - 1, 1);
            // Inserts only new names missing from the table, and for a repeated new name only its
            // smallest candidate id. Example: highestId 40 and {a→x, b→x, c→y} give rows (a,x,41),
            // (b,x,42), (c,y,43). x is inserted with 41 and y with 43, unless either already
            // exists.
            query.Append("Insert INTO [DratavoConnectManagementServer].[dbo].[DeviceStateProperties] (Id, Name) Select newId, T.new FROM @table T Where Not Exists (Select Name from [DratavoConnectManagementServer].[dbo].[DeviceStateProperties] Where T.new = [DratavoConnectManagementServer].[dbo].[DeviceStateProperties].Name) And T.newId = (Select Min(T2.newId) From @table T2 Where T2.new = T.new) ORDER BY T.new");
            // ExecuteQuery reopens the same connection that was closed after reading.
            if (!ExecuteQuery(query.ToString(), sqlConnection, insertParameters))
            {
                Log.Warning("Failed to insert new properties");
                return false;
            }
            query.Clear();

            // Re-points every value row from an old property id to its new id in one UPDATE. The
            // ids are integers read from the table, so they go into the text directly.
            query.Append("UPDATE DSV SET DSV.PropertyId = NewData.newpropid FROM [DratavoConnectManagementServer].[dbo].[DeviceStateValues] DSV INNER JOIN ( VALUES ");
            for (int i = 0; i < oldPropIds.Count; i++)
            {
                int oldId = oldPropIds[i].Item2;
                // Maps the old name to its new name, then takes the id from newPropIds. That is
                // either the existing row or the candidate added above. Example: a with id 7 → x
                // with id 41 gives (7,41).
                int newId = newPropIds.FirstOrDefault(x => oldToNewMap.TryGetValue(oldPropIds[i].Item1, out string? s) && x.Item1 == s).Item2;
                query.Append($"({oldId},{newId}),");
            }
            query.Remove(query.Length - 1, 1);
            query.Append(") NewData(oldpropid, newpropid) ON NewData.oldpropid = DSV.PropertyId");
            sw.Start();
            if (!ExecuteQuery(query.ToString(), sqlConnection))
            {
                Log.Warning("Failed to update property Ids");
                return false;
            }
            sw.Stop();
            Log.Debug("updating properties took {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
            query.Clear();

            // Runs only after the values have been re-pointed, so no value row still carries a
            // deleted id.
            query.Append($"delete [DratavoConnectManagementServer].[dbo].[DeviceStateProperties] where Id In ({string.Join(", ", oldPropIds.Select(x => x.Item2))})");
            if (!ExecuteQuery(query.ToString(), sqlConnection))
            {
                Log.Warning("Failed to delete old property Ids");
                return false;
            }
            return true;
        }

        private bool UpdateCanvases()
        {
            StringBuilder query = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            int paramIndex = 0;
            foreach (KeyValuePair<string, string> kvp in oldToNewMap)
            {
                // All entries run as one batch, in order, so later entries see earlier
                // replacements. Unlike in UpdateRules, REPLACE changes every substring occurrence,
                // not only whole ids.
                query.Append($"Update [DratavoConnectManagementServer].[dbo].[Canvas] set [JsonBlob] = REPLACE([JsonBlob], @key{paramIndex}, @value{paramIndex}) Where [JsonBlob] Like '%' + @key{paramIndex} + '%' ");
                parameters.Add(new SqlParameter($"@key{paramIndex}", kvp.Key));
                parameters.Add(new SqlParameter($"@value{paramIndex}", kvp.Value));
                paramIndex++;
            }

            SqlConnection sqlConnection = new SqlConnection(Config.ManagementServerConnection);
            SqlCommand sqlCmd = new SqlCommand(query.ToString(), sqlConnection);
            sqlCmd.Parameters.AddRange(parameters.ToArray());
            sqlCmd.CommandTimeout = SqlCommandTimeout;
            try
            {
                sqlConnection.Open();
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to edit Canvas");
                return false;
            }
            sqlConnection.Close();
            query.Clear();
            Log.Debug("Successfully edited Canvas");
            return true;
        }

        private bool UpdateUserPreferences()
        {
            try
            {
                #region "Favourites"
                // Favourite lists are JSON string arrays. Substring replacement can make two
                // entries equal, so duplicates are removed afterwards.
                List<UserPreferences> prefs = context.UserPreferences.Where(x => x.PropertyName == "favoritePropertyIds").ToList();
                prefs.ForEach(x =>
                {
                    x.PropertyValue = Replace(x.PropertyValue);
                });
                prefs = RemoveDuplicateFavourites(prefs);

                // All preferences are loaded before filtering in memory. The rows picked are the
                // same as with a filtered query.
                List<UserPreferences> actionPrefs = context.UserPreferences.ToList().Where(x => x.PropertyName == "favoriteActionIds").ToList();
                actionPrefs.ForEach(x =>
                {
                    x.PropertyValue = Replace(x.PropertyValue);
                });
                actionPrefs = RemoveDuplicateFavourites(actionPrefs);
                #endregion

                #region "Selected Columns"
                foreach (var pref in context.UserPreferences.Where(x => x.PropertyName == "selectedColumnsDeviceGrid").ToList())
                {
                    SelectedColumnsDeviceGrid prefCol = JsonSerializer.Deserialize<SelectedColumnsDeviceGrid>(pref.PropertyValue);
                    foreach (var item in oldToNewMap)
                    {
                        // The test reads the original text, because PropertyValue is only
                        // rewritten after the loop.
                        if (pref.PropertyValue.Contains(item.Key))
                        {
                            foreach (ColumnDeviceGridSet set in prefCol.Sets)
                            {
                                foreach (var column in set.Columns)
                                {
                                    if (column.Id == item.Key)
                                    {
                                        column.Id = item.Value;
                                    }
                                }
                                // Keeps the first column for each id. Example: ids a and b with
                                // a→b leave a single b, taken from the first column.
                                set.Columns = set.Columns.GroupBy(p => p.Id).Select(g => g.First()).ToList();
                            }
                        }
                    }
                    // Re-serialized even when nothing was renamed.
                    pref.PropertyValue = JsonSerializer.Serialize(prefCol, JsonSerializerOptions.Default);
                }
                #endregion

                #region "Chart Inputs"
                foreach (UserPreferences pref in context.UserPreferences.Where(x => x.PropertyName == "chartInputs").ToList())
                {
                    foreach (KeyValuePair<string, string> kvp in oldToNewMap)
                    {
                        if (pref.PropertyValue.Contains(kvp.Key))
                        {
                            pref.PropertyValue = pref.PropertyValue.Replace(kvp.Key, kvp.Value);
                        }

                        // The new id appears more than once in the text, possibly after the
                        // replacement just made.
                        if (pref.PropertyValue.IndexOf(kvp.Value) != pref.PropertyValue.LastIndexOf(kvp.Value))
                        {
                            JsonArray arr = (JsonArray)JsonNode.Parse(pref.PropertyValue);
                            List<string> enry = arr.Select(x => x.ToString()).ToList();
                            // Drops the earliest entries whose text contains the new id until one
                            // is left, so the last such entry stays. Example: entries A, B, C
                            // where A and C contain it leave B and C.
                            while (enry.Where(x => x.Contains(kvp.Value)).Count() > 1)
                            {
                                enry.Remove(enry.First(x => x.Contains(kvp.Value)));
                            }
                            arr = (JsonArray)JsonSerializer.SerializeToNode(enry.Select(x => JsonNode.Parse(x)).ToList());
                            pref.PropertyValue = arr.ToString();
                        }
                    }
                }
                #endregion

                Log.Debug("Successfully edited user prefences");
                // One save covers the favourites, columns and chart inputs.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to edit user preferences");
                return false;
            }
            return true;
        }

        private bool UpdateReportsQueries()
        {
            try
            {
                foreach (SavedReportQuery query in context.SavedReportQuerys)
                {
                    foreach (KeyValuePair<string, string> kvp in oldToNewMap)
                    {
                        if (query.IncludedNoIndexPropertyIds.Contains(kvp.Key))
                        {
                            // The new id is added and then the old one removed. Remove drops only
                            // the first occurrence, and Distinct below collapses repeats. Example:
                            // ["a","b"] with a→b goes to ["a","b","b"], then ["b","b"], then
                            // ["b"].
                            query.IncludedNoIndexPropertyIds.Add(kvp.Value);
                            query.IncludedNoIndexPropertyIds.Remove(kvp.Key);
                        }
                        if (query.ExcludedNoIndexPropertyIds.Contains(kvp.Key))
                        {
                            query.ExcludedNoIndexPropertyIds.Add(kvp.Value);
                            query.ExcludedNoIndexPropertyIds.Remove(kvp.Key);
                        }
                    }
                    query.IncludedNoIndexPropertyIds = query.IncludedNoIndexPropertyIds.Distinct().ToList();
                    query.ExcludedNoIndexPropertyIds = query.ExcludedNoIndexPropertyIds.Distinct().ToList();
                }
                context.SaveChanges();
                Log.Debug("Successfully edited Reports Queries");
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to edit Reports Queries");
                return false;
            }
        }

        private bool UpdateConfigs()
        {
            try
            {
                foreach (ActionConfiguration query in context.ActionConfiguration)
                {
                    foreach (KeyValuePair<string, string> kvp in oldToNewMap)
                    {
                        if (query.ActionConfigurationInputs.Contains(kvp.Key))
                        {
                            // Plain substring replacement inside the stored inputs text.
                            query.ActionConfigurationInputs = query.ActionConfigurationInputs.Replace(kvp.Key, kvp.Value);
                        }
                    }
                }
                context.SaveChanges();
                Log.Debug("Successfully edited Action Configurations");
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to edit Action Configurations");
                return false;
            }
        }


        #region "Helper Functions"
        /// <summary>
        /// Changes each preference in place and returns the same list. Each PropertyValue must
        /// parse as a JSON string array.
        /// </summary>
        private List<UserPreferences> RemoveDuplicateFavourites(List<UserPreferences> prefs)
        {
            foreach (var pref in prefs)
            {
                List<string> eachSet = JsonSerializer.Deserialize<List<string>>(pref.PropertyValue);
                eachSet = eachSet.Distinct().ToList();
                pref.PropertyValue = JsonSerializer.Serialize(eachSet);
            }

            return prefs;
        }
          
        /// <summary>
        /// Replaces in map enumeration order, so a later key can act on text written by an earlier
        /// value. Example: {a→b, b→c} turns "a" into "c".
        /// </summary>
        private string Replace(string str)
        {
            StringBuilder builder = new StringBuilder(str);
            foreach (var item in oldToNewMap)
            {
                builder.Replace(item.Key, item.Value);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Opens the given connection on every call and closes it after success, so callers must
        /// pass it closed.
        /// </summary>
        private bool ExecuteQuery(string query, SqlConnection sqlConnection, List<SqlParameter>? parameters = null)
        {
            SqlCommand sqlCmd = new SqlCommand(query, sqlConnection);
            if (parameters != null)
            {
                sqlCmd.Parameters.AddRange(parameters.ToArray());
            }
            sqlCmd.CommandTimeout = SqlCommandTimeout;
            try
            {
                sqlConnection.Open();
                sqlCmd.ExecuteNonQuery();
                sqlConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to edit Device Properties");
                return false;
            }
        }
        #endregion
    }
}
