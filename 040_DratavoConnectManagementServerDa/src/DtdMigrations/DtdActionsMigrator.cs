/*
 * Rewrites stored rule JSON and action configuration JSON in two ways: inputs listed for migration
 * move from one action id to another under new input ids, and inputs listed for removal are
 * dropped. EditActions stores the context and both lists in fields. EditRules and
 * EditConfigurations then walk every stored entity, parse its JSON, edit the tree in place and
 * write it back as a string, with one SaveChanges per method. The private methods read those
 * fields, so they only work after EditActions has set them. BuildActionRule shapes the new rule
 * actions and BuildActionConfig the new configuration entries.
 */
using BlushingPenguin.JsonPath;
using Dratavo.Connect.Common.DtdMigrations;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.Configurations;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dratavo.Connect.ManagementServer.Database.DtdMigrations
{
    public class DtdActionsMigrator
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// These three fields are overwritten by each EditActions call and read by EditRules and
        /// EditConfigurations, so an instance always works on the lists of its latest call.
        /// </summary>
        private ApplicationDbContext context;
        private List<ActionsToModify> actions;
        private List<ArgumentsToRemove> argumentsToRemoves;

        public bool EditActions(ApplicationDbContext context, List<ActionsToModify> actions, List<ArgumentsToRemove> argumentsToRemove )
        {
            this.context = context;
            this.actions = actions;
            this.argumentsToRemoves = argumentsToRemove;

            // Both edits run before the results are combined, so a failure in the rules does not
            // stop the configurations from being edited; true comes back only when both report
            // success.
            var IsRuleSuccess = EditRules();
            var IsActionConfigurationSuccess = EditConfigurations();

            if (IsRuleSuccess && IsActionConfigurationSuccess)
            {
                return true;
            }
            return false;
        }

        private bool EditRules()
        {
            try
            {
                // Every rule is loaded and parsed, but a rule whose JSON contains none of the
                // listed ids is never assigned a new RuleJson and so is not marked modified.
                var rules = context.Rules.ToList();

                foreach (var rule in rules)
                {
                    var root = JsonNode.Parse(rule.RuleJson);
                    // Collects id values at any depth as a cheap pre-check before the actions
                    // array is searched.
                    var inputIds = root.SelectTokens("$..id").ToList();

                    foreach (var action in actions)
                    {
                        // Keys of Args are the old input ids and each value is the id the input
                        // gets on the target action; e.g. Args {a: b}, FromActionId X, ToActionId
                        // Y turns an input with id a on action X into an input with id b on a new
                        // action Y appended to the array.
                        var argKeys = action.Args.Keys.ToList();
                        if (argKeys.Any(x => inputIds.Any(y => y.ToString() == x))) //find all notificaitons that are to be changed based on their inputIds
                        {
                            var actionsNode = root.SelectToken("actions").AsArray();
                            // ToList takes a snapshot because new actions are appended to
                            // actionsNode inside this loop, so the appended ones are not visited
                            // in this pass.
                            foreach (var item in actionsNode.Where(x => x.SelectToken("actionId").ToString() == action.FromActionId).ToList())
                            {
                                var children = item.SelectToken("inputs").GetChildren().ToList();
                                var actionInputs = children.Where(x => argKeys.Contains(x.SelectToken("$..id").ToString())).ToList();// find the children that has the inputs id

                                if (actionInputs.Count() > 0)
                                {
                                    var newInputs = new Dictionary<string, JsonObject>();
                                    actionInputs.ForEach(x =>
                                    {
                                        var id = x.SelectToken("..id");
                                        var newId = action.Args[id.ToString()];
                                        // The input is cloned before its id is replaced, so the
                                        // original node stays intact and can still be removed
                                        // afterwards.
                                        var childrenOfInputs = x.DeepClone().AsObject();
                                        childrenOfInputs["id"] = newId;

                                        // Add throws if two matched inputs map to the same new id;
                                        // the exception is caught below, and all rule edits are
                                        // reset.
                                        newInputs.Add(newId, childrenOfInputs);
                                    });

                                    // Device, type and group targets are taken from the source
                                    // action so the new action addresses the same devices;
                                    // BuildActionRule writes JSON null for any of them that is
                                    // null.
                                    var deviceType = item.SelectToken("deviceTypeIDs");
                                    var group = item.SelectToken("deviceTypeInDeviceGroups");
                                    var device = item.SelectToken("deviceIDs");

                                    var newAction = BuildActionRule(action.ToActionId, newInputs, deviceType, group, device);
                                    actionsNode.Add(newAction);
                                    // Removal comes only after the new action is built, because
                                    // its clones and device copies are taken from the source
                                    // first.
                                    actionInputs.ForEach(x => x.Remove());
                                }
                            }

                            // SerializeToNode builds a new node from the edited array, since
                            // actionsNode still has root as its parent and could not be assigned
                            // as a child again.
                            root["actions"] = JsonSerializer.SerializeToNode(actionsNode);
                            // Refreshed so that the pre-check for the next migration entry sees
                            // the new ids and no longer sees the moved ones.
                            inputIds = root.SelectTokens("$..id").ToList(); //get the new jsonString after modifications
                            rule.RuleJson = root.ToString();
                        }
                    }

                    foreach (var argumentsToRemove in argumentsToRemoves)
                    {
                        // Here Args is a collection of input ids to drop from actions whose
                        // actionId equals ActionId; unlike the loop above, nothing is added in
                        // their place.
                        var argKeys = argumentsToRemove.Args;
                        if (argKeys.Any(x => inputIds.Any(y => y.ToString() == x))) //find all notificaitons that are to be changed based on their inputIds
                        {
                            var actionsNode = root.SelectToken("actions").AsArray();
                            foreach (var item in actionsNode.Where(x => x.SelectToken("actionId").ToString() == argumentsToRemove.ActionId).ToList())
                            {
                                var children = item.SelectToken("inputs").GetChildren().ToList();
                                var actionInputs = children.Where(x => argKeys.Contains(x.SelectToken("$..id").ToString())).ToList();// find the children that has the inputs id

                                if (actionInputs.Count() > 0)
                                {
                                    actionInputs.ForEach(x => x.Remove());
                                }
                            }

                            root["actions"] = JsonSerializer.SerializeToNode(actionsNode);
                            inputIds = root.SelectTokens("$..id").ToList(); //get the new jsonString after modifications
                            rule.RuleJson = root.ToString();
                        }
                    }
                }

                // One SaveChanges persists every rule edit together; an exception in any rule
                // skips it entirely.
                context.SaveChanges();
                Log.Debug("successfully edited rules");
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to edit rules");
                // Modified Rule entries are reset to their loaded values and marked Unchanged,
                // because EditConfigurations saves the same context next and would otherwise
                // persist the partial rule edits.
                foreach (var entry in context.ChangeTracker.Entries<Rule>().Where(x => x.State == EntityState.Modified).ToList())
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
                var actionConfigurations = context.ActionConfiguration.ToList();
                foreach (var actionConfiguration in actionConfigurations)
                {
                    // The configuration inputs must be a JSON array at the top level; any other
                    // shape fails the cast, which is caught below and gives false.
                    var root = (JsonArray)JsonNode.Parse(actionConfiguration.ActionConfigurationInputs)!;
                    var inputIds = root.SelectTokens("$..id").ToList();

                    foreach (var action in actions)
                    {
                        var argKeys = action.Args.Keys.ToList();
                        if (argKeys.Any(x => inputIds.Any(y => y.ToString() == x))) //find all notificaitons that are to be changed based on their inputIds
                        {
                            // Entries are the array elements themselves, carrying actionId and
                            // inputs but no device fields; the ToList snapshot keeps entries
                            // appended by this loop out of the pass.
                            foreach (var item in root.Where(x => x.SelectToken("actionId").ToString() == action.FromActionId).ToList())
                            {
                                var children = item.SelectToken("inputs").GetChildren().ToList();
                                var actionInputs = children.Where(x => argKeys.Contains(x.SelectToken("$..id").ToString())).ToList();// find the children that has the inputs id

                                if (actionInputs.Count() > 0)
                                {
                                    var newInputs = new Dictionary<string, JsonObject>();
                                    actionInputs.ForEach(x =>
                                    {
                                        var id = x.SelectToken("..id");
                                        var newId = action.Args[id.ToString()];
                                        var childrenOfInputs = x.DeepClone().AsObject();
                                        childrenOfInputs["id"] = newId;

                                        newInputs.Add(newId, childrenOfInputs);
                                    });

                                    var newAction = BuildActionConfig(action.ToActionId, newInputs);
                                    root.Add(newAction);
                                    actionInputs.ForEach(x => x.Remove());
                                }
                            }

                            // The edited tree is written back, then parsed again so the following
                            // entries work on a tree that matches the stored string.
                            actionConfiguration.ActionConfigurationInputs = root.ToString();
                            root = (JsonArray)JsonNode.Parse(actionConfiguration.ActionConfigurationInputs)!;
                        }
                    }

                    ////remove arguments
                    foreach (var argumentsToRemove in argumentsToRemoves)
                    {
                        var argKeys = argumentsToRemove.Args;
                        if (argKeys.Any(x => inputIds.Any(y => y.ToString() == x))) //find all notificaitons that are to be changed based on their inputIds
                        {
                            foreach (var item in root.Where(x => x.SelectToken("actionId").ToString() == argumentsToRemove.ActionId).ToList())
                            {
                                var children = item.SelectToken("inputs").GetChildren().ToList();
                                var actionInputs = children.Where(x => argKeys.Contains(x.SelectToken("$..id").ToString())).ToList();// find the children that has the inputs id

                                if (actionInputs.Count() > 0)
                                {
                                    actionInputs.ForEach(x => x.Remove());
                                }
                            }

                            actionConfiguration.ActionConfigurationInputs = root.ToString();
                            root = (JsonArray)JsonNode.Parse(actionConfiguration.ActionConfigurationInputs)!;
                        }
                    }
                }

                // A single SaveChanges stores the edits of all configurations at once.
                context.SaveChanges();
                Log.Debug("successfully edited action configurations");
                return true;
            }
            catch (Exception e)
            {
                // The failure is only logged and reported; EditActions turns it into an overall
                // false.
                Log.Error(e, "Failed to edit action configurations");
                return false;
            }
        }
        /// <summary>
        /// Inputs are keyed by their new id. Copies of the device, type and group nodes passed in
        /// become children of the new object.
        /// </summary>
        private JsonNode BuildActionRule(string actionId, Dictionary<string, JsonObject> Inputs, JsonNode deviceType, JsonNode group, JsonNode device)
        {
            // The values are clones made by the caller and have no parent yet, so they can be
            // attached to this object directly.
            var nodeInput = new JsonObject();
            foreach (var input in Inputs)
            {
                nodeInput.Add(input.Key, input.Value);
            }

            // Each device field is rebuilt from its JSON text because the source nodes still
            // belong to the old action, and a missing field becomes an explicit null, so every
            // built rule action carries all five properties.
            var nA = new JsonObject
            {
                ["actionId"] = actionId,
                ["inputs"] = nodeInput,
                ["deviceIDs"] = device == null ? null : JsonNode.Parse(device.ToJsonString()),
                ["deviceTypeIDs"] = deviceType == null ? null : JsonNode.Parse(deviceType.ToJsonString()),
                ["deviceTypeInDeviceGroups"] = group == null ? null : JsonNode.Parse(group.ToJsonString()),
            };

            return nA;
        }

        /// <summary>
        /// Builds the same shape as BuildActionRule for configuration entries, which carry only
        /// actionId and inputs.
        /// </summary>
        private JsonNode BuildActionConfig(string actionId, Dictionary<string, JsonObject> Inputs)
        {
            var nodeInput = new JsonObject();
            foreach (var input in Inputs)
            {
                nodeInput.Add(input.Key, input.Value);
            }

            var nA = new JsonObject
            {
                ["actionId"] = actionId,
                ["inputs"] = nodeInput,
            };

            return nA;
        }


    }
}
