/*
 * Checks a SQL Server database for stored data that still refers to the keys held by
 * DtdMigrationProperties, and reports which areas contain such references. Explore opens one
 * connection and runs five checks in turn, over rules, report queries, action configurations,
 * canvases and device state properties. Each check stops at its first match and sets a flag on the
 * shared ExplorerResult, which turns the flags into one sentence. A failing check is logged and
 * counted as no match.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Linq;
using Serilog;

namespace Dratavo.Connect.Common.DtdMigrations
{
    public class DtdMigrationExplorer
    {
        /// <summary>
        /// Tags every entry with the source context "Installer" instead of this type's name.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(Serilog.Core.Constants.SourceContextPropertyName, "Installer");
        /// <summary>
        /// Explore only ever sets these flags to true and never clears them.
        /// </summary>
        private ExplorerResult result = new ExplorerResult();

        /// <summary>
        /// Returns the text from GetResult, which is empty when no check matched. The connection is
        /// opened outside any try, so a failure to open throws to the caller, while query failures
        /// inside the checks are only logged.
        /// </summary>
        public string Explore(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                if (ExploreRules(connection))
                {
                    result.rules = true;
                }

                if (ExploreReports(connection))
                {
                    result.reports = true;
                }

                if (ExploreConfigurations(connection))
                {
                    result.configs = true;
                }

                if (ExploreCanvases(connection))
                {
                    result.canvases = true;
                }

                if (ExploreDeviceProperties(connection))
                {
                    result.deviceProperties = true;
                }
            }

            return result.GetResult();
        }

        private bool ExploreRules(SqlConnection connection)
        {
            try
            {
                // Reads rows until one RuleJson contains a property key, an action key or the
                // source id of an action to modify. Because this is a substring test, a key inside
                // a longer id also counts.
                using (var cmd = new SqlCommand("Select * From [DratavoConnectManagementServer].[dbo].[Rules]", connection))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (DtdMigrationProperties.Properties.Keys.Any(x => reader["RuleJson"].ToString().Contains(x))
                            || DtdMigrationProperties.Actions.Keys.Any(x => reader["RuleJson"].ToString().Contains(x))
                            || DtdMigrationProperties.ActionsToModify.Any(x => reader["RuleJson"].ToString().Contains(x.FromActionId)))
                        {
                            // Returning here disposes the reader and command. This frees the
                            // connection for the next check's query, since a connection without
                            // multiple active result sets allows only one open reader.
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failed query or a missing column ends up here, and the method returns false,
                // the same as finding nothing.
                Log.Error($"Could not explore rules: {e}");
            }

            return false;
        }

        private bool ExploreReports(SqlConnection connection)
        {
            try
            {
                using (var cmd = new SqlCommand("Select * From [DratavoConnectManagementServer].[dbo].[SavedReportQueries]", connection))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The included and excluded id lists are each tested against property keys
                        // only; action keys are not looked for in reports.
                        if (DtdMigrationProperties.Properties.Keys.Any(x => reader["IncludedPropertyIdsString"].ToString().Contains(x)))
                        {
                            return true;
                        }

                        if (DtdMigrationProperties.Properties.Keys.Any(x => reader["ExcludedPropertyIdsString"].ToString().Contains(x)))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Could not explore reports: {e}");
            }

            return false;
        }

        private bool ExploreConfigurations(SqlConnection connection)
        {
            try
            {
                using (var cmd = new SqlCommand("SELECT * FROM [DratavoConnectManagementServer].[dbo].[ActionConfiguration]", connection))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Besides the keys tested for rules, these inputs are also searched for
                        // argument action ids.
                        if (DtdMigrationProperties.Properties.Keys.Any(x => reader["ActionConfigurationInputs"].ToString().Contains(x))
                            || DtdMigrationProperties.Actions.Keys.Any(x => reader["ActionConfigurationInputs"].ToString().Contains(x))
                            || DtdMigrationProperties.ActionsToModify.Any(x => reader["ActionConfigurationInputs"].ToString().Contains(x.FromActionId))
                            || DtdMigrationProperties.Arguments.Any(x => reader["ActionConfigurationInputs"].ToString().Contains(x.ActionId)))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Could not explore configurations: {e}");
            }

            return false;
        }

        private bool ExploreDeviceProperties(SqlConnection connection)
        {
            // With no keys the IN list would be empty, which SQL Server rejects, so the method
            // returns false without querying.
            if (DtdMigrationProperties.Properties.Count == 0)
            {
                return false;
            }

            var keys = DtdMigrationProperties.Properties.Keys.ToList();
            // Builds one placeholder per key, so three keys give "@p0, @p1, @p2". Only these
            // generated names enter the SQL text; the keys are bound as parameters below, with
            // index i pairing each key to its placeholder.
            var values = string.Join(", ", keys.Select((x, i) => $"@p{i}"));

            try
            {
                using (var cmd = new SqlCommand($"SELECT * FROM [DratavoConnectManagementServer].[dbo].[DeviceStateProperties] Where Name in ({values})", connection))
                {
                    for (var i = 0; i < keys.Count; i++)
                    {
                        cmd.Parameters.AddWithValue($"@p{i}", keys[i]);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        // A row whose Name equals a key is enough, and no row is read. Unlike the
                        // other checks, this is an exact match, not a substring test.
                        if (reader.HasRows)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Could not explore device properties: {e}");
            }

            return false;
        }

        private bool ExploreCanvases(SqlConnection connection)
        {
            try
            {
                using (var cmd = new SqlCommand("SELECT * FROM [DratavoConnectManagementServer].[dbo].[Canvas]", connection))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (DtdMigrationProperties.Properties.Keys.Any(x => reader["JsonBlob"].ToString().Contains(x))
                            || DtdMigrationProperties.Actions.Keys.Any(x => reader["JsonBlob"].ToString().Contains(x)))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Could not explore canvases: {e}");
            }

            return false;
        }
    }
}
