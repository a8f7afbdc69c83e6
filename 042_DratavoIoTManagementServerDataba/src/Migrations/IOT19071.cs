/*
 * Rewrites stored rule and action-configuration JSON so that each secret input holding at least
 * one value is marked with SecretPresent set to true. Up opens its own application database
 * context through DbContextFactory and hands it to RulesMigrator.MigrateRules first. It then walks
 * every rule and every action configuration, deserializing the JSON, flagging inputs and writing
 * the reserialized text back onto the tracked entity. The class's actionSecret map decides which
 * inputs count as secret: it is keyed by action id, and each entry lists input keys. All edits
 * stay in memory until the single SaveChanges at the end, and the MigrationBuilder itself receives
 * no operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Dratavo.IoT.ManagementServer.Database.DtdMigrations;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using System.Text.Json;
using Dratavo.IoT.ManagementServer.WebEntities.Configurations;
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240214001739_IOT-19071")]
    public partial class IOT19071 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The data work runs on a separately created context rather than through
            // migrationBuilder, so its changes are applied by SaveChanges below, not by the
            // migration's own operation list.
            var dbContextFactory = new DbContextFactory();
            var applicationDbContext = dbContextFactory.CreateNewApplicationDbContext();

            // Rules pass through RulesMigrator before the secret flags are set, so the loop below
            // reads whatever JSON that step leaves on the rules of this context.
            var rulesMigrator = new RulesMigrator();
            rulesMigrator.MigrateRules(applicationDbContext);
            foreach (var rule in applicationDbContext.Rules)
            {
                // Each case picks the view type that matches the rule's stored JSON shape; a
                // RuleType not listed here falls through the switch and its JSON is left
                // untouched.
                switch (rule.RuleType)
                {
                    case RuleType.ViewAction:
                    case RuleType.Automation:
                        var inputActionRuleView = MessageSerializer<InputActionRuleView>.DeserializeFromJson(rule.RuleJson);
                        if (inputActionRuleView.Actions is not null)
                        {
                            foreach (ConditionActionView? cav in inputActionRuleView.Actions)
                            {
                                // Only actions with an entry in actionSecret are examined. For
                                // example, if action id A maps to a key list holding k, and this
                                // action's Inputs has k with two values, that input gets
                                // SecretPresent true; if k's Values is empty or k is absent,
                                // nothing changes. The flag is only ever set here, never cleared.
                                if (this.actionSecret.ContainsKey(cav.ActionId))
                                {
                                    foreach (var actionSecret in this.actionSecret[cav.ActionId])
                                    {
                                        if (cav.Inputs.ContainsKey(actionSecret) && cav.Inputs[actionSecret].Values.Count != 0)
                                        {
                                            cav.Inputs[actionSecret].SecretPresent = true;
                                        }
                                    }
                                }
                            }
                        }

                        // The JSON is rewritten even when no input was flagged, so every rule of
                        // these two types is reserialized.
                        var inputActionPreferenceRuleViewSerialized = MessageSerializer<InputActionRuleView>.SerializeToJson(inputActionRuleView);
                        rule.RuleJson = inputActionPreferenceRuleViewSerialized;
                        break;
                    case RuleType.EnrollmentAction:
                        var inputEnrollmentRuleView = MessageSerializer<InputEnrollmentRuleView>.DeserializeFromJson(rule.RuleJson);
                        if (inputEnrollmentRuleView.Actions is not null)
                        {
                            foreach (ConditionActionView? cav in inputEnrollmentRuleView.Actions)
                            {
                                if (this.actionSecret.ContainsKey(cav.ActionId))
                                {
                                    foreach (var actionSecret in this.actionSecret[cav.ActionId])
                                    {
                                        if (cav.Inputs.ContainsKey(actionSecret) && cav.Inputs[actionSecret].Values.Count != 0)
                                        {
                                            cav.Inputs[actionSecret].SecretPresent = true;
                                        }
                                    }
                                }
                            }
                        }

                        // This case and the two after it serialize with System.Text.Json's
                        // JsonSerializer directly, while the view-action and automation case and
                        // the action configurations use MessageSerializer.
                        var inputEnrollmentPreferenceRuleViewSerialized = JsonSerializer.Serialize(inputEnrollmentRuleView);
                        rule.RuleJson = inputEnrollmentPreferenceRuleViewSerialized;
                        break;
                    case RuleType.IndividualAutomation:
                        var inputIndividualAutomationRuleView = MessageSerializer<InputIndividualAutomationRuleView>.DeserializeFromJson(rule.RuleJson);
                        if (inputIndividualAutomationRuleView.Actions is not null)
                        {
                            foreach (ConditionActionView? cav in inputIndividualAutomationRuleView.Actions)
                            {
                                if (this.actionSecret.ContainsKey(cav.ActionId))
                                {
                                    foreach (var actionSecret in this.actionSecret[cav.ActionId])
                                    {
                                        if (cav.Inputs.ContainsKey(actionSecret) && cav.Inputs[actionSecret].Values.Count != 0)
                                        {
                                            cav.Inputs[actionSecret].SecretPresent = true;
                                        }
                                    }
                                }
                            }
                        }

                        var inputIndividualAutomationPreferenceRuleViewSerialized = JsonSerializer.Serialize(inputIndividualAutomationRuleView);
                        rule.RuleJson = inputIndividualAutomationPreferenceRuleViewSerialized;
                        break;
                    case RuleType.ComplianceBehaviourRule:
                        var inputComplianceRuleView = MessageSerializer<InputComplianceRuleView>.DeserializeFromJson(rule.RuleJson);
                        if (inputComplianceRuleView.Actions is not null)
                        {
                            foreach (ConditionActionView? cav in inputComplianceRuleView.Actions)
                            {
                                if (this.actionSecret.ContainsKey(cav.ActionId))
                                {
                                    foreach (var actionSecret in this.actionSecret[cav.ActionId])
                                    {
                                        if (cav.Inputs.ContainsKey(actionSecret) && cav.Inputs[actionSecret].Values.Count != 0)
                                        {
                                            cav.Inputs[actionSecret].SecretPresent = true;
                                        }
                                    }
                                }
                            }
                        }

                        var inputCompliancePreferenceRuleViewSerialized = JsonSerializer.Serialize(inputComplianceRuleView);
                        rule.RuleJson = inputCompliancePreferenceRuleViewSerialized;
                        break;
                }
            }

            // Count() runs as its own query before the loop; with no rows the whole block is
            // skipped.
            if (applicationDbContext.ActionConfiguration.Count() > 0)
            {
                foreach (var actionConfig in applicationDbContext.ActionConfiguration)
                {
                    // Each ActionConfigurationInputs value holds a JSON list of action views, each
                    // with its own ActionId and Inputs, and the same secret-key test used for
                    // rules is applied to every entry.
                    var inputView = MessageSerializer<List<ActionConfigurationActionView>>.DeserializeFromJson(actionConfig.ActionConfigurationInputs);
                    foreach (var kvp in inputView)
                    {
                        if (this.actionSecret.ContainsKey(kvp.ActionId))
                        {
                            foreach (var actionSecret in this.actionSecret[kvp.ActionId])
                            {
                                if (kvp.Inputs.ContainsKey(actionSecret) && kvp.Inputs[actionSecret].Values.Count != 0)
                                {
                                    kvp.Inputs[actionSecret].SecretPresent = true;
                                }
                            }
                        }
                    }
                    // The whole list is written back, replacing the stored column text on the
                    // tracked entity whether or not any input changed.
                    var modifiedInputView = MessageSerializer<List<ActionConfigurationActionView>>.SerializeToJson(inputView);
                    actionConfig.ActionConfigurationInputs = modifiedInputView;
                }
            }

            // One SaveChanges persists every modified rule and action configuration together,
            // along with any other pending changes tracked by this context.
            applicationDbContext.SaveChanges();
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
