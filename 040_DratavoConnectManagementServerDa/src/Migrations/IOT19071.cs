/*
 * Marks action inputs in stored rules and action configurations with SecretPresent set to true
 * when the action id is listed in the actionSecret lookup, the input key is listed for that id,
 * and the input holds at least one value. Up first passes a fresh application context to
 * RulesMigrator. It then opens a plain SqlConnection and runs two passes, one over the Rules table
 * and one over ActionConfiguration. Each pass reads the rows into memory, deserializes the JSON,
 * sets the flags, serializes it again and writes it back by Id. The SQL runs as soon as Up
 * executes, because nothing is added to migrationBuilder.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Data.SqlClient;
using System.Text.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database.DtdMigrations;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Configurations;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <summary>
/// Migration that flags secret action inputs as present in rules and action configurations.
/// </summary>
[DbContext(typeof(ApplicationDbContext))]
[Migration("20240214001739_IOT-19071")]
public partial class IOT19071 : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The work uses its own context from DbContextFactory rather than the migration's builder,
        // so every command below hits the database directly.
        var dbContextFactory = new DbContextFactory();
        using (var dbContext = dbContextFactory.CreateNewApplicationDbContext())
        {
            // RulesMigrator runs before the raw SQL passes, so the Rules pass below reads whatever
            // JSON it has left in the table.
            var rulesMigrator = new RulesMigrator();
            rulesMigrator.MigrateRules(dbContext);

            // One ADO.NET connection, opened from the context's connection string, is shared by
            // all selects and updates that follow.
            using var connection = new SqlConnection(dbContext.Database.GetConnectionString());
            connection.Open();

            // Migrate rules
            var rates = new List<(int, RuleType, string)>();
            // All rows are collected before any update, because an open SqlDataReader keeps the
            // connection busy and a second command on it would fail unless multiple active result
            // sets are enabled.
            using (var selectCommand = new SqlCommand("SELECT [Id], [RuleType], [RuleJson] FROM [dbo].[Rules]", connection))
            using (var reader = selectCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Rows whose RuleJson is NULL are skipped, since GetString throws on DBNull;
                    // such rows are never rewritten.
                    if (!reader.IsDBNull(2))
                    {
                        // Tuple order follows the SELECT: Item1 is Id, Item2 is the integer
                        // RuleType cast to the enum, Item3 is the JSON text.
                        rates.Add((reader.GetInt32(0), (RuleType)reader.GetInt32(1), reader.GetString(2)));
                    }
                }
            }

            foreach (var rate in rates)
            {
                string json = null;
                // Rule types not matched by any case leave json null, and the row is then left
                // untouched.
                switch (rate.Item2)
                {
                    case RuleType.Action:
                    case RuleType.ActionInProgress:
                        var actionRule = MessageSerializer<InputActionRuleView>.DeserializeFromJson(rate.Item3);
                        // A rule with no Actions list is still serialized again and written back,
                        // just without any flags changed.
                        if (actionRule.Actions != null)
                        {
                            foreach (var action in actionRule.Actions)
                            {
                                // For example, if actionSecret maps action id 5 to the key
                                // "password" and this action has id 5 with a "password" input
                                // holding two values, that input gets SecretPresent set to true.
                                if (this.actionSecret.ContainsKey(action.ActionId))
                                {
                                    foreach (var key in this.actionSecret[action.ActionId])
                                    {
                                        // An input is flagged only if the key exists on the action
                                        // and its Values list is non-empty; an empty input keeps
                                        // its current SecretPresent value.
                                        if (action.Inputs.ContainsKey(key) && action.Inputs[key].Values.Count != 0)
                                        {
                                            action.Inputs[key].SecretPresent = true;
                                        }
                                    }
                                }
                            }
                        }
                        // The two action rule types are written back through MessageSerializer,
                        // while the Enrollment, IndividualAutomation and Compliance cases use
                        // JsonSerializer.Serialize directly.
                        json = MessageSerializer<InputActionRuleView>.SerializeToJson(actionRule);
                        break;
                    case RuleType.Enrollment:
                        // Enrollment, IndividualAutomation and Compliance repeat the same flagging
                        // loop, each on its own view type.
                        var enrollRule = MessageSerializer<InputEnrollmentRuleView>.DeserializeFromJson(rate.Item3);
                        if (enrollRule.Actions != null)
                        {
                            foreach (var action in enrollRule.Actions)
                            {
                                if (this.actionSecret.ContainsKey(action.ActionId))
                                {
                                    foreach (var key in this.actionSecret[action.ActionId])
                                    {
                                        if (action.Inputs.ContainsKey(key) && action.Inputs[key].Values.Count != 0)
                                        {
                                            action.Inputs[key].SecretPresent = true;
                                        }
                                    }
                                }
                            }
                        }

                        json = JsonSerializer.Serialize(enrollRule);
                        break;
                    case RuleType.IndividualAutomation:
                        var iaRule = MessageSerializer<InputIndividualAutomationRuleView>.DeserializeFromJson(rate.Item3);
                        if (iaRule.Actions != null)
                        {
                            foreach (var action in iaRule.Actions)
                            {
                                if (this.actionSecret.ContainsKey(action.ActionId))
                                {
                                    foreach (var key in this.actionSecret[action.ActionId])
                                    {
                                        if (action.Inputs.ContainsKey(key) && action.Inputs[key].Values.Count != 0)
                                        {
                                            action.Inputs[key].SecretPresent = true;
                                        }
                                    }
                                }
                            }
                        }

                        json = JsonSerializer.Serialize(iaRule);
                        break;
                    case RuleType.Compliance:
                        var crRule = MessageSerializer<InputComplianceRuleView>.DeserializeFromJson(rate.Item3);
                        if (crRule.Actions != null)
                        {
                            foreach (var action in crRule.Actions)
                            {
                                if (this.actionSecret.ContainsKey(action.ActionId))
                                {
                                    foreach (var key in this.actionSecret[action.ActionId])
                                    {
                                        if (action.Inputs.ContainsKey(key) && action.Inputs[key].Values.Count != 0)
                                        {
                                            action.Inputs[key].SecretPresent = true;
                                        }
                                    }
                                }
                            }
                        }

                        json = JsonSerializer.Serialize(crRule);
                        break;
                }

                // json is null only for rule types without a case, so every matched rule is
                // rewritten even when no input was flagged.
                if (json != null)
                {
                    // Values are bound as parameters, with the JSON as NVarChar and the Id as Int,
                    // so the JSON text is not spliced into the SQL.
                    using (var updateCommand = new SqlCommand("UPDATE [dbo].[Rules] SET [RuleJson] = @RuleJson WHERE [Id] = @Id", connection))
                    {
                        updateCommand.Parameters.Add("@RuleJson", System.Data.SqlDbType.NVarChar).Value = json;
                        updateCommand.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = rate.Item1;
                        updateCommand.ExecuteNonQuery();
                    }
                }
            }

            // Migrate action configurations
            var acrs = new List<(int, string)>();
            // Action configurations follow the same collect-then-update pattern, skipping rows
            // whose ActionConfigurationInputs column is NULL.
            using (var selectCommand = new SqlCommand("SELECT [Id], [ActionConfigurationInputs] FROM [dbo].[ActionConfiguration]", connection))
            using (var reader = selectCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (!reader.IsDBNull(1))
                    {
                        acrs.Add((reader.GetInt32(0), reader.GetString(1)));
                    }
                }
            }

            foreach (var acr in acrs)
            {
                // The column holds a JSON array of actions, each carrying an ActionId and an
                // Inputs dictionary, flagged by the same rule as in the Rules pass.
                var actionConfigurations = MessageSerializer<List<ActionConfigurationActionView>>.DeserializeFromJson(acr.Item2);

                foreach (var action in actionConfigurations)
                {
                    if (this.actionSecret.ContainsKey(action.ActionId))
                    {
                        foreach (var key in this.actionSecret[action.ActionId])
                        {
                            if (action.Inputs.ContainsKey(key) && action.Inputs[key].Values.Count != 0)
                            {
                                action.Inputs[key].SecretPresent = true;
                            }
                        }
                    }
                }

                // Every non-null configuration row is serialized and updated, whether or not any
                // input changed.
                var json = MessageSerializer<List<ActionConfigurationActionView>>.SerializeToJson(actionConfigurations);

                using (var updateCommand = new SqlCommand("UPDATE [dbo].[ActionConfiguration] SET [ActionConfigurationInputs] = @ActionConfigurationInputs WHERE [Id] = @Id", connection))
                {
                    updateCommand.Parameters.Add("@ActionConfigurationInputs", System.Data.SqlDbType.NVarChar).Value = json;
                    updateCommand.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = acr.Item1;
                    updateCommand.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// Down does nothing, so rolling this migration back leaves the rewritten JSON and its
    /// SecretPresent flags in place.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
