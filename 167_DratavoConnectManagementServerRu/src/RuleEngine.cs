/*
 * Keeps an in-memory list of rules and evaluates them against event filters. The list is guarded
 * by locking on the list object itself. RunRules walks every stored rule and keeps those that pass
 * CheckFilter. It evaluates each kept rule with a cloned filter narrowed to the matching devices,
 * then consolidates the actions, stamps the last-fired time and fills in each action's devices.
 * Query selects rules by ids, devices, groups, types or properties, then narrows them with filter
 * sets; when a permission checker is given, it rates every rule's action blocks and drops rules
 * rated NotAccessible. Other members add, replace, delete and activate rules and read or restore
 * their state by id.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Persistence;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

public class RuleEngine
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    /// <summary>
    /// When true, RunRules returns an empty list without looking at any rule. Only EnableRuleEngine
    /// and DisableRuleEngine change it, and it is read and written without taking the rules lock.
    /// </summary>
    private bool disableRuleEngine;

    /// <summary>
    /// Shared serializer settings: fields are serialized as well as properties, property names
    /// match regardless of case, and null values are left out when writing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions =
        new()
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

    /// <summary>
    /// Names of action inputs whose values hold group ids.
    /// </summary>
    public static List<string> ActionInputsWithGroupIds = new()
    {
        "GroupID", "SourceGroupsIDs"
    };

    /// <summary>
    /// Reads the count under the same lock that every writer takes, so it never reflects a
    /// half-finished add or delete.
    /// </summary>
    public int RuleCount
    {
        get
        {
            lock (rules)
            {
                return rules.Count;
            }
        }
    }

    /// <summary>
    /// All stored rules. The list object is also the lock taken by every method here, so the field
    /// must not be reassigned; otherwise callers would lock different objects. AddRule is the only
    /// way in, and it keeps at most one rule per id.
    /// </summary>
    private List<RuleBase> rules = [];

    public RuleEngine()
    {
    }

    /// <summary>
    /// Inserts the rule, or replaces a stored rule with the same id; a replaced rule moves to the
    /// end of the list, which is the order RunRules and Query walk.
    /// </summary>
    public void AddRule(RuleBase parsedRule)
    {
        try
        {
            lock (rules)
            {
                //Duplicates are sometimes passed, remove and readd to override
                RuleBase removeRule = rules.Find(r => r.id == parsedRule.id);

                if (removeRule != null)
                {
                    rules.Remove(removeRule);
                }

                rules.Add(parsedRule);
            }
        }
        catch (Exception exception)
        {
            // Any failure is rethrown as a plain Exception whose message is "rule " followed by
            // the original message; the original exception is not attached as the inner exception.
            throw new Exception("rule " + exception.Message);
        }
    }

    /// <summary>
    /// Decides whether a rule reacts to the event and which devices it should see. The check order
    /// matters: an inactive rule always fails, and the wildcard event test comes before every other
    /// test. For example, eventId "*" with ruleIds [9] still passes rule 4, as long as it is
    /// active, with the full device list.
    /// </summary>
    private bool CheckFilter(RuleBase rule, RuleFilters ruleFilters, ICacheManager cacheManager,
        out List<int> filteredDeviceIds)
    {
        if (!rule.isActive)
        {
            filteredDeviceIds = [];

            return false;
        }

        // The wildcard skips the rule-id, manual-run, event, property and device tests, so every
        // active rule passes with the unfiltered device list.
        if (ruleFilters.eventId == "*")
        {
            filteredDeviceIds = ruleFilters.deviceIds;
            return true;
        }

        // A null ruleIds list means no restriction by id; a non-null list must contain this rule's
        // id.
        if (ruleFilters.ruleIds is not null && !ruleFilters.ruleIds.Contains(rule.id))
        {
            filteredDeviceIds = [];
            return false;
        }

        //user is forcing a rule manually
        if (ruleFilters.initiator.RunReason != RunRuleReason.Scheduled)
        {
            // For any run reason other than Scheduled, configuration and unmanage-device rules
            // never pass.
            if (rule.type == RuleType.Configuration || rule.type == RuleType.UnmanageDevice)
            {
                filteredDeviceIds = [];
                return false;
            }
        }

        if (ruleFilters.eventId != rule.eventId)
        {
            filteredDeviceIds = [];
            return false;
        }

        // The lifted comparison is false when the list is null, so a null or empty property list
        // skips this test. Otherwise the rule passes only if its conditions use at least one of
        // the listed properties.
        if (ruleFilters.conditionProperties?.Count > 0 &&
            !ruleFilters.conditionProperties.Any(rule.UsesPropertyInConditions))
        {
            filteredDeviceIds = [];
            return false;
        }

        //looking for devices of certain device types (e.g.new enrolled device)
        if (ruleFilters.eventDeviceTypeIds.Count > 0 || rule.eventDeviceTypeIds.Count > 0)
        {
            // When either side names device types, the type test alone decides, and on success the
            // whole device list passes without a per-device check. Both type lists must be
            // non-null here, because Count is read on each.
            if (cacheManager.GetTypeGroupTreeLookup()
                .TestTypes(ruleFilters.eventDeviceTypeIds, rule.eventDeviceTypeIds, true))
            {
                //rule interested in these device types
                filteredDeviceIds = ruleFilters.deviceIds;
                return true;
            }

            filteredDeviceIds = [];
            return false;
        }

        // Each device must exist in the device cache and match the rule's device ids or its
        // type-to-group map. For example, devices [5, 7] with 7 missing from the cache give [5]
        // and true; if neither is kept, the result is false.
        if (ruleFilters.deviceIds.Count > 0)
        {
            filteredDeviceIds = [];

            foreach (int deviceID in ruleFilters.deviceIds)
            {
                int? deviceTypeID;
                int? groupID;

                if (cacheManager.GetCacheManagerDevice().GetDeviceExists(deviceID) &&
                    cacheManager.GetTypeGroupTreeLookup().TestDevice(deviceID, rule.relevantEntities.deviceIds,
                        rule.relevantEntities.deviceTypeIdToGroupIds, cacheManager, out deviceTypeID, out groupID))
                {
                    filteredDeviceIds.Add(deviceID);
                }
            }

            return filteredDeviceIds.Count > 0;
        }

        // No devices and no types on either side: the rule passes with the filter's empty device
        // list.
        filteredDeviceIds = ruleFilters.deviceIds;
        return true;
    }

    /// <summary>
    /// The lock is held for the whole loop, including each rule's evaluation, so adds, deletes and
    /// state changes wait until all matching rules have run.
    /// </summary>
    public List<RuleEvalResult> RunRules(RuleFilters ruleFilters, ICacheManager cacheManager)
    {
        var results = new List<RuleEvalResult>();

        if (disableRuleEngine)
        {
            return results;
        }

        lock (rules)
        {
            foreach (RuleBase rule in rules)
            {
                if (CheckFilter(rule, ruleFilters, cacheManager, out List<int> filteredDeviceIds))
                {
                    var ruleEvalResult = new RuleEvalResult
                    {
                        ruleId = rule.id,
                        ruleName = rule.name,
                        ruleType = rule.type,
                    };

                    try
                    {
                        // The clone keeps the narrowed device list for this rule from leaking into
                        // the shared filter that the following rules are checked against.
                        RuleFilters currentRuleFilters = ruleFilters.Clone();
                        currentRuleFilters.deviceIds = filteredDeviceIds;

                        var ruleEvalContext =
                            new RuleEvalContext(cacheManager, currentRuleFilters);

                        rule.EvaluateRule(ruleEvalContext);

                        // An evaluation error is only logged; whatever actions the context
                        // gathered are still consolidated and reported.
                        if (ruleEvalContext.errorOccurred)
                        {
                            Log.Warning("Error occurred running rule");
                        }

                        ruleEvalContext.ConsolidateActions(ruleEvalResult);

                        // Must follow ConsolidateActions, since lastFired is stamped only when the
                        // consolidated result has at least one action.
                        UpdateLastFired(rule, ruleEvalResult);

                        ComputeActualDeviceIds(ruleEvalResult, currentRuleFilters, cacheManager);
                    }
                    catch (Exception e)
                    {
                        // A thrown exception is logged and the result is still added, carrying the
                        // rule's id, name, type and trigger plus whatever the try block had filled
                        // in before the throw.
                        Log.Error(e, "running rule {Id} {Name}", rule.id, rule.name);
                    }

                    // Set after the try block, so a failed rule also reports the trigger taken
                    // from the caller's original filter.
                    ruleEvalResult.ruleEvalTrigger = ruleFilters.ruleEvalTrigger;

                    results.Add(ruleEvalResult);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// The rule is looked up under the lock, and the permission check runs after the lock is
    /// released, because C# does not allow await inside a lock block. An unknown id returns false
    /// without calling the checker.
    /// </summary>
    public async ValueTask<bool> GetRuleIsAllowed(int ruleId, IRulePermissionChecker rulePermissionChecker)
    {
        RuleBase rule = null;

        lock (rules)
        {
            rule = rules.Find(r => r.id == ruleId);
        }

        return rule != null && (await CheckRulePermissions([rule], rulePermissionChecker))[ruleId] ==
            ActionAllowance.Allowed;
    }

    /// <summary>
    /// For an unknown id, an empty DataCollectionRule is returned with RuleId left at its default.
    /// Found properties are copied into a new set, and a null property list becomes an empty set.
    /// </summary>
    public DataCollectionRule GetDataCollectionRule(int ruleId)
    {
        var dataCollectionRule = new DataCollectionRule();

        lock (rules)
        {
            RuleBase rule = rules.Find(r => r.id == ruleId);

            if (rule != null)
            {
                dataCollectionRule.RuleId = ruleId;
                dataCollectionRule.CollectedDeviceProperties = rule.collectedDeviceProperties?.ToHashSet() ?? new();
            }
        }

        return dataCollectionRule;
    }

    public List<int> GetComplianceRuleIds()
    {
        List<int> ruleIds;
        lock (rules)
        {
            // Only active rules of the compliance type are returned, in list order.
            ruleIds = rules.FindAll(r => r.type == RuleType.Compliance && r.isActive).Select(r => r.id).ToList();
        }

        return ruleIds;
    }

    /// <summary>
    /// Each rule's state is built while the lock is held, so the snapshot reflects one consistent
    /// moment of the list.
    /// </summary>
    public Dictionary<int, RuleState> GetAllRuleStates()
    {
        var allStates = new Dictionary<int, RuleState>();

        lock (rules)
        {
            foreach (RuleBase rule in rules)
            {
                var ruleState = BuildRuleState(rule);

                allStates[rule.id] = ruleState;
            }
        }

        return allStates;
    }

    /// <summary>
    /// Returns null when no rule has this id.
    /// </summary>
    public RuleState GetRuleState(int ruleId)
    {
        RuleState ruleState = null;

        lock (rules)
        {
            RuleBase rule = rules.Find(r => r.id == ruleId);

            if (rule != null)
            {
                ruleState = BuildRuleState(rule);
            }
        }

        return ruleState;
    }

    /// <summary>
    /// Callers already hold the rules lock, so the transition state, active flag and last-fired
    /// time are read together.
    /// </summary>
    private RuleState BuildRuleState(RuleBase rule)
    {
        var ruleState = new RuleState
        {
            ruleTransitionState = rule.GetTransitionState(),
            isActive = rule.isActive,
            lastFired = rule.lastFired
        };

        return ruleState;
    }

    /// <summary>
    /// For an unknown id, a default RuleInfo is returned instead of null.
    /// </summary>
    public RuleInfo GetRuleInfo(int ruleId)
    {
        var ruleInfo = new RuleInfo();

        lock (rules)
        {
            RuleBase rule = rules.Find(r => r.id == ruleId);

            if (rule != null)
            {
                ruleInfo.id = ruleId;
                ruleInfo.name = rule.name;
                ruleInfo.type = rule.type;
                ruleInfo.active = rule.isActive;
                ruleInfo.lastFired = rule.lastFired;
            }
        }

        return ruleInfo;
    }

    /// <summary>
    /// An unknown id is ignored. The transition state is restored only when one is supplied. Any
    /// exception from SetTransitionState is discarded, and isActive and lastFired are still applied
    /// afterwards.
    /// </summary>
    public void SetRuleState(int ruleId, RuleState ruleState)
    {
        lock (rules)
        {
            RuleBase rule = rules.Find(r => r.id == ruleId);

            if (rule != null)
            {
                if (ruleState.ruleTransitionState != null)
                {
                    try
                    {
                        rule.SetTransitionState(ruleState.ruleTransitionState);
                    }
                    catch (Exception)
                    {
                    }
                }

                rule.isActive = ruleState.isActive;
                rule.lastFired = ruleState.lastFired;
            }
        }
    }

    public void DeleteAllRules()
    {
        lock (rules)
        {
            rules.Clear();
        }
    }

    /// <summary>
    /// Every rule whose id appears in ruleIds is removed; ids with no stored rule are ignored.
    /// </summary>
    public void DeleteRules(IEnumerable<int> ruleIds)
    {
        lock (rules)
        {
            rules.RemoveAll(r => ruleIds.Contains(r.id));
        }
    }

    /// <summary>
    /// Removes affected rules
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="deleteChildren"></param>
    /// <param name="cacheManager"></param>
    /// <returns>Return the number of the rules that have been deleted</returns>
    public async ValueTask<int> DeleteRulesUnderGroupId(int groupId, bool deleteChildren, ICacheManager cacheManager)
    {
        // Finds the rules tied to the group through Query, which is called without a permission
        // checker, so no rule is hidden by permissions. Setting deleteChildren turns off the
        // upward search of the group hierarchy.
        var ruleQuery = new RuleQuery();
        ruleQuery.AddGroupId(groupId);
        if (deleteChildren)
        {
            ruleQuery.searchUpGroupHierarchy = false;
        }

        List<RuleQueryResult> ruleQueryResult = await Query(ruleQuery, cacheManager);
        var affectedRuleIds = ruleQueryResult.Select(a => a.ruleId).ToList();

        var deletedRuleCount = 0;
        // The lock is released between Query and this removal, so the returned count is only the
        // rules that still existed with a matched id at this point.
        lock (rules)
        {
            deletedRuleCount = rules.RemoveAll(r => affectedRuleIds.Contains(r.id));
        }

        return deletedRuleCount;
    }

    /// <summary>
    /// Selection runs in stages: get-all, rule ids, devices, groups and types. Each stage is tried
    /// only while no match has been found, so the first matching stage decides which device type
    /// and group are reported. The property stage runs regardless of earlier matches, and the
    /// filter stages that follow can turn a match back off.
    /// </summary>
    public virtual async ValueTask<List<RuleQueryResult>> Query(RuleQuery ruleQuery, ICacheManager cacheManager,
        IRulePermissionChecker permissionChecker = null)
    {
        List<RuleQueryResult> foundRules = [];
        var rulesToCheck = new List<RuleBase>();
        lock (rules)
        {
            foreach (RuleBase rule in rules)
            {
                // -1 marks "not matched", so a stored rule with id -1 could never be reported.
                int foundRuleId = -1;
                int? foundDeviceTypeId = null;
                int? foundGroupId = null;

                if (ruleQuery.GetAll())
                {
                    foundRuleId = rule.id;
                }

                if (foundRuleId == -1 && ruleQuery.ruleIds != null && ruleQuery.ruleIds.Contains(rule.id))
                {
                    foundRuleId = rule.id;
                }

                if (foundRuleId == -1 && ruleQuery.deviceIds != null)
                {
                    // With expansion, each device is tested against the type and group tree. The
                    // first device that matches supplies the reported device type and group.
                    if (ruleQuery.expandDeviceTypeAndGroup)
                    {
                        foreach (int deviceId in ruleQuery.deviceIds)
                        {
                            if (cacheManager.GetTypeGroupTreeLookup().TestDevice(deviceId,
                                    rule.relevantEntities.deviceIds,
                                    rule.relevantEntities.deviceTypeIdToGroupIds, cacheManager, out int? deviceTypeId,
                                    out int? groupId))
                            {
                                foundRuleId = rule.id;
                                foundDeviceTypeId = deviceTypeId;
                                foundGroupId = groupId;
                                break;
                            }
                        }
                    }
                    else if (rule.relevantEntities.ContainsAnyDevice(ruleQuery.deviceIds) ||
                             rule.relevantEntities.ContainsAnyDevice(ruleQuery.deviceIds))
                    {
                        foundRuleId = rule.id;
                    }
                }

                if (foundRuleId == -1 && ruleQuery.groupIds != null)
                {
                    // A group match through the rule's type-to-group map records that group. A
                    // rule that only names one of the groups in its action blocks also matches,
                    // but it reports no group.
                    int? groupId = cacheManager.GetTypeGroupTreeLookup().TestGroups(ruleQuery.groupIds,
                        rule.relevantEntities.deviceTypeIdToGroupIds,
                        ruleQuery.searchUpGroupHierarchy);
                    if (groupId.HasValue)
                    {
                        foundRuleId = rule.id;
                        foundGroupId = groupId;
                    }
                    else if (rule.AreGroupIdsUsedInActionBlock(ruleQuery.groupIds))
                    {
                        foundRuleId = rule.id;
                    }
                }

                if (foundRuleId == -1 && ruleQuery.typeIds != null &&
                    cacheManager.GetTypeGroupTreeLookup().TestTypes(ruleQuery.typeIds,
                        rule.relevantEntities.deviceTypeIdToGroupIds, ruleQuery.searchUpTypeHierarchy))
                {
                    foundRuleId = rule.id;
                    // The first queried type id is reported even when the match came from another
                    // type in the list; for example, typeIds [3, 8] matching only type 8 still
                    // reports 3.
                    foundDeviceTypeId = ruleQuery.typeIds[0];
                }

                // Property matching is not gated on earlier stages, so it can select a rule that
                // every other stage missed.
                if (!ruleQuery.propertyIds.IsNullOrEmpty())
                {
                    foreach (string propertyId in ruleQuery.propertyIds)
                    {
                        if (rule.UsesProperty(propertyId))
                        {
                            foundRuleId = rule.id;
                            break;
                        }
                    }
                }

                //we have a rule but now do extra filtering

                if (foundRuleId != -1 && ruleQuery.filterRuleIds != null &&
                    !ruleQuery.filterRuleIds.Contains(foundRuleId))
                {
                    foundRuleId = -1;
                }

                if (foundRuleId != -1 && ruleQuery.filterDeviceIds != null
                                      && !rule.relevantEntities.ContainsAnyDevice(ruleQuery.filterDeviceIds)
                                      && !rule.relevantEntities.ContainsAnyDevice(ruleQuery.filterDeviceIds))
                {
                    foundRuleId = -1;
                }

                if (foundRuleId != -1 && ruleQuery.filterGroupIds != null)
                {
                    //hack to find rules which maybe targeted against groups that don't exist anymore
                    if (!cacheManager.GetTypeGroupTreeLookup().TestGroups(ruleQuery.filterGroupIds,
                            rule.relevantEntities.deviceTypeIdToGroupIds, true).HasValue)
                    {
                        // A rule outside every filtered group stays selected only when
                        // searchRulesWithoutGroups is set and HasAnyGroups finds no groups in the
                        // rule's type-to-group map.
                        if (!ruleQuery.searchRulesWithoutGroups ||
                            cacheManager.GetTypeGroupTreeLookup()
                                .HasAnyGroups(rule.relevantEntities.deviceTypeIdToGroupIds))
                        {
                            foundRuleId = -1;
                        }
                    }
                }

                if (foundRuleId != -1 && ruleQuery.filterTypeIds != null &&
                    !cacheManager.GetTypeGroupTreeLookup().TestTypes(ruleQuery.filterTypeIds,
                        rule.relevantEntities.deviceTypeIdToGroupIds, true))
                {
                    foundRuleId = -1;
                }

                // rulesToCheck and foundRules are filled together, so the permission check covers
                // exactly the rules being returned.
                if (foundRuleId != -1)
                {
                    rulesToCheck.Add(rule);
                    foundRules.Add(new(foundRuleId, foundDeviceTypeId, foundGroupId, rule.isActive));
                }
            }
        }

        // Permissions are evaluated after the lock is released. NotAllowed rules stay in the
        // result with isAllowed false, while NotAccessible rules are removed.
        if (permissionChecker != null)
        {
            IReadOnlyDictionary<int, ActionAllowance> allowance =
                await CheckRulePermissions(rulesToCheck, permissionChecker);
            var ruleNotAccessible = false;

            foreach (RuleQueryResult foundRule in foundRules)
            {
                // CheckRulePermissions adds one entry for each checked rule's id, so every found
                // rule has a key here.
                ActionAllowance actionAllowance = allowance[foundRule.ruleId];
                if (actionAllowance == ActionAllowance.NotAccessible)
                {
                    ruleNotAccessible = true;
                }

                foundRule.isAllowed = actionAllowance == ActionAllowance.Allowed;
            }

            if (ruleNotAccessible)
            {
                foundRules = foundRules.Where(r => allowance[r.ruleId] != ActionAllowance.NotAccessible).ToList();
            }
        }

        return foundRules;
    }

    /// <summary>
    /// Returns the keys of the rule's type-to-group map, or an empty list when no rule has this id.
    /// </summary>
    public List<int> GetDeviceTypeIdsByRuleId(int ruleId)
    {
        List<int> deviceTypeIds = [];
        lock (rules)
        {
            foreach (RuleBase rule in rules.Where(r => r.id == ruleId).ToList())
            {
                foreach (KeyValuePair<int, List<int>> deviceTypeIdToGroupIds in rule.relevantEntities
                             .deviceTypeIdToGroupIds)
                {
                    deviceTypeIds.Add(deviceTypeIdToGroupIds.Key);
                }
            }
        }

        return deviceTypeIds;
    }

    /// <summary>
    /// Returns the devices that the given rule reaches but no other active compliance rule reaches.
    /// For example, if the rule covers {1, 2, 3} and the other rules cover {2}, the result is {1,
    /// 3}.
    /// </summary>
    public HashSet<int> GetDeviceIdsAssociatedWithComplianceRule(int ruleId, ICacheManager cacheManager)
    {
        var sw = Stopwatch.StartNew();
        var deviceIds = new HashSet<int>();
        var otherDeviceIds = new HashSet<int>();
        var otherDeviceTypeIdToGroupIds = new Dictionary<int, List<int>>();

        // Called before taking the lock here; that helper takes the same lock on its own.
        HashSet<int> deviceIdsToReset = GetAssociatedDeviceIdsForComplianceRules(ruleId, cacheManager);

        lock (rules)
        {
            List<RuleBase> complianceOtherRules =
                rules.Where(r => r.type == RuleType.Compliance && r.id != ruleId && r.isActive).ToList();
            foreach (RuleBase otherRule in complianceOtherRules)
            {
                otherDeviceIds.UnionWith(otherRule.relevantEntities.deviceIds);
                MergeTwoDeviceTypeInGroups(otherRule.relevantEntities.deviceTypeIdToGroupIds,
                    otherDeviceTypeIdToGroupIds);
                RuleEvalHelper.PopulateAffectedDeviceIds(cacheManager, deviceIds, otherRule.relevantEntities);
            }

            RuleEvalHelper.PopulateAffectedDeviceIds(cacheManager, deviceIds, new RelevantEntities());
        }

        // Removes from the rule's devices every device reached by the other active compliance
        // rules.
        deviceIdsToReset.ExceptWith(deviceIds);

        sw.Stop();
        Log.Debug("GetDeviceIdsToResetComplianceStatus takes {SwElapsedMilliseconds}",
            sw.ElapsedMilliseconds);
        return deviceIdsToReset;
    }

    /// <summary>
    /// Removes every rule whose relevant entities contain the device, and returns how many were
    /// removed.
    /// </summary>
    public int DeleteRuleByDeviceId(int deviceId)
    {
        int numberOfAffectedRule = 0;
        lock (rules)
        {
            numberOfAffectedRule += rules.RemoveAll(r => r.relevantEntities.ContainsDevice(deviceId));
        }

        return numberOfAffectedRule;
    }

    /// <summary>
    /// Precondition: a rule with this id must be stored, because the result of Find is dereferenced
    /// directly.
    /// </summary>
    public void SetRuleActive(int ruleId, bool isActive)
    {
        lock (rules)
        {
            rules.Find(r => r.id == ruleId).isActive = isActive;
        }
    }

    /// <summary>
    /// Collects every device that the rules with this id affect, as resolved by
    /// PopulateAffectedDeviceIds against the cache.
    /// </summary>
    private HashSet<int> GetAssociatedDeviceIdsForComplianceRules(int ruleId, ICacheManager cacheManager)
    {
        var sw = Stopwatch.StartNew();
        var deviceIds = new HashSet<int>();
        lock (rules)
        {
            foreach (RuleBase rule in rules.Where(r => r.id == ruleId))
            {
                RuleEvalHelper.PopulateAffectedDeviceIds(cacheManager, deviceIds, rule.relevantEntities);
            }
        }

        sw.Stop();
        Log.Debug("GetAssociatedDeviceIdsForComplianceRule takes {SwElapsedMilliseconds}",
            sw.ElapsedMilliseconds);
        return deviceIds;
    }

    /// <summary>
    /// Fills in the devices each action targets. For device-found and device-enrolled events that
    /// carry devices, every action is reset to exactly the event's devices if its type map contains
    /// one of the event's device types, and otherwise it is left empty; those events then return
    /// early. In all other cases, only actions that have no devices yet are filled from their
    /// relevant entities, so devices already set during evaluation are kept.
    /// </summary>
    private void ComputeActualDeviceIds(RuleEvalResult ruleEvalResult, RuleFilters ruleFilters,
        ICacheManager cacheManager)
    {
        if (ruleFilters.eventId == "OnDeviceFound" || ruleFilters.eventId == "OnDeviceEnrolled")
        {
            if (ruleFilters.deviceIds.Count > 0)
            {
                foreach (ResultAction resultAction in ruleEvalResult.actions)
                {
                    resultAction.actualDeviceIds = new();

                    if (CheckEnrollmentRuleDevices(ruleFilters.deviceTypeId, resultAction))
                    {
                        resultAction.actualDeviceIds.UnionWith(ruleFilters.deviceIds);
                    }
                }

                return;
            }
        }

        foreach (ResultAction resultAction in ruleEvalResult.actions)
        {
            // actualDeviceIds must be non-null here, since Count() is called on it before any
            // reassignment.
            if (resultAction.actualDeviceIds.Count() == 0)
            {
                resultAction.actualDeviceIds = new();

                RuleEvalHelper.PopulateAffectedDeviceIds(cacheManager, resultAction.actualDeviceIds,
                    resultAction.relevantEntities);
            }
        }
    }

    /// <summary>
    /// The time is recorded in UTC, and only when the run produced at least one action.
    /// </summary>
    private void UpdateLastFired(RuleBase rule, RuleEvalResult ruleEvalResult)
    {
        if (ruleEvalResult.actions.Count > 0)
        {
            rule.lastFired = DateTimeOffset.UtcNow;
        }
    }

    /// <summary>
    /// True as soon as any event device type is a key in the action's type-to-group map; an empty
    /// type list gives false.
    /// </summary>
    private bool CheckEnrollmentRuleDevices(List<int> deviceTypeIDs, ResultAction action)
    {
        var foundDeviceTypeID = false;
        foreach (int deviceTypeID in deviceTypeIDs)
        {
            if (action.relevantEntities.deviceTypeIdToGroupIds.ContainsKey(deviceTypeID))
            {
                foundDeviceTypeID = true;
                break;
            }
        }

        return foundDeviceTypeID;
    }

    /// <summary>
    /// Works in two passes. The first gathers the devices, groups, types and action inputs of all
    /// rules, so the checker is preloaded once. The second rates each rule by combining the
    /// verdicts of its action blocks.
    /// </summary>
    private static async ValueTask<IReadOnlyDictionary<int, ActionAllowance>> CheckRulePermissions(
        IReadOnlyCollection<RuleBase> foundRules, IRulePermissionChecker permissionChecker)
    {
        var deviceIds = new HashSet<int>();
        var groupIds = new HashSet<int>();
        var typeIds = new HashSet<int>();
        var actionBlocks = new List<ActionBlock>();
        foreach (RuleBase foundRule in foundRules)
        {
            RelevantEntities relevantEntities = foundRule.GetRelevantEntities();
            foreach (int deviceId in relevantEntities.deviceIds)
            {
                deviceIds.Add(deviceId);
            }

            foreach (KeyValuePair<int, List<int>> deviceTypeToGroups in relevantEntities.deviceTypeIdToGroupIds)
            {
                typeIds.Add(deviceTypeToGroups.Key);
                // Null group lists are skipped, while their device type is still collected.
                if (deviceTypeToGroups.Value != null)
                {
                    foreach (int groupId in deviceTypeToGroups.Value)
                    {
                        groupIds.Add(groupId);
                    }
                }
            }

            actionBlocks.AddRange(foundRule.GetActionBlocks());
        }

        var actionsWithInputs = new List<ActionWithInputs>();

        foreach (ActionBlock actionBlock in actionBlocks)
        {
            // An action block with no inputs contributes an empty input list instead of null.
            actionsWithInputs.Add(new(actionBlock.actionName,
                actionBlock.inputs?.Select(i => new ActionInputsValues(i.Key, i.Value?.Values)) ??
                Array.Empty<ActionInputsValues>()));
        }

        IActionChecker actionChecker
            = await permissionChecker.PreLoadActionChecker(deviceIds, groupIds, typeIds, actionsWithInputs);

        var result = new Dictionary<int, ActionAllowance>();
        foreach (RuleBase foundRule in foundRules)
        {
            // The first block's verdict seeds the result. NotAllowed always wins, and mixing
            // Allowed with NotAccessible yields NotAllowed. For example, [Allowed, Allowed] gives
            // Allowed, [NotAccessible, Allowed] gives NotAllowed, and [NotAccessible,
            // NotAccessible] gives NotAccessible.
            ActionAllowance? overallAllowance = null;

            foreach (ActionBlock actionBlock in foundRule.GetActionBlocks())
            {
                try
                {
                    ActionAllowance actionAllowance = actionChecker.IsActionAllowed(actionBlock.actionName,
                        foundRule.relevantEntities.deviceIds,
                        foundRule.relevantEntities.deviceTypeIdToGroupIds, actionBlock.inputs);
                    overallAllowance ??= actionAllowance;

                    switch (actionAllowance)
                    {
                        case ActionAllowance.Allowed:
                            overallAllowance = overallAllowance == ActionAllowance.NotAccessible
                                ? ActionAllowance.NotAllowed
                                : overallAllowance;
                            break;
                        case ActionAllowance.NotAllowed:
                            overallAllowance = ActionAllowance.NotAllowed;
                            break;
                        case ActionAllowance.NotAccessible:
                            overallAllowance = overallAllowance == ActionAllowance.Allowed
                                ? ActionAllowance.NotAllowed
                                : overallAllowance;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(actionAllowance), actionAllowance, null);
                    }
                }
                catch (Exception ex)
                {
                    // A failing check marks the rule NotAccessible, but a later Allowed block can
                    // still turn it into NotAllowed.
                    Log.Error(ex, "Failed to check permission for rule Id={FoundRuleId} Name={FoundRuleName}, rule will be hidden", foundRule.id, foundRule.name);
                    overallAllowance = ActionAllowance.NotAccessible;
                }

                // Once the rule is NotAllowed no later block can change it, so the remaining
                // blocks are skipped.
                if (overallAllowance.GetValueOrDefault() == ActionAllowance.NotAllowed)
                {
                    break;
                }
            }

            // A rule with no action blocks leaves the result null, which GetValueOrDefault turns
            // into the enum's zero value.
            result.Add(foundRule.id, overallAllowance.GetValueOrDefault());
        }

        return result;
    }

    /// <summary>
    /// Adds src into dst. Lists under shared keys are unioned without duplicates, and new keys get
    /// copies, so dst never holds src's list objects. For example, dst {1: [2]} and src {1: [2, 3],
    /// 4: null} give {1: [2, 3], 4: []}.
    /// </summary>
    private void MergeTwoDeviceTypeInGroups(Dictionary<int, List<int>> src, Dictionary<int, List<int>> dst)
    {
        foreach (KeyValuePair<int, List<int>> kvp in src)
        {
            // If the key already exists in dst, merge the lists; otherwise, add the key from src.
            if (dst.TryGetValue(kvp.Key, out List<int>? existingList))
            {
                dst[kvp.Key] = existingList.Union(kvp.Value ?? Enumerable.Empty<int>()).ToList();
            }
            else
            {
                dst[kvp.Key] = kvp.Value != null ? [..kvp.Value] : [];
            }
        }
    }

    /// <summary>
    /// Clears the flag without taking the rules lock; the next RunRules call evaluates rules again.
    /// </summary>
    public void EnableRuleEngine()
    {
        Log.Information("Enabling Rules engine");
        disableRuleEngine = false;
    }

    /// <summary>
    /// A RunRules call that has already passed the flag check still runs to completion; only later
    /// calls return empty lists.
    /// </summary>
    public void DisableRuleEngine()
    {
        Log.Information("Disabling Rules engine");
        disableRuleEngine = true;
    }
}
