/*
 * Renames property or action ids across stored data during a DTD migration, given a map from old
 * id to new id. A caller passes the context and map to EditProperties or EditActions, which store
 * them in fields and then run a fixed sequence of update steps. Each step reads those fields,
 * commits its own changes, and returns false on error, which stops the rest of the sequence.
 * Rules, user preferences, report queries and action configurations are changed through the Entity
 * Framework context. Canvases and the device state property and value tables are changed with SQL
 * text built here and run on new SqlConnection objects from Config.ManagementServerConnection.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BlushingPenguin.JsonPath;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DtdMigrations
{
    /// <summary>
    /// Used to migrate property and action ids during DTD migrations.
    /// </summary>
    public class DtdPropertiesMigrator
    {
        /// <summary>
        /// Logger tagged with this class as its source context, which it finds by reflection on the
        /// current method's declaring type.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Set by EditProperties or EditActions before any update step runs. Every private step
        /// reads these fields instead of taking parameters, so the steps must only be called after
        /// one of those entry points.
        /// </summary>
        private ApplicationDbContext context;
        private Dictionary<string, string> oldToNewMap;
        /// <summary>
        /// Command timeout in seconds for the commands built in UpdateCanvases and ExecuteQuery;
        /// the reader in UpdateDeviceProperties keeps the SqlCommand default. A value of 0 makes
        /// SqlCommand wait without limit.
        /// </summary>
        private int SqlCommandTimeout = 300;

        /// <summary>
        /// Edit properties used in canvases, device grid, rules and user preferences.
        /// </summary>
        /// <param name="prop">Mapping from old propertyid to new propertyid</param>
        /// <returns>if the edit was successful</returns>
        public bool EditProperties(ApplicationDbContext context, Dictionary<string, string> prop, bool timeoutEnabled)
        {
            bool success = true;
            if (!timeoutEnabled)
            {
                // Only ever lowered here and never restored, so later calls on the same instance,
                // EditActions included, also run without a limit.
                SqlCommandTimeout = 0;
            }

            this.context = context;
            this.oldToNewMap = prop;

            // Each step runs only while every earlier one returned true, because &&
            // short-circuits. Steps that already ran have saved their changes, so a failure part
            // way through leaves the earlier ones applied.
            success = success && UpdateRules();

            success = success && UpdateDeviceProperties();

            success = success && UpdateCanvases();

            success = success && UpdateUserPreferences();

            success = success && UpdateReportsQueries();

            return success;
        }

        /// <summary>
        /// Action ids take a shorter chain than EditProperties: rules, canvases and action
        /// configurations, with no change to the device state tables, preferences or report
        /// queries. It leaves SqlCommandTimeout as it is.
        /// </summary>
        public bool EditActions(ApplicationDbContext context, Dictionary<string, string> prop)
        {
            bool success = true;

            this.context = context;
            this.oldToNewMap = prop;

            success = success && UpdateRules();

            success = success && UpdateCanvases();

            success = success && UpdateConfigs();

            return success;
        }

        private bool UpdateRules()
        {
            try
            {
                // Edits the JSON of every rule in memory and saves all rules at once at the end.
                // An exception from any rule skips SaveChanges and returns false.
                foreach (var rule in context.Rules)
                {
                    foreach (var oldAndNew in oldToNewMap)
                    {
                        // Replaces whole ids only (quoted, or inside a %macro%), not a key that is
                        // part of a longer id; applied in dictionary order, so a value mapped
                        // earlier can still be matched by a later key.
                        var wholeId = new Regex($@"(?<![\w#.-]){Regex.Escape(oldAndNew.Key)}(?![\w#.-])");
                        if (wholeId.IsMatch(rule.RuleJson))
                        {
                            rule.RuleJson = wholeId.Replace(rule.RuleJson, _ => oldAndNew.Value);
                        }
                    }

                    // Two old ids mapped to one new id, or an old id mapped to an id already in
                    // the list, leave the same id twice in collectedDeviceProperties, so data
                    // collection rules get that list de-duplicated. The test is on exact text, so
                    // it matches only JSON written without spaces where the flag is true and
                    // another member follows it.
                    if (rule.RuleJson.Contains("\"isDataCollectionRule\":true,"))
                    {
                        var doc = JsonNode.Parse(rule.RuleJson);

                        // Has to be JsonNode type in order to replace it in rule.RuleJson
                        var collectedDeviceProperties = doc.SelectToken("collectedDeviceProperties")!;
                        var propertyIds = JsonSerializer.Deserialize<List<string>>(collectedDeviceProperties);
                        // Distinct keeps the first occurrence of each id in its order, e.g.
                        // ["a","b","b"] becomes ["a","b"].
                        propertyIds = propertyIds.Distinct().ToList();
                        collectedDeviceProperties.ReplaceWith(JsonSerializer.SerializeToNode(propertyIds));

                        // Reserializes the whole document, so the stored rule's layout is replaced
                        // by the compact output of JsonSerializerOptions.Default.
                        rule.RuleJson = doc.ToJsonString(JsonSerializerOptions.Default);
                    }
                }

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
            // Pairs of property name and table Id for existing rows: oldPropIds holds names that
            // are keys of the map, and newPropIds holds names that are values. newPropIds later
            // also gets the Ids chosen for new names that have no row yet.
            List<Tuple<string, int>> oldPropIds = new List<Tuple<string, int>>();
            List<Tuple<string, int>> newPropIds = new List<Tuple<string, int>>();

            int maxPropId = 0;

            Stopwatch sw = new Stopwatch();

            // One connection object is shared by the read below and each ExecuteQuery call.
            // ExecuteQuery opens and closes it itself, so it must be closed between uses.
            SqlConnection connection = new SqlConnection(Config.ManagementServerConnection);

            //Find Properties and ids
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine("select * from [DratavoConnectManagementServer].[dbo].[DeviceStateProperties]");
            try
            {
                connection.Open();
                using (SqlCommand findPropIdsCommand = new SqlCommand(strBuilder.ToString(), connection))
                {
                    // Execute command, and use DataReader to read the results of select command
                    SqlDataReader sdr = findPropIdsCommand.ExecuteReader();
                    while (sdr.Read())
                    {
                        if (sdr["Name"].ToString() == "synthetic#last_connection_update_time")
                        {
                            // Id's after this point are synthetic and will not be duplicated in any map and
                            // Will never be changed
                            break;
                        }

                        // After the loop this holds the Id of the last row read before the marker
                        // row, and new Ids are numbered on from it.
                        maxPropId = int.Parse(sdr["Id"].ToString());
                        if (oldToNewMap.ContainsKey(sdr["Name"].ToString()))
                        {
                            oldPropIds.Add(Tuple.Create(sdr["Name"].ToString(), maxPropId));
                        }
                        if (oldToNewMap.ContainsValue(sdr["Name"].ToString()))
                        {
                            newPropIds.Add(Tuple.Create(sdr["Name"].ToString(), maxPropId));
                        }
                    }

                    sdr.Close();
                }
                // Closed here because ExecuteQuery calls Open on this same object, and
                // SqlConnection.Open throws if the connection is already open.
                connection.Close();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to read device state properties");
                return false;
            }

            // If none of the old names has a row, there are no values to move, so no new property
            // rows are inserted either.
            if (oldPropIds.Count == 0)
            {
                // No properties to edit
                return true;
            }

            strBuilder.Clear();

            //New props ordered by default collation
            var newPropsCollationOrder = oldToNewMap.Values.ToList();
            // Sorted copy of the new names; it is not used below.
            newPropsCollationOrder.Sort();
            // The table variable exists only within its batch, so the VALUES rows and the insert
            // that reads @table are appended into one command text.
            strBuilder.Append("DECLARE @table TABLE(old nvarchar(256), new nvarchar(256), newId int) INSERT INTO @table(old, new, newId) VALUES");

            foreach (var kvp in oldToNewMap)
            {
                // Incremented for every map entry, even when the new name already has a row, so
                // candidate Ids can skip numbers. Example: map {A→B, C→D} and rows A=1, C=2, X=3
                // before the marker give maxPropId 3, then B gets 4 and D gets 5.
                maxPropId++;
                // A new name that already has a row keeps its existing Id in newPropIds. Its
                // @table row still carries the fresh number, but the insert below skips it because
                // the name exists.
                if (newPropIds.FirstOrDefault(y => y.Item1 == kvp.Value) == null)
                {
                    //To generate mapping old propId to new propId
                    newPropIds.Add(Tuple.Create(kvp.Value, maxPropId));
                }

                strBuilder.Append($" ('{EscapeSql(kvp.Key)}', '{EscapeSql(kvp.Value)}', {maxPropId}),");
            }

            // Drops the trailing comma after the last VALUES tuple.
            strBuilder.Remove(strBuilder.Length - 1, 1);

            //Load in new properties into table
            strBuilder.Append("Insert INTO [DratavoConnectManagementServer].[dbo].[DeviceStateProperties] (Id, Name) " +
                "Select newId, T.new FROM @table T " +
                "Where Not Exists (Select Name from [DratavoConnectManagementServer].[dbo].[DeviceStateProperties] Where T.new = [DratavoConnectManagementServer].[dbo].[DeviceStateProperties].Name) " +
                "ORDER BY T.new");

            // Continuing the example, rows (4, B) and (5, D) are inserted.
            if (!ExecuteQuery(strBuilder.ToString(), connection))
            {
                Log.Warning($"Failed to insert new properties");
                return false;
            }

            strBuilder.Clear();

            //Update from old property Ids to new Properties
            strBuilder.Append("UPDATE DSV SET DSV.PropertyId = NewData.newpropid FROM [DratavoConnectManagementServer].[dbo].[DeviceStateValues] DSV INNER JOIN ( VALUES ");

            // Emits one pair for each old name that was found in the table.
            for (int i = 0; i < oldPropIds.Count; i++)
            {
                var oldId = oldPropIds[i].Item2;
                // Finds the Id recorded for the name the old name maps to. In the example, A=1
                // gives the pair (1,4) and C=2 gives (2,5).
                var newId = newPropIds.FirstOrDefault(x => oldToNewMap.TryGetValue(oldPropIds[i].Item1, out string property) && x.Item1 == property).Item2;
                strBuilder.Append($"({oldId},{newId}),");
            }

            // Drops the trailing comma before closing the VALUES list and naming its columns.
            strBuilder.Remove(strBuilder.Length - 1, 1);
            strBuilder.Append(") NewData(oldpropid, newpropid) ON NewData.oldpropid = DSV.PropertyId");
            // Times only the value update and logs the result at debug level.
            sw.Start();
            if (!ExecuteQuery(strBuilder.ToString(), connection))
            {
                Log.Warning($"Failed to update property Ids");
                return false;
            }
            sw.Stop();

            Log.Debug("updating properties took {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);

            strBuilder.Clear();
            // Old property rows are deleted last, after no value points at them any more; in the
            // example these are Ids 1 and 2.
            strBuilder.Append($"delete [DratavoConnectManagementServer].[dbo].[DeviceStateProperties] where Id In ({string.Join(", ", oldPropIds.Select(x => x.Item2))})");
            if (!ExecuteQuery(strBuilder.ToString(), connection))
            {
                Log.Warning($"Failed to delete old property Ids");
                return false;
            }

            return true;
        }

        private bool UpdateCanvases()
        {
            StringBuilder strBuilder = new StringBuilder();
            // One UPDATE per map entry is appended into a single command and run in map order, so
            // a value written by an earlier entry can be matched by a later key. REPLACE changes
            // every substring occurrence in JsonBlob, not only whole ids; the LIKE filter only
            // limits which rows are touched.
            foreach (var kvp in oldToNewMap)
            {
                strBuilder.Append($"Update [DratavoConnectManagementServer].[dbo].[Canvas] " +
                    $"set [JsonBlob] = REPLACE([JsonBlob], '{EscapeSql(kvp.Key)}', '{EscapeSql(kvp.Value)}') " +
                    $"Where [JsonBlob] Like '%{EscapeSql(kvp.Key)}%'");
            }

            var connection = new SqlConnection(Config.ManagementServerConnection);
            SqlCommand command = new SqlCommand(strBuilder.ToString(), connection);
            command.CommandTimeout = SqlCommandTimeout;

            try
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to edit Canvas");
                return false;
            }

            connection.Close();
            strBuilder.Clear();

            Log.Debug("Successfully edited Canvas");
            return true;
        }

        private bool UpdateUserPreferences()
        {
            try
            {
                //Favourite DashboardValues
                var favDashPrefs = context.UserPreferences.Where(x => x.PropertyName == "favoritePropertyIds").ToList();
                favDashPrefs.ForEach(x => x.PropertyValue = Replace(x.PropertyValue));
                favDashPrefs = RemoveDuplicateFavourites(favDashPrefs);

                //Favourite ScopedActions
                var favActPrefs = context.UserPreferences.ToList().Where(x => x.PropertyName == "favoriteActionIds").ToList();
                favActPrefs.ForEach(x => x.PropertyValue = Replace(x.PropertyValue));
                favActPrefs = RemoveDuplicateFavourites(favActPrefs);

                //Selected columns DeviceGrid
                var selectColsPrefs = context.UserPreferences.Where(x => x.PropertyName == "selectedColumnsDeviceGrid").ToList();
                foreach (var selectColPref in selectColsPrefs)
                {
                    var selectedColumnsGrid = JsonSerializer.Deserialize<SelectedColumnsDeviceGrid>(selectColPref.PropertyValue);
                    foreach (var oldAndNew in oldToNewMap)
                    {
                        // The key is looked for in the stored JSON text, and only then are the
                        // columns whose Id equals the key exactly renamed. A key found only inside
                        // a longer id changes nothing.
                        if (selectColPref.PropertyValue.Contains(oldAndNew.Key))
                        {
                            foreach (var columnSet in selectedColumnsGrid.Sets)
                            {
                                foreach (var column in columnSet.Columns)
                                {
                                    // Renaming can leave two columns with one Id in a set, e.g.
                                    // [A, B] with A→B becomes [B, B]. The grouping after this loop
                                    // keeps the first column of each Id, giving [B].
                                    if (column.Id == oldAndNew.Key)
                                    {
                                        column.Id = oldAndNew.Value;
                                    }
                                }

                                //Remove any duplicates
                                columnSet.Columns = columnSet.Columns.GroupBy(p => p.Id).Select(g => g.First()).ToList();
                            }
                        }
                    }

                    // Every selectedColumnsDeviceGrid preference is reserialized, whether or not
                    // it changed.
                    selectColPref.PropertyValue = JsonSerializer.Serialize(selectedColumnsGrid);
                }

                //Chart Inputs
                var chartPrefs = context.UserPreferences.Where(x => x.PropertyName == "chartInputs").ToList();
                foreach (var chartPref in chartPrefs)
                {
                    foreach (var oldAndNew in oldToNewMap)
                    {
                        if (chartPref.PropertyValue.Contains(oldAndNew.Key))
                        {
                            // Plain substring replacement, so a key inside a longer id is also
                            // changed.
                            chartPref.PropertyValue = chartPref.PropertyValue.Replace(oldAndNew.Key, oldAndNew.Value);
                        }

                        // If old and new property are already in same list - Remove old. New one will eventually replace old one
                        if (chartPref.PropertyValue.IndexOf(oldAndNew.Value) != chartPref.PropertyValue.LastIndexOf(oldAndNew.Value))
                        {
                            // Parses the value as a JSON array and turns each element into text.
                            // Elements containing the new id are then removed from the front until
                            // one remains, so the last element naming the id is kept. The check is
                            // by substring, so an element with a longer id that contains it also
                            // counts.
                            JsonArray jsonArray = (JsonArray)JsonNode.Parse(chartPref.PropertyValue);
                            var nodesAsStrings = jsonArray.Select(x => x.ToString()).ToList();
                            while (nodesAsStrings.Where(x => x.Contains(oldAndNew.Value)).Count() > 1)
                            {
                                nodesAsStrings.Remove(nodesAsStrings.First(x => x.Contains(oldAndNew.Value)));
                            }

                            jsonArray = (JsonArray)JsonSerializer.SerializeToNode(nodesAsStrings.Select(x => JsonNode.Parse(x)).ToList());
                            chartPref.PropertyValue = jsonArray.ToString();
                        }
                    }
                }

                Log.Debug("Successfully edited user prefences");
                // Saves all preference edits from this method at once, and only if nothing above
                // threw.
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
                // These id lists are matched by exact element, unlike the substring edits
                // elsewhere: the new id is appended and the first occurrence of the old one is
                // removed. Example: [A, B] with A→B becomes [A, B, B], then [B, B], and the
                // Distinct below leaves [B].
                foreach (var query in context.SavedReportQuerys)
                {
                    foreach (var oldAndNew in oldToNewMap)
                    {
                        // Update Saved Report Queries
                        // E.g IncludedNoIndexPropertyIds
                        if (query.IncludedNoIndexPropertyIds.Contains(oldAndNew.Key))
                        {
                            query.IncludedNoIndexPropertyIds.Add(oldAndNew.Value);
                            query.IncludedNoIndexPropertyIds.Remove(oldAndNew.Key);
                        }

                        // Update Excluded Saved Report Queries
                        // E.g ExcludedNoIndexPropertyIds
                        if (query.ExcludedNoIndexPropertyIds.Contains(oldAndNew.Key))
                        {
                            query.ExcludedNoIndexPropertyIds.Add(oldAndNew.Value);
                            query.ExcludedNoIndexPropertyIds.Remove(oldAndNew.Key);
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
                foreach (var config in context.ActionConfiguration)
                {
                    foreach (var oldAndNew in oldToNewMap)
                    {
                        // ActionConfigurationInputs is edited as text, in map order, so every
                        // occurrence of the key is replaced, including one inside a longer id.
                        if (config.ActionConfigurationInputs.Contains(oldAndNew.Key))
                        {
                            config.ActionConfigurationInputs = config.ActionConfigurationInputs.Replace(oldAndNew.Key, oldAndNew.Value);
                        }
                    }
                }

                context.SaveChanges();
                Log.Debug("Successfully edited Action Configurations");
                return true;
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "Failed to edit Action Configurations");
                return false;
            }
        }

        /// <summary>
        /// Returns the same list. Each preference is changed in place to its array with repeated
        /// entries removed, keeping the first occurrence.
        /// </summary>
        private List<UserPreferences> RemoveDuplicateFavourites(List<UserPreferences> prefs)
        {
            foreach (var favPref in prefs)
            {
                List<string> favProps = JsonSerializer.Deserialize<List<string>>(favPref.PropertyValue);
                favProps = favProps.Distinct().ToList();
                favPref.PropertyValue = JsonSerializer.Serialize(favProps);
            }
            return prefs;
        }

        /// <summary>
        /// Applies every mapping in turn to the running result, so with A→B then B→C an A ends as
        /// C. The outcome follows the dictionary's enumeration order.
        /// </summary>
        private string Replace(string str)
        {
            var sb = new StringBuilder(str);
            foreach (var kvp in oldToNewMap)
            {
                sb.Replace(kvp.Key, kvp.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'x
        /// becomes O''x; null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Expects the connection to be closed on entry, since it opens it, and closes it again on
        /// success for the next call. Any error is logged under one fixed message and reported as
        /// false.
        /// </summary>
        private bool ExecuteQuery(string query, SqlConnection sqlConnection)
        {
            SqlCommand command = new SqlCommand(query, sqlConnection);
            command.CommandTimeout = SqlCommandTimeout;

            try
            {
                sqlConnection.Open();
                command.ExecuteNonQuery();
                sqlConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to edit Device Properties");
                return false;
            }
        }
    }
}
