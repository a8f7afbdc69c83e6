/*
 * Moves action inputs from one action id to another under new ids, and removes listed arguments
 * from actions, in both stored rule JSON and action-configuration JSON. EditActions puts the
 * context and both work lists in fields, then runs EditRules and then EditConfigurations on the
 * same context. It returns true only if both passes succeed. Each pass loads every row, edits its
 * parsed JSON in memory, writes the text back and calls SaveChanges once. A failed rule pass
 * resets the modified Rule entries, so the later configuration save does not store them.
 */
using BlushingPenguin.JsonPath;
using Serilog;
using Dratavo.IoT.Common.DtdMigrations;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Microsoft.EntityFrameworkCore;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dratavo.IoT.ManagementServer.Database.DtdMigrations
{
    public class DtdActionsMigrator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by EditActions before either pass runs; the private passes read these fields instead
        /// of taking parameters.
        /// </summary>
        private ApplicationDbContext context;
        private List<ActionsToModify> actions;
        private List<ArgumentsToRemove> argumentsToRemoves;

        public bool EditActions(ApplicationDbContext context, List<ActionsToModify> actions, List<ArgumentsToRemove> argumentsToRemove)
        {
            this.context = context;
            this.actions = actions;
            this.argumentsToRemoves = argumentsToRemove;

            bool editRulesResult = EditRules();
            // Runs even when EditRules failed, because both results are taken before they are
            // checked.
            bool editConfigResult = EditConfigurations();

            if (editRulesResult && editConfigResult)
            {
                return true;
            }
            return false;
        }


        private bool EditRules()
        {
            try
            {
                // ToList loads every rule before any of them is changed.
                foreach (Rule rule in context.Rules.ToList())
                {
                    JsonNode ruleJson = JsonNode.Parse(rule.RuleJson);
                    // Collects every id at any depth of the rule, so a work item can quickly check
                    // that one of its arguments occurs here before its actions are searched.
                    List<JsonNode> inputIds = ruleJson.SelectTokens("$..id").ToList();
                    foreach (ActionsToModify action in actions)
                    {
                        List<string> argKeys = action.Args.Keys.ToList();
                        if (argKeys.Any(x => inputIds.Any(y => y.ToString() == x)))
                        {
                            JsonArray actionsArray = ruleJson.SelectToken("actions").AsArray();
                            // The matching actions are listed before anything is appended, so an
                            // action added below is not revisited. Each matching action yields its
                            // own new action.
                            foreach (JsonNode currentAction in actionsArray.Where(x => x.SelectToken("actionId").ToString() == action.FromActionId).ToList())
                            {


                                List<JsonNode> inputsChildren = currentAction.SelectToken("inputs").GetChildren().ToList();
                                // An input is chosen by the first id found anywhere inside it,
                                // compared against the Args keys.
                                List<JsonNode> childrenToRemove = inputsChildren.Where(x => argKeys.Contains(x.SelectToken("$..id").ToString())).ToList();
                                if (childrenToRemove.Count() > 0)
                                {
                                    // Keyed by new id; Dictionary.Add throws if two moved inputs
                                    // map to the same new id, which sends the whole rule pass to
                                    // the catch block.
                                    Dictionary<string, JsonObject> newInputs = new Dictionary<string, JsonObject>();
                                    childrenToRemove.ForEach(x =>
                                    {

                                        JsonNode currentId = x.SelectToken("..id");
                                        string newId = action.Args[currentId.ToString()];
                                        // The moved input is a copy of the input with the new id.
                                        // For example, with Args {"a":"b"}, an input holding id
                                        // "a" becomes key "b" with id "b".
                                        JsonObject childrenOfInputs = x.DeepClone().AsObject();
                                        childrenOfInputs["id"] = newId;
                                        newInputs.Add(newId, childrenOfInputs);
                                    });
                                    // Deep clones are needed because a JsonNode that already has a
                                    // parent cannot be added to another. A missing field gives
                                    // null, and the new action stores a JSON null for it.
                                    JsonNode deviceTypeIds = currentAction.SelectToken("deviceTypeIDs")?.DeepClone();
                                    JsonNode deviceTypeInDeviceGroups = currentAction.SelectToken("deviceTypeInDeviceGroups")?.DeepClone();
                                    JsonNode deviceIDs = currentAction.SelectToken("deviceIDs")?.DeepClone();
                                    JsonNode newActionRuleJson = BuildActionRule(action.ToActionId, newInputs, deviceTypeIds, deviceTypeInDeviceGroups, deviceIDs);
                                    // The new action is appended, not merged into an existing
                                    // ToActionId action. For example, with FromActionId A,
                                    // ToActionId B and Args {"t":"u"}, action A loses only the
                                    // input with id t. A new action B holds that input with id u,
                                    // plus A's device fields.
                                    actionsArray.Add(newActionRuleJson);
                                    // Removal comes after cloning, so the copies are taken from
                                    // the intact inputs.
                                    childrenToRemove.ForEach(x => x.Remove());
                                }
                            }

                            // Writes a serialized copy of the array back as the rule's actions. It
                            // then refreshes inputIds so the next work item's check sees the
                            // renamed and removed ids.
                            ruleJson["actions"] = JsonSerializer.SerializeToNode(actionsArray);
                            inputIds = ruleJson.SelectTokens("$..id").ToList();
                            // Assigning the text only changes the tracked entity; nothing is
                            // stored until SaveChanges.
                            rule.RuleJson = ruleJson.ToString();
                        }
                    }
                    foreach (ArgumentsToRemove argToRemove in argumentsToRemoves)
                    {
                        List<string> args = argToRemove.Args;
                        if (args.Any(x => inputIds.Any(y => y.ToString() == x)))
                        {
                            // Like the move pass, this takes the elements of the "actions" array.
                            List<JsonNode> actions = ruleJson.SelectToken("actions").AsArray().ToList();
                            // Only actions whose actionId equals ActionId lose inputs, again
                            // matched by each input's first nested id.
                            foreach (var action in actions.Where(x => x.SelectToken("actionId").ToString() == argToRemove.ActionId).ToList())
                            {
                                List<JsonNode> actionInputs = action.SelectToken("inputs").GetChildren().ToList();
                                List<JsonNode> childrenToRemove = actionInputs.Where(x => argToRemove.Args.Contains(x.SelectToken("$..id").ToString())).ToList();
                                if (childrenToRemove.Count() > 0)
                                {

                                    childrenToRemove.ForEach(x => x.Remove());
                                }

                            }

                            ruleJson["actions"] = JsonSerializer.SerializeToNode(actions);
                            inputIds = ruleJson.SelectTokens("$..id").ToList();
                            rule.RuleJson = ruleJson.ToString();
                        }
                    }
                }

                // A single save for all edited rules, after every rule has been processed.
                context.SaveChanges();
                Log.Debug("successfully edited rules");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to edit rules");
                // Puts every modified rule back to its loaded values and marks it Unchanged. The
                // context is shared with EditConfigurations, and its SaveChanges would otherwise
                // store these partial rule edits.
                foreach (var entry in context.ChangeTracker.Entries<Rule>().Where(e => e.State == EntityState.Modified).ToList())
                {
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                    entry.State = EntityState.Unchanged;
                }
                return false;
            }
        }

        private bool EditConfigurations()
        {
            try
            {
                foreach (ActionConfiguration config in context.ActionConfiguration.ToList())
                {
                    // The column must hold a JSON array of action entries; anything else makes the
                    // cast throw and the pass return false.
                    JsonArray actionConfigInputs = (JsonArray)JsonNode.Parse(config.ActionConfigurationInputs);
                    // Gathered once per configuration; the checks for every work item below use
                    // these starting ids.
                    List<JsonNode> inputIds = actionConfigInputs.SelectTokens("$..id").ToList();
                    foreach (ActionsToModify action in actions)
                    {
                        List<string> argKeys = action.Args.Keys.ToList();
                        if (argKeys.Any(x => inputIds.Any(y => y.ToString() == x)))
                        {
                            foreach (var actionToModify in actionConfigInputs.Where(x => x.SelectToken("actionId").ToString() == action.FromActionId).ToList())
                            {
                                List<JsonNode> inputsChildren = actionToModify.SelectToken("inputs").GetChildren().ToList();
                                List<JsonNode> childrenToRemove = inputsChildren.Where(x => argKeys.Contains(x.SelectToken("$..id").ToString())).ToList();
                                if (childrenToRemove.Count() > 0)
                                {
                                    Dictionary<string, JsonObject> newInputs = new Dictionary<string, JsonObject>();
                                    childrenToRemove.ForEach(x =>
                                    {
                                        JsonNode currentId = x.SelectToken("..id");
                                        string newId = action.Args[currentId.ToString()];
                                        JsonObject childrenOfInputs = x.DeepClone().AsObject();
                                        childrenOfInputs["id"] = newId;
                                        newInputs.Add(newId, childrenOfInputs);
                                    });
                                    // Configuration entries carry only actionId and inputs, so no
                                    // device fields are copied.
                                    JsonNode newActionRuleJson = BuildActionConfig(action.ToActionId, newInputs);
                                    actionConfigInputs.Add(newActionRuleJson);
                                    childrenToRemove.ForEach(x => x.Remove());
                                }
                            }
                            // Storing the text and parsing it again gives the next work item a
                            // fresh array built from the stored result.
                            config.ActionConfigurationInputs = actionConfigInputs.ToString();
                            actionConfigInputs = (JsonArray)JsonNode.Parse(config.ActionConfigurationInputs);
                        }
                    }

                    foreach (ArgumentsToRemove argToRemove in argumentsToRemoves)
                    {
                        List<string> args = argToRemove.Args;
                        if (args.Any(x => inputIds.Any(y => y.ToString() == x)))
                        {
                            foreach (var actionToRemove in actionConfigInputs.Where(x => x.SelectToken("actionId").ToString() == argToRemove.ActionId).ToList())
                            {
                                List<JsonNode> inputsChildren = actionToRemove.SelectToken("inputs").GetChildren().ToList();
                                List<JsonNode> childrenToRemove = inputsChildren.Where(x => argToRemove.Args.Contains(x.SelectToken("$..id").ToString())).ToList();
                                if (childrenToRemove.Count() > 0)
                                {
                                    childrenToRemove.ForEach(x => x.Remove());
                                }
                            }
                            config.ActionConfigurationInputs = actionConfigInputs.ToString();
                            actionConfigInputs = (JsonArray)JsonNode.Parse(config.ActionConfigurationInputs);
                        }
                    }
                }

                context.SaveChanges();
                Log.Debug("successfully edited action configurations");
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the rule pass, modified configurations are not reset in the context here.
                Log.Error(ex, "Failed to edit action configurations");
                return false;
            }
        }

        /// <summary>
        /// Puts each input under its new id. Null device arguments become JSON null values in the
        /// new action.
        /// </summary>
        private JsonNode BuildActionRule(string actionId, Dictionary<string, JsonObject> Inputs, JsonNode deviceType, JsonNode group, JsonNode device)
        {
            JsonObject jsonInputs = new JsonObject();
            foreach (var input in Inputs)
            {
                jsonInputs.Add(input.Key, input.Value);
            }
            return new JsonObject
            {
                { "actionId", actionId },
                { "inputs", jsonInputs },
                { "deviceIDs",device },
                { "deviceTypeIDs",deviceType},
                { "deviceTypeInDeviceGroups",group},
            };
        }

        /// <summary>
        /// Same shape as BuildActionRule, without the device fields.
        /// </summary>
        private JsonNode BuildActionConfig(string actionId, Dictionary<string, JsonObject> Inputs)
        {
            JsonObject jsonInputs = new JsonObject();
            foreach (var input in Inputs)
            {
                jsonInputs.Add(input.Key, input.Value);
            }
            return new JsonObject
            {
                { "actionId", actionId },
                { "inputs", jsonInputs }
            };
        }
    }
}
