/*
 * Renames stored references by replacing each key of a map with its value across several stores,
 * using Entity Framework for some and raw SQL batches for others. EditProperties updates rules,
 * device state properties, canvases, user preferences and report queries, in that order.
 * EditActions updates rules, canvases and action configurations. Both entry methods put the
 * context and map into fields that every private step reads, so the fields must be set before any
 * step runs. Each step logs its own failure and lets later steps run, except the preference step,
 * whose failure throws after earlier steps have already been committed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using log4net;
using Newtonsoft.Json.Linq;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Reports;

namespace Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper
{
    public class DuplicatesPropertiesHelper
    {
        /// <summary>
        /// Set by each entry method; the Entity Framework steps read from and save through it.
        /// </summary>
        private ApplicationDbContext context;
        /// <summary>
        /// Old name to new name. Pairs are applied one after another, so a new value that contains
        /// another key may be rewritten again by a later pair.
        /// </summary>
        private Dictionary<string, string> props;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Timeout in seconds for the raw SQL batches, which run one statement group per pair in a
        /// single command.
        /// </summary>
        private const int SqlCommandTimeout = 120;

        public void EditProperties(ApplicationDbContext context, Dictionary<string, string> prop)
        {
            this.context = context;
            this.props = prop;

            UpdateRules();
            UpdateDeviceProperties();
            UpdateCanvases();
            // When this step fails, rules, device properties and canvases are already saved, and
            // report queries are never reached.
            if (!UpdateUserPreferences())
            {
                throw new Exception();
            }
            UpdateReportsQueries();
        }

        public void EditActions(ApplicationDbContext context, Dictionary<string, string> prop)
        {
            this.context = context;
            this.props = prop;

            UpdateRules();
            UpdateCanvases();
            UpdateConfigs();
        }

        /// <summary>
        /// Replaces every key inside each rule's JSON text as a plain substring and saves all rules
        /// with one SaveChanges. Any error is logged and not rethrown.
        /// </summary>
        private void UpdateRules()
        {
            try
            {
                foreach (var item in context.Rules)
                {
                    foreach (var kvp in props)
                    {
                        if (!string.IsNullOrEmpty(item.RuleJson) && item.RuleJson.Contains(kvp.Key))
                        {
                            item.RuleJson = item.RuleJson.Replace(kvp.Key, kvp.Value);
                        }
                    }
                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to edit Rules: {ex}");
            }
        }

        /// <summary>
        /// Builds one T-SQL batch with a block for each pair. If the MigrateStateToEAV table
        /// exists, the block rewrites its StateJson text. Otherwise it merges property rows: it
        /// finds the old and new property ids, inserts the new name if missing, moves the values to
        /// the new id and deletes the old row.
        /// </summary>
        private void UpdateDeviceProperties()
        {
            var cmdBuilder = new StringBuilder();
            var parameters = new List<SqlParameter>();
            var index = 0;
            // Declared once at the top and reassigned in every block, so each pair starts from
            // freshly selected ids.
            cmdBuilder.Append("declare @oldId int; declare @newdpId int;");
            foreach (var kvp in props)
            {
                // Each pair gets numbered parameters; for example, the second pair uses @key1 and
                // @value1. Names are passed as parameters rather than as SQL text.
                var keyParam = $"@key{index}";
                var valueParam = $"@value{index}";
                parameters.Add(new SqlParameter(keyParam, kvp.Key));
                // A null new name is sent as an empty string.
                parameters.Add(new SqlParameter(valueParam, kvp.Value ?? string.Empty));
                index++;
                cmdBuilder.Append($"IF OBJECT_ID('MigrateStateToEAV') IS NOT NULL BEGIN " +
                    $"Update [DratavoConnectManagementServer].[dbo].[MigrateStateToEAV] set [StateJson] = REPLACE([StateJson], {keyParam}, {valueParam}); ");
                cmdBuilder.Append("END ELSE BEGIN ");
                // If no row has the old name, @oldId is NULL. The following update and delete then
                // match nothing, because comparing with NULL is never true.
                cmdBuilder.Append($"set @oldId = (select id from[DratavoConnectManagementServer].[dbo].[DeviceStateProperties] Where Name = {keyParam});");
                cmdBuilder.Append($"set @newdpId = (select id from[DratavoConnectManagementServer].[dbo].[DeviceStateProperties] Where Name = {valueParam});");
                cmdBuilder.Append($"IF @newdpId IS NULL BEGIN INSERT INTO[DratavoConnectManagementServer].[dbo].[DeviceStateProperties](Name) Values({valueParam}); ");
                // SCOPE_IDENTITY gives the id of the row just inserted in this batch.
                cmdBuilder.Append("set @newdpId = SCOPE_IDENTITY(); END; ");
                // Values are moved to the new id before the old property row is deleted, so no
                // value is left pointing at a removed id.
                cmdBuilder.Append("update [DratavoConnectManagementServer].[dbo].[DeviceStateValues] set PropertyId = @newdpId where PropertyId = @oldId; delete [DratavoConnectManagementServer].[dbo].[DeviceStateProperties] where Id = @oldId; ");
                cmdBuilder.Append("END; ");
            }
            // Open and execute are inside the try, so errors are logged; Close runs afterwards in
            // both cases.
            var sqlConnection = new SqlConnection(Config.ManagementServerConnection);
            var cmd = new SqlCommand(cmdBuilder.ToString(), sqlConnection);
            cmd.Parameters.AddRange(parameters.ToArray());
            cmd.CommandTimeout = SqlCommandTimeout;
            try
            {
                sqlConnection.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to edit Device Properties: {ex}");
            }
            sqlConnection.Close();
            cmdBuilder.Clear();
        }

        /// <summary>
        /// Sends one UPDATE per pair in a single batch. The LIKE filter limits the rewrite to
        /// canvas blobs that contain the key.
        /// </summary>
        private void UpdateCanvases()
        {
            var cmdBuilder = new StringBuilder();
            var parameters = new List<SqlParameter>();
            var index = 0;
            foreach (var kvp in props)
            {
                var keyParam = $"@key{index}";
                var valueParam = $"@value{index}";
                parameters.Add(new SqlParameter(keyParam, kvp.Key));
                parameters.Add(new SqlParameter(valueParam, kvp.Value ?? string.Empty));
                index++;
                cmdBuilder.Append($"Update [DratavoConnectManagementServer].[dbo].[Canvas] set [JsonBlob] = REPLACE([JsonBlob], {keyParam}, {valueParam}) Where [JsonBlob] Like '%' + {keyParam} + '%'; ");
            }
            var sqlConnection = new SqlConnection(Config.ManagementServerConnection);
            var cmd = new SqlCommand(cmdBuilder.ToString(), sqlConnection);
            cmd.Parameters.AddRange(parameters.ToArray());
            cmd.CommandTimeout = SqlCommandTimeout;
            try
            {
                sqlConnection.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to edit Canvas: {ex}");
            }
            sqlConnection.Close();
            cmdBuilder.Clear();
        }

        /// <summary>
        /// Handles four kinds of preference and saves them with one SaveChanges. A failure before
        /// the save leaves none of these changes saved; it is logged and reported as false.
        /// </summary>
        private bool UpdateUserPreferences()
        {
            try
            {
                // Favourite property lists have every key replaced, and then any new name that now
                // appears more than once is removed.
                var prefenceList = context.UserPreferences.Where(x => x.PropertyName == "favoritePropertyIds").ToList();
                prefenceList.ForEach(x => x.PropertyValue = Replace(x.PropertyValue));
                prefenceList = RemoveDuplicateFavourites(prefenceList);

                // Loads all preferences before filtering in memory, but selects the same rows the
                // filtered query above would.
                var prefenceActionsList = context.UserPreferences.ToList().Where(x => x.PropertyName == "favoriteActionIds").ToList();
                prefenceActionsList.ForEach(x => x.PropertyValue = Replace(x.PropertyValue));
                prefenceActionsList = RemoveDuplicateFavourites(prefenceActionsList);

                var selectedCols = context.UserPreferences.Where(x => x.PropertyName == "selectedColumnsDeviceGrid");
                foreach (var pref in selectedCols)
                {
                    foreach (var kvp in props)
                    {
                        if (pref.PropertyValue.Contains(kvp.Key))
                        {
                            pref.PropertyValue = pref.PropertyValue.Replace(kvp.Key, kvp.Value);
                        }
                        // Different first and last positions mean the new name occurs at least
                        // twice. For example, "x" in [\"x\",\"y\",\"x\"] is found at positions 2
                        // and 10.
                        if (pref.PropertyValue.IndexOf(kvp.Value) != pref.PropertyValue.LastIndexOf(kvp.Value))
                        {
                            // Expects an object with a "sets" array, where each set has a
                            // "columns" array.
                            var columnsjson = JToken.Parse(pref.PropertyValue);
                            var subcolumns = columnsjson.SelectToken("sets").ToList();
                            foreach (var set in subcolumns)
                            {
                                var cols = set.SelectToken("columns").ToList().Select(x => x.ToString()).ToList();
                                // Removes the earliest matching entries until one remains, so the
                                // last column containing the name is kept. For example, [a, x, b,
                                // x] becomes [a, b, x].
                                while (cols.Where(x => x.Contains(kvp.Value)).Count() > 1)
                                {
                                    cols.Remove(cols.First(x => x.Contains(kvp.Value)));
                                }
                                // Each kept column text is parsed back into a token to rebuild the
                                // array.
                                var replacement = JArray.FromObject((cols.Select(x => JToken.Parse(x)).ToList()));
                                set.SelectToken("columns").Replace(replacement);
                            }
                            // The edited sets are written back into the parsed tree before it is
                            // serialized into the preference.
                            columnsjson.SelectToken("sets").Replace(JToken.FromObject(subcolumns));
                            pref.PropertyValue = columnsjson.ToString();
                        }
                    }
                }

                var charInputs = context.UserPreferences.Where(x => x.PropertyName == "chartInputs");
                foreach (var pref in charInputs)
                {
                    foreach (var kvp in props)
                    {
                        if (pref.PropertyValue.Contains(kvp.Key))
                        {
                            pref.PropertyValue = pref.PropertyValue.Replace(kvp.Key, kvp.Value);
                        }
                        if (pref.PropertyValue.IndexOf(kvp.Value) != pref.PropertyValue.LastIndexOf(kvp.Value))
                        {
                            // Chart inputs are expected as a top-level JSON array and are
                            // deduplicated the same way, keeping the last match.
                            var inputJson = JArray.Parse(pref.PropertyValue);
                            var values = inputJson.Select(x => x.ToString()).ToList();
                            while (values.Where(x => x.Contains(kvp.Value)).Count() > 1)
                            {
                                values.Remove(values.First(x => x.Contains(kvp.Value)));
                            }
                            inputJson = JArray.FromObject((values.Select(x => JToken.Parse(x)).ToList()));
                            pref.PropertyValue = inputJson.ToString();
                        }
                    }
                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to edit user prefences: {ex}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites the comma-separated included and excluded id lists and the no-index id list,
        /// dropping repeats after each pair. For example, "a,b,c" with a renamed to c gives
        /// "c,b,c", which reduces to the ids c and b.
        /// </summary>
        private void UpdateReportsQueries()
        {
            try
            {
                var reports = context.SavedReportQuerys;
                foreach (var rep in reports)
                {
                    foreach (var kvp in props)
                    {
                        if (!string.IsNullOrEmpty(rep.IncludedPropertyIdsString))
                        {
                            var incProps = rep.IncludedPropertyIdsString.Replace(kvp.Key, kvp.Value).Split(',').Select(x => x).ToList();
                            incProps = incProps.Distinct().ToList();
                            rep.IncludedPropertyIdsString = string.Join(",", incProps);
                        }
                        if (!string.IsNullOrEmpty(rep.ExcludedPropertyIdsString))
                        {
                            var incProps = rep.ExcludedPropertyIdsString.Replace(kvp.Key, kvp.Value).Split(',').Select(x => x).ToList();
                            incProps = incProps.Distinct().ToList();
                            rep.ExcludedPropertyIdsString = string.Join(",", incProps);
                        }
                        // Runs for every report, whatever the string lists hold. If this list is
                        // null, the error is caught and no report change is saved.
                        rep.ExcludedNoIndexPropertyIds = rep.ExcludedNoIndexPropertyIds.Select(x => x.Replace(kvp.Key, kvp.Value)).ToList();
                        rep.ExcludedNoIndexPropertyIds = rep.ExcludedNoIndexPropertyIds.Distinct().ToList();
                    }
                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to edit Reports Queries: {ex}");
            }
        }

        /// <summary>
        /// Applies the same substring replacement to action configuration inputs and saves them
        /// with one SaveChanges, logging any error.
        /// </summary>
        private void UpdateConfigs()
        {
            try
            {
                var configs = context.ActionConfiguration;
                foreach (var item in configs)
                {
                    foreach (var kvp in props)
                    {
                        if (!string.IsNullOrEmpty(item.ActionConfigurationInputs) && item.ActionConfigurationInputs.Contains(kvp.Key))
                        {
                            item.ActionConfigurationInputs = item.ActionConfigurationInputs.Replace(kvp.Key, kvp.Value);
                        }
                    }
                }
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to edit Action Configurations: {ex}");
            }
        }

        /// <summary>
        /// Edits each preference in place and returns the same list. For each new name that occurs
        /// more than once, the last ,"name" occurrence is cut off repeatedly; for example,
        /// [\"a\",\"b\",\"a\"] becomes [\"a\",\"b\"].
        /// </summary>
        private List<UserPreferences> RemoveDuplicateFavourites(List<UserPreferences> prefs)
        {
            foreach (var pref in prefs)
            {
                foreach (var tst in props.Values)
                {
                    while (pref.PropertyValue.IndexOf(tst) != pref.PropertyValue.LastIndexOf(tst))
                    {
                        var duplicate = ",\"" + tst + "\"";
                        var duplicateIndex = pref.PropertyValue.LastIndexOf(duplicate);
                        // Stops when the remaining repeat is not in the ,"name" form, for example
                        // when it sits inside a longer string, so the loop cannot run forever.
                        if (duplicateIndex < 0)
                        {
                            break;
                        }
                        pref.PropertyValue = pref.PropertyValue.Remove(duplicateIndex, duplicate.Length);
                    }
                }
            }
            return prefs;
        }

        /// <summary>
        /// Applies every pair in the map's enumeration order to one buffer, so later pairs see the
        /// results of earlier ones.
        /// </summary>
        private string Replace(string str)
        {
            var builder = new StringBuilder(str);
            foreach (var kvp in props)
            {
                builder.Replace(kvp.Key, kvp.Value);
            }
            return builder.ToString();
        }
    }
}
