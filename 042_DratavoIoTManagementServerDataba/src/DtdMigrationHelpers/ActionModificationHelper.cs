/*
 * Moves chosen inputs from one action to another under new ids, and drops other inputs, inside
 * stored rules and action configurations. EditActions keeps the context and both lists in fields,
 * then runs the rule pass and after it the configuration pass; each pass loads every row, edits
 * its JSON with Json.NET and saves through the shared context. For rules, both the JSON actions
 * array and the readable rule text change; the text goes through UpdateRulesText, which strips
 * matched arguments and builds the clause naming the target action. Configurations hold only a
 * JSON array, so only their inputs are moved or dropped. The result is true only when neither pass
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

#nullable enable
namespace Dratavo.IoT.ManagementServer.Database.DtdMigrationHelpers
{
    /// <summary>
    /// The private passes read the inputs that EditActions stores in instance fields, so an
    /// instance handles one edit call at a time.
    /// </summary>
    public class ActionModificationHelper
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The lazy match runs from each "(" to the nearest ")", so "DEVICE(5).Act(a,b)" yields
        /// "(5)" and "(a,b)".
        /// </summary>
        private static readonly Regex ArgRegex = new Regex(@"\((.*?)\)");
        /// <summary>
        /// The first match of this, TYPE or GROUP becomes the target prefix of the moved clause.
        /// </summary>
        private static readonly Regex ActionRegex = new Regex(@"(DEVICE\(.*?\))");
        private static readonly Regex TypeRegex = new Regex(@"(TYPE\(.*?\))");
        private static readonly Regex GroupRegex = new Regex(@"(GROUP\(.*?\))");

        private ApplicationDbContext context;
        private List<ActionsToModify> actions;
        private List<ArgumentsToRemove> argumentsToRemoves;

        /// <summary>
        /// The rule pass saves before the configuration pass starts, so a false caused by the
        /// second pass still leaves the rule edits saved.
        /// </summary>
        public bool EditActions(ApplicationDbContext context, List<ActionsToModify> actions, List<ArgumentsToRemove> argumentsToRemove)
        {
            this.context = context;
            this.actions = actions;
            this.argumentsToRemoves = argumentsToRemove;

            var ruleEdit = EditRules();
            var actionConfigEdit = EditConfigurations();

            return ruleEdit && actionConfigEdit;
        }

        private bool EditRules()
        {
            try
            {
                var rules = context.Rules.ToList();

                foreach (var rule in rules)
                {
                    var ruleJToken = JToken.Parse(rule.RuleJson);

                    foreach (var action in this.actions)
                    {
                        var argKeys = action.Args.Keys.ToList();
                        // A cheap substring test on the raw JSON; a key that appears anywhere
                        // passes, and the exact id comparison below does the real filtering.
                        if (argKeys.Any(x => rule.RuleJson.Contains(x)))
                        {
                            // A detached list of the action elements; new actions are appended to
                            // it and the whole list is written back as the actions array
                            // afterwards.
                            var actions = ruleJToken.SelectToken("actions").ToList();

                            // Iterating a copy lets new actions be appended to the list inside the
                            // loop without being visited themselves.
                            foreach (var actionRule in actions.ToList().Where(x => x.SelectToken("actionId").ToString() == action.FromActionId))
                            {
                                // An input is picked only when the first id found anywhere inside
                                // it equals one of the old keys.
                                var updateInputs = actionRule.SelectToken("inputs").Children().ToList().Where(x => argKeys.Contains(x.SelectToken("$..id").ToString())).ToList();

                                if (updateInputs.Count() > 0)
                                {
                                    // create dictionary<string, JObject>
                                    var newInputs = new Dictionary<string, JObject>();
                                    updateInputs.ForEach(x =>
                                    {
                                        // The old id is looked up in the map; it is present,
                                        // because only inputs with a matching id reach this point.
                                        var oldId = x.SelectToken("..id");
                                        var newId = action.Args[oldId.ToString()];
                                        var childrenOfInputs = new JObject();
                                        // Each child of the input gets the new id and is merged
                                        // into a fresh object, which becomes the new action's
                                        // input.
                                        x.Children().ToList().ForEach(c =>
                                        {
                                            // update jtoken id with new id
                                            c["id"] = newId;
                                            childrenOfInputs.Merge(c);
                                        });
                                        // If two old ids map to the same new id, Add throws; the
                                        // catch below turns that into false before anything is
                                        // saved.
                                        newInputs.Add(newId, childrenOfInputs);
                                    });

                                    // create new part
                                    var deviceType = actionRule.SelectToken("deviceTypeIDs");
                                    var group = actionRule.SelectToken("deviceTypeInDeviceGroups");
                                    var device = actionRule.SelectToken("deviceIDs");
                                    // The new action targets the same devices, types and groups as
                                    // the old one; a target the old action lacks is passed as
                                    // null.
                                    var newActionRule = BuildActionRule(action.ToActionId, newInputs, deviceType, group, device);
                                    actions.Add(newActionRule);

                                    // remove old part
                                    updateInputs.ForEach(x => x.Remove());
                                }
                            }
                            // The rebuilt array holds the old actions, minus their moved inputs,
                            // followed by the new ones.
                            ruleJToken["actions"] = JToken.FromObject(actions);

                            rule.RuleJson = ruleJToken.ToString();
                            var movedArgs = UpdateRulesText(rule, action.ToActionId, argKeys, action.Args);
                            // For example, "DEVICE(5).OldAct(speed=1,mode=2)" with speed renamed
                            // to rate becomes "DEVICE(5).OldAct(mode=2) AND
                            // DEVICE(5).NewAct(rate=1)"; the clause is appended whenever the JSON
                            // test passed, even if no text argument matched.
                            rule.RuleText += movedArgs;
                        }
                    }

                    // Arguments on the old action requiring removal
                    foreach (var argToRemove in this.argumentsToRemoves)
                    {
                        // Removals run after all moves for this rule, so they see the JSON and
                        // text that the moves already rewrote.
                        if (argToRemove.Args.Any(x => rule.RuleJson.Contains(x)))
                        {
                            var actions = ruleJToken.SelectToken("actions").ToList();

                            foreach (var actionRule in
                                actions.ToList().Where(x => x.SelectToken("actionId").ToString() == argToRemove.ActionId))
                            {
                                var updateInputs = actionRule
                                    .SelectToken("inputs")
                                    .Children()
                                    .ToList()
                                    .Where(x => argToRemove.Args.Contains(x.SelectToken("$..id").ToString()))
                                    .ToList();

                                if (updateInputs.Count() > 0)
                                {
                                    // remove inputs for deleted arguments 
                                    updateInputs.ForEach(x => x.Remove());
                                }
                            }

                            // Written back even when no input matched, so the JSON is reformatted
                            // for every rule that passed the substring test.
                            ruleJToken["actions"] = JToken.FromObject(actions);

                            rule.RuleJson = ruleJToken.ToString();
                            // Strips the removed arguments from the rule text; the clause it returns
                            // is not appended, so they are dropped.
                            UpdateRulesText(rule, argToRemove.ActionId, argToRemove.Args);
                        }
                    }
                }

                // One save covers every rule; an exception on any rule skips it and leaves the
                // method returning false.
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to edit rules: {e}");
                return false;
            }
        }

        private bool EditConfigurations()
        {
            try
            {
                var configs = context.ActionConfiguration.ToList();

                foreach (var config in configs)
                {
                    foreach (var action in this.actions)
                    {
                        // Same substring pre-filter as for rules, here on the stored configuration
                        // text.
                        if (action.Args.Keys.Any(x => config.ActionConfigurationInputs.Contains(x)))
                        {
                            var configJson = JArray.Parse(config.ActionConfigurationInputs);

                            // The source action is checked only as a substring of the whole stored
                            // text, not per element.
                            if (config.ActionConfigurationInputs.Contains(action.FromActionId))
                            {
                                // A snapshot, so elements appended below are not revisited in this
                                // loop.
                                foreach (var conf in configJson.ToList())
                                {
                                    // Elements are matched by input id alone; an element without
                                    // inputs makes SelectToken return null and the Where call
                                    // throw, which the catch turns into false.
                                    var inputs = conf.SelectToken("$..inputs").Where(x => action.Args.ContainsKey(x.SelectToken("$..id").ToString())).ToList();
                                    if (inputs.Count() > 0)
                                    {
                                        // create dictionary<string, JObject>
                                        var newInputs = new Dictionary<string, JObject>();
                                        inputs.ForEach(x =>
                                        {
                                            var oldId = x.SelectToken("..id");
                                            var newId = action.Args[oldId.ToString()];
                                            var childrenOfInputs = new JObject();
                                            x.Children().ToList().ForEach(c =>
                                            {
                                                c["id"] = newId;
                                                childrenOfInputs.Merge(c);
                                            });
                                            newInputs.Add(newId, childrenOfInputs);
                                        });

                                        // create new part
                                        var newActionRule = BuildActionConfig(action.ToActionId, newInputs);
                                        // The new element carries only actionId and inputs, as
                                        // built by BuildActionConfig.
                                        configJson.Add(newActionRule);

                                        // remove old part
                                        inputs.ForEach(x => x.Remove());
                                    }
                                }
                                config.ActionConfigurationInputs = configJson.ToString();
                            }
                        }
                    }

                    // Arguments on an action requiring removal
                    foreach (var action in this.argumentsToRemoves)
                    {
                        if (action.Args.Any(x => config.ActionConfigurationInputs.Contains(x)))
                        {
                            var configJson = JArray.Parse(config.ActionConfigurationInputs);

                            if (config.ActionConfigurationInputs.Contains(action.ActionId))
                            {
                                foreach (var conf in configJson.ToList())
                                {
                                    // Here Args is a plain list of ids, so a match drops the input
                                    // outright instead of renaming it.
                                    var arguments = conf.SelectToken("$..inputs").Where(x => action.Args.Contains(x.SelectToken("$..id").ToString())).ToList();
                                    if (arguments.Count() > 0)
                                    {
                                        // remove inputs for deleted arguments 
                                        arguments.ForEach(x => x.Remove());
                                    }
                                }
                                config.ActionConfigurationInputs = configJson.ToString();
                            }
                        }
                    }

                }
                // As in the rule pass, one save covers all configurations and is reached only if
                // no exception occurred.
                context.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to edit action configurations: {e}");
                return false;
            }
        }

        /// <summary>
        /// Removes every argument containing one of inputArgs from the rule text and returns them
        /// as " AND target.actionId(args)", renamed by replacementInputArgs when it is given.
        /// </summary>
        private string UpdateRulesText(Rule rule, string actionId, List<string> inputArgs, Dictionary<string, string>? replacementInputArgs = null)
        {
            // Every parenthesised group is scanned, including the DEVICE, TYPE or GROUP target,
            // e.g. "(5)" as well as "(speed=1,mode=2)".
            var args = ArgRegex.Matches(rule.RuleText);
            var returnValue = new StringBuilder();
            returnValue.Append(" AND ");

            // The checks run in the order DEVICE, TYPE, GROUP; if none is present the clause has
            // no prefix, e.g. " AND NewAct(rate=1)".
            if (rule.RuleText.Contains("DEVICE"))
            {
                var action = ActionRegex.Matches(rule.RuleText);
                returnValue.Append($"{action[0]}.");
            }
            else if (rule.RuleText.Contains("TYPE"))
            {
                var type = TypeRegex.Matches(rule.RuleText);
                returnValue.Append($"{type[0]}.");
            }
            else if (rule.RuleText.Contains("GROUP"))
            {
                var group = GroupRegex.Matches(rule.RuleText);
                returnValue.Append($"{group[0]}.");
            }

            returnValue.Append($"{actionId}(");

            foreach (var item in args)
            {
                // Trim strips only the outer parentheses, and splitting on commas treats each
                // comma-separated piece as one argument.
                var splitArgs = item.ToString().Trim('(').Trim(')').Split(',');

                var count = 0;
                foreach (var arg in splitArgs)
                {
                    // A substring match, so an input id "speed" also matches "maxspeed=3".
                    if (inputArgs.Any(x => arg.Contains(x)))
                    {
                        // The count resets for each group, so a comma is written only between
                        // arguments from the same group.
                        if (count > 0)
                        {
                            returnValue.Append(",");
                        }
                        // Replace removes every occurrence of the argument text, not just this
                        // one; the next three lines tidy the leftover commas.
                        rule.RuleText = rule.RuleText.Replace(arg, "");
                        rule.RuleText = rule.RuleText.Replace(",,", ",");
                        rule.RuleText = rule.RuleText.Replace(",)", ")");
                        rule.RuleText = rule.RuleText.Replace("(,", "(");
                        // Arguments from every parenthesised group are concatenated into one list,
                        // with a comma only between those from the same group; a moved argument
                        // takes its new name from the replacement map.
                        var inputArg = inputArgs.First(x => arg.Contains(x));
                        returnValue.Append(replacementInputArgs != null ? arg.Replace(inputArg, replacementInputArgs[inputArg]) : arg);
                        count++;
                    }

                }
            }
            // The clause is closed and returned even when no argument matched, giving for example
            // " AND DEVICE(5).NewAct()".
            returnValue.Append(")");

            return returnValue.ToString();
        }

        /// <summary>
        /// Each key in Inputs becomes a property of the new action's inputs object; the three
        /// target tokens are stored under the names they were read from.
        /// </summary>
        private JToken BuildActionRule(string actionId, Dictionary<string, JObject> Inputs, JToken? deviceType, JToken? group, JToken? device)
        {
            var inputs = new JObject();
            foreach (var item in Inputs)
            {
                inputs.Add(item.Key, item.Value);
            }
            var actionRule = new JObject {
                { "actionId", actionId},
                { "inputs", inputs },
                { "deviceIDs", device },
                { "deviceTypeIDs", deviceType},
                { "deviceTypeInDeviceGroups", group}
            };

            return actionRule;
        }

        /// <summary>
        /// Builds the same shape as BuildActionRule, without any device targets.
        /// </summary>
        private JToken BuildActionConfig(string actionId, Dictionary<string, JObject> Inputs)
        {
            var inputs = new JObject();
            foreach (var item in Inputs)
            {
                inputs.Add(item.Key, item.Value);
            }
            var actionConfig = new JObject {
                { "actionId", actionId},
                { "inputs", inputs },
            };

            return actionConfig;
        }

    }
}
