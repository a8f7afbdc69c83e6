/*
 * Holds the loaded rules in one in-memory list that is guarded by locking on the list itself, and
 * serves evaluation, lookup, query, permission and state operations over it. Rules enter through
 * AddRule, which parses JSON and replaces any rule with the same id. RunRules matches each rule
 * against incoming RuleFilters with CheckFilter, evaluates the matches, and gives their actions
 * concrete device ids. Query selects rules by ids, devices, groups, types or properties and
 * narrows them with filter lists. It can also grade them with CheckRulePermissions, which walks
 * the action blocks yielded by EnumerateActionBlocks. Transition state, active flag and last-fired
 * time are exported as RuleState and restored with SetRuleState, and the compliance helpers work
 * out which devices belong to given compliance rules.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Serilog;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.ManagementServer.Cache;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Persistence;
using Dratavo.IoT.ManagementServer.Rules.Engine2.Utility;

namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class RuleEngine
{
    /// <summary>
    /// Logger tagged with this class as its source context and shared by all instances.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Every read and write of this list happens inside lock(rules), so the list object is also the
    /// lock. Reassigning the field would leave threads locking different objects.
    /// </summary>
    private List<Rule> rules = new();
    /// <summary>
    /// Engine-wide debug switch set by SetRuleDebugInfo(null, ...). When true, RunRules attaches a
    /// RuleDebug to every evaluated active rule, and DumpFullState reports debug mode.
    /// </summary>
    private bool includeDebugInfo = false;
    /// <summary>
    /// When true, RunRules returns an empty list without touching the rules. Lookups, queries and
    /// deletions keep working regardless.
    /// </summary>
    private bool disableRuleEngine = false;

    /// <summary>
    /// Shared by BuildRuleState and SetRuleState so that serialized transition state reads back
    /// with the same settings. Public fields are included, names match case-insensitively on read,
    /// and null members are omitted on write.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        IncludeFields = true,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    public int RuleCount
    {
        get
        {
            // Locked so the count is not read while another thread adds or removes rules.
            lock (rules)
            {
                return rules.Count;
            }
        }
    }

    public RuleEngine()
    {
    }

    /// <summary>
    /// Parses only to surface errors. The parsed rule is discarded and the list is not touched, so
    /// whatever the parser throws reaches the caller as is, without AddRule's wrapping.
    /// </summary>
    public void ValidateRule(string ruleJson)
    {
        RuleParser ruleParser = new();
        ruleParser.ParseRuleFromJson(ruleJson);
    }

    public void AddRule(
        int id,
        string name,
        RuleType type,
        string ruleJson,
        string? eventId = null,
        List<int>? eventDeviceTypeIds = null,
        bool isActive = true)
    {
        try
        {
            // Parsing happens before the lock is taken, so malformed JSON throws without changing
            // the loaded rules.
            RuleParser ruleParser = new();
            Rule rule = ruleParser.ParseRuleFromJson(ruleJson);

            // Identity and metadata come from the arguments rather than the JSON, overwriting
            // whatever the parser set.
            rule.id = id;
            rule.name = name;
            rule.type = type;
            rule.eventId = eventId;
            // A null list leaves the parsed rule's eventDeviceTypeIds as it was.
            if (eventDeviceTypeIds != null)
            {
                rule.eventDeviceTypeIds = eventDeviceTypeIds;
            }
            rule.isActive = isActive;

            lock (rules)
            {
                // Ids stay unique: a rule with the same id is removed before the new one is
                // appended. An update therefore moves the rule to the end of the evaluation order.
                Rule? exist = rules.Find(r => r.id == id);
                if (exist != null)
                {
                    rules.Remove(exist);
                }
                rules.Add(rule);
            }
        }
        catch (Exception e)
        {
            // Any failure reaches the caller as a plain Exception whose message is prefixed with
            // "rule ". The original exception is not attached as the inner exception.
            throw new Exception("rule " + e.Message);
        }
    }

    /// <summary>
    /// Decides whether a rule responds to an event and which device ids it should see. It tests, in
    /// order, the wildcard event, the rule id list, the event id, condition properties, device
    /// types, and then per-device coverage; each failing stage returns false with an empty list.
    /// Example: a rule with event "X", filters with eventId "X", no ruleIds, no properties, no
    /// types on either side, and deviceIds [4, 9], where only 9 exists and is covered by the rule's
    /// conditions. The result is true with [9].
    /// </summary>
    private bool CheckFilter(Rule rule, RuleFilters ruleFilters, ICacheManager cacheManager, out List<int> filteredDeviceIds)
    {
        // "*" accepts every rule with the full device list and skips all other checks, including
        // the rule id list.
        if (ruleFilters.eventId == "*")
        {
            filteredDeviceIds = ruleFilters.deviceIds;
            return true;
        }

        // A null ruleIds list means no restriction. Only a non-null list that lacks the rule's id
        // rejects the rule.
        bool? isMatchedRuleId = ruleFilters.ruleIds?.Contains(rule.id);
        if (isMatchedRuleId is false)
        {
            filteredDeviceIds = new();
            return false;
        }

        // Exact, case-sensitive comparison; two null event ids count as equal.
        bool isMatchedEventId = String.Equals(ruleFilters.eventId, rule.eventId);
        if (!isMatchedEventId)
        {
            filteredDeviceIds = new();
            return false;
        }

        // When properties are given, the rule must use at least one of them in its conditions. A
        // null or empty list skips this check.
        bool hasUnmatchedConditionProperties = ruleFilters.conditionProperties?.Count > 0 && !ruleFilters.conditionProperties.Any(rule.UsesPropertyInConditions);
        if (hasUnmatchedConditionProperties)
        {
            filteredDeviceIds = new();
            return false;
        }

        // If either side names device types, the type test alone decides. The unfiltered device
        // list is then passed through without the per-device check below.
        if (ruleFilters.eventDeviceTypeIds.Count > 0 || rule.eventDeviceTypeIds.Count > 0)
        {
            bool isMatchedEventDeviceTypeIds = cacheManager.GetTypeGroupTreeLookup().TestTypes(
                ruleFilters.eventDeviceTypeIds,
                rule.eventDeviceTypeIds,
                includeChildTypes: true);

            if (isMatchedEventDeviceTypeIds)
            {
                filteredDeviceIds = ruleFilters.deviceIds;
                return true;
            }

            filteredDeviceIds = new();
            return false;
        }

        if (ruleFilters.deviceIds.Count > 0)
        {
            filteredDeviceIds = new();

            // Devices unknown to the device cache are dropped before the type/group test. The rule
            // is rejected if no device survives.
            foreach (int deviceId in ruleFilters.deviceIds)
            {
                if (!cacheManager.GetCacheManagerDevice().GetDeviceExists(deviceId))
                {
                    continue;
                }

                // Only the rule's condition entities are tested here, unlike Query, which also
                // passes the action entities to TestDevice.
                if (cacheManager.GetTypeGroupTreeLookup()
                                .TestDevice(
                                    deviceId,
                                    rule.relevantConditionEntities.deviceIds,
                                    rule.relevantConditionEntities.deviceTypeIdToGroupIds,
                                    cacheManager,
                                    out _,
                                    out _))
                {
                    filteredDeviceIds.Add(deviceId);
                }
            }

            return filteredDeviceIds.Count > 0;
        }

        // With no device types and no device ids, the rule matches and receives the empty device
        // list.
        filteredDeviceIds = ruleFilters.deviceIds;
        return true;
    }

    /// <summary>
    /// Evaluates every rule accepted by CheckFilter and returns one result per accepted rule, in
    /// list order. The whole pass holds the lock, so rules cannot be added, removed or restored
    /// mid-evaluation. The disable flag is read once at the start, so a pass already under way
    /// finishes even if DisableRuleEngine is called.
    /// </summary>
    public List<RuleEvalResult> RunRules(RuleFilters ruleFilters, ICacheManager cacheManager)
    {
        List<RuleEvalResult> allResults = new();
        if (disableRuleEngine)
        {
            return allResults;
        }

        lock (rules)
        {
            foreach (Rule rule in rules)
            {
                if (CheckFilter(rule, ruleFilters, cacheManager, out List<int> filteredDeviceIds))
                {
                    RuleEvalResult result = new();
                    result.ruleId = rule.id;
                    result.ruleName = rule.name;
                    result.ruleType = rule.type;

                    // Suspended rules are reported with a note but not evaluated, so they get no
                    // actions, no lastFired update and no device ids.
                    if (!rule.isActive)
                    {
                        result.note = "rule is suspended";
                    }
                    else
                    {
                        // Debug output is collected if either the engine-wide flag or the rule's
                        // own flag is set; otherwise no RuleDebug is created here.
                        if (includeDebugInfo || rule.includeDebugInfo)
                        {
                            result.ruleDebug = new RuleDebug();
                        }

                        try
                        {
                            // The filters are cloned so that this rule's narrowed device list is
                            // not written into the caller's filters, which later rules still read.
                            RuleFilters ruleFilters2 = ruleFilters.Clone();

                            ruleFilters2.deviceIds = filteredDeviceIds;

                            RuleEvalContext context = new(cacheManager, ruleFilters2);

                            // Order matters. Evaluation fills the context, and ConsolidateActions
                            // passes its actions into the result. Only then can UpdateLastFired
                            // test for actions and ComputeActualDeviceIds resolve each action's
                            // devices.
                            rule.EvaluateRule(context, result.ruleDebug);

                            context.ConsolidateActions(result);

                            // This re-enters lock(rules) while the lock is already held. Monitor
                            // locks in C# are reentrant on the same thread, so this does not
                            // deadlock.
                            UpdateLastFired(result);

                            ComputeActualDeviceIds(result, ruleFilters2, cacheManager);
                        }
                        catch (Exception e)
                        {
                            // A failing rule is recorded in its note with the message, the inner
                            // message and the stack trace, and the loop continues with the next
                            // rule.
                            result.note = $"EXCEPTION {e.Message} {e.InnerException?.Message} {e.StackTrace}";
                        }
                    }

                    // The trigger comes from the caller's filters and is set even for suspended
                    // and failed rules.
                    result.ruleEvalTrigger = ruleFilters.ruleEvalTrigger;
                    allResults.Add(result);
                }
            }
        }

        return allResults;
    }

    /// <summary>
    /// Returns true only for a loaded rule whose combined permission from CheckRulePermissions is
    /// Allowed. An unknown id returns false without calling the checker. The rule is found under
    /// the lock and checked after release, because await is not permitted inside a lock statement.
    /// </summary>
    public async ValueTask<bool> GetRuleIsAllowed(int ruleId, IRulePermissionChecker rulePermissionChecker)
    {
        Rule? rule = null;
        lock (rules)
        {
            rule = rules.Find(r => r.id == ruleId);
        }

        return rule != null
               && (await CheckRulePermissions([rule], rulePermissionChecker))[ruleId] == ActionAllowance.Allowed;
    }

    /// <summary>
    /// Returns an empty DataCollectionRule when the id is unknown. Otherwise it returns a set copy
    /// of the rule's collected properties, which is empty when the rule has none.
    /// </summary>
    public DataCollectionRule GetDataCollectionRule(int ruleId)
    {
        DataCollectionRule result = new();

        lock (rules)
        {
            Rule? rule = rules.Find(r => r.id == ruleId);

            if (rule is not null)
            {
                result.RuleId = ruleId;
                // ToHashSet removes duplicate property names and detaches the result from the
                // rule's list.
                result.CollectedDeviceProperties = rule.collectedDeviceProperties?.ToHashSet() ?? new();
            }
        }

        return result;
    }

    /// <summary>
    /// Only active compliance rules are returned; a suspended compliance rule is left out.
    /// </summary>
    public List<int> GetComplianceRuleIds()
    {
        List<int> compliantRuleIds = null;
        lock (rules)
        {
            compliantRuleIds = rules.FindAll(r => r.type == RuleType.compliance && r.isActive).Select(r => r.id).ToList();
        }
        return compliantRuleIds;
    }

    /// <summary>
    /// Keyed by rule id; each entry serializes the rule's current transition state while the lock
    /// is held.
    /// </summary>
    public Dictionary<int, RuleState> GetAllRuleStates()
    {
        Dictionary<int, RuleState> results = new();
        lock (rules)
        {
            foreach (Rule rule in rules)
            {
                RuleState ruleState = BuildRuleState(rule);
                results[rule.id] = ruleState;
            }
        }
        return results;
    }

    /// <summary>
    /// Null when no rule has this id.
    /// </summary>
    public RuleState? GetRuleState(int ruleId)
    {
        RuleState? results = null;
        lock (rules)
        {
            Rule? rule = rules.Find(r => r.id == ruleId);
            if (rule != null)
            {
                results = BuildRuleState(rule);
            }
        }
        return results;
    }

    /// <summary>
    /// Captures what SetRuleState can restore: the transition state as JSON text written with the
    /// shared options, plus the active flag and last-fired time. Both callers hold the lock while
    /// it reads the rule.
    /// </summary>
    private RuleState BuildRuleState(Rule rule)
    {
        RuleState ruleState = new();
        RuleTransitionState ruleTransitionState = new();

        // rule transition state
        rule.GetTransitionState(ruleTransitionState);
        ruleState.ruleTransitionState = JsonSerializer.Serialize(ruleTransitionState, JsonSerializerOptions);

        ruleState.isActive = rule.isActive;
        ruleState.lastFired = rule.lastFired;
        return ruleState;
    }

    /// <summary>
    /// Returns a default RuleInfo with no id, name or type set when the rule is unknown.
    /// </summary>
    public RuleInfo GetRuleInfo(int ruleId)
    {
        RuleInfo ruleInfo = new();

        lock (rules)
        {
            Rule? rule = rules.Find(r => r.id == ruleId);

            if (rule != null)
            {
                ruleInfo.id = ruleId;
                ruleInfo.name = rule.name;
                ruleInfo.type = rule.type;
            }
        }

        return ruleInfo;
    }

    /// <summary>
    /// Restores state produced by BuildRuleState, and does nothing for an unknown id. A null
    /// transition string keeps the rule's current transition state. The active flag and last-fired
    /// time are applied even when the transition JSON fails to parse.
    /// </summary>
    public void SetRuleState(int ruleId, RuleState ruleState)
    {
        lock (rules)
        {
            Rule? rule = rules.Find(r => r.id == ruleId);
            if (rule != null)
            {
                if (ruleState.ruleTransitionState != null)
                {
                    try
                    {
                        // Uses the same options as serialization, so field-based state and name
                        // casing round-trip.
                        RuleTransitionState transitionState = JsonSerializer.Deserialize<RuleTransitionState>(
                            ruleState.ruleTransitionState, JsonSerializerOptions);

                        rule.SetTransitionState(transitionState);
                    }
                    catch (Exception)
                    {
                        // something wrong with the rule state. just ignore it and start fresh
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
    /// Contains is called on ruleIds once per loaded rule, so a lazily built sequence is enumerated
    /// repeatedly. Ids that are not loaded are ignored.
    /// </summary>
    public void DeleteRules(IEnumerable<int> ruleIds)
    {
        lock (rules)
        {
            rules.RemoveAll(r => ruleIds.Contains(r.id));
        }
    }

    /// <summary>
    /// Finds the rules linked to the group through Query, removes them, and returns how many were
    /// removed. Query takes and releases the lock on its own, so the removal is a separate locked
    /// step on the ids it found.
    /// </summary>
    public async ValueTask<int> DeleteRulesUnderGroupId(int groupId, bool deleteChildren, ICacheManager cacheManager)
    {
        RuleQuery ruleQuery = new();
        ruleQuery.AddGroupId(groupId);

        // deleteChildren only switches searchUpGroupHierarchy off; otherwise RuleQuery's default
        // value is what TestGroups receives.
        if (deleteChildren)
        {
            ruleQuery.searchUpGroupHierarchy = false;
        }

        List<RuleQueryResult> result = await Query(ruleQuery, cacheManager);

        List<int> affectedRuleIds = result.Select(a => a.ruleId).ToList();
        int removedRulesCount = 0;
        lock (rules)
        {
            removedRulesCount = rules.RemoveAll(r => affectedRuleIds.Contains(r.id));
        }

        return removedRulesCount;
    }

    /// <summary>
    /// Selects rules in two phases under the lock. First come the match stages (all, rule ids,
    /// device ids, group ids, type ids), each running only while no earlier stage has matched. Then
    /// the filter lists can reset a match back to -1, the no-match marker. Matches come back in
    /// list order with the type and group that caused them when known, and an optional permission
    /// pass then grades or hides them.
    /// </summary>
    public virtual async ValueTask<List<RuleQueryResult>> Query(
        RuleQuery ruleQuery,
        ICacheManager cacheManager,
        IRulePermissionChecker? permissionChecker = null)
    {
        List<RuleQueryResult> foundRules = new();
        // Keeps the matched Rule objects alongside the results so that permissions can be checked
        // after the lock is released.
        List<Rule> foundRulesCone = new();

        lock (rules)
        {
            foreach (Rule rule in rules)
            {
                int foundRuleId = -1;
                int? typeId = null;
                int? typeGroupId = null;

                if (ruleQuery.GetAll())
                {
                    foundRuleId = rule.id;
                }

                if (foundRuleId == -1 && ruleQuery.ruleIds != null)
                {
                    if (ruleQuery.ruleIds.Contains(rule.id))
                    {
                        foundRuleId = rule.id;
                    }
                }

                if (foundRuleId == -1 && ruleQuery.deviceIds != null)
                {
                    // With expansion, each queried device is tested against the rule's condition
                    // and action devices and their type/group maps, and the first hit records the
                    // matched type and group. Without expansion, ContainsAnyDevice is used on both
                    // entity sets and no type or group is recorded.
                    if (ruleQuery.expandDeviceTypeAndGroup)
                    {
                        foreach (int deviceId in ruleQuery.deviceIds)
                        {
                            if (cacheManager.GetTypeGroupTreeLookup().TestDevice(
                                    deviceId,
                                    rule.relevantConditionEntities.deviceIds,
                                    rule.relevantConditionEntities.deviceTypeIdToGroupIds,
                                    rule.relevantActionEntities.deviceIds,
                                    rule.relevantActionEntities.deviceTypeIdToGroupIds,
                                    cacheManager,
                                    out int? matchedTypeId,
                                    out int? matchedGroupId))
                            {
                                foundRuleId = rule.id;
                                typeId = matchedTypeId;
                                typeGroupId = matchedGroupId;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (rule.relevantConditionEntities.ContainsAnyDevice(ruleQuery.deviceIds)
                            || rule.relevantActionEntities.ContainsAnyDevice(ruleQuery.deviceIds))
                        {
                            foundRuleId = rule.id;
                        }
                    }
                }

                // group id filter
                // in rule query, group id is in action expressions; type and device id are in condition expressions
                if (foundRuleId == -1 && ruleQuery.groupIds != null)
                {
                    // TestGroups returns the matching group id or null. A null still matches when
                    // the action blocks use one of the group ids directly, but then no group id is
                    // reported.
                    int? matchedGroupId =
                        cacheManager.GetTypeGroupTreeLookup()
                                    .TestGroups(
                                        ruleQuery.groupIds,
                                        rule.relevantConditionEntities.deviceTypeIdToGroupIds,
                                        rule.relevantActionEntities.deviceTypeIdToGroupIds,
                                        ruleQuery.searchUpGroupHierarchy);

                    if (matchedGroupId.HasValue)
                    {
                        foundRuleId = rule.id;
                        typeGroupId = matchedGroupId;
                    }
                    else if (rule.AreGroupIdsUsedInActionBlock(ruleQuery.groupIds))
                    {
                        foundRuleId = rule.id;
                    }
                }

                // type id filter
                if (foundRuleId == -1 && ruleQuery.typeIds != null)
                {
                    if (cacheManager.GetTypeGroupTreeLookup().TestTypes(
                            ruleQuery.typeIds,
                            rule.relevantConditionEntities.deviceTypeIdToGroupIds,
                            rule.relevantActionEntities.deviceTypeIdToGroupIds,
                            ruleQuery.searchUpTypeHierarchy))
                    {
                        foundRuleId = rule.id;
                        // Reports the first queried type id, which need not be the type that
                        // actually matched.
                        typeId = ruleQuery.typeIds[0];
                    }
                }

                // check property usage
                if (!ruleQuery.propertyIds.IsNullOrEmpty())
                {
                    foreach (string propertyId in ruleQuery.propertyIds!)
                    {
                        if (rule.UsesProperty(propertyId))
                        {
                            foundRuleId = rule.id;
                            break;
                        }
                    }
                }

                // if we have a match, check the filter conditions
                if (foundRuleId != -1 && ruleQuery.filterRuleIds != null && !ruleQuery.filterRuleIds.Contains(foundRuleId))
                {
                    foundRuleId = -1;
                }

                if (foundRuleId != -1 && ruleQuery.filterDeviceIds != null)
                {
                    // Uses ContainsAnyDevice on both entity sets, so the expandDeviceTypeAndGroup
                    // option plays no part in the device filter.
                    if (!rule.relevantActionEntities.ContainsAnyDevice(ruleQuery.filterDeviceIds) &&
                        !rule.relevantConditionEntities.ContainsAnyDevice(ruleQuery.filterDeviceIds))
                    {
                        foundRuleId = -1;
                    }
                }

                if (foundRuleId != -1 && ruleQuery.filterGroupIds != null)
                {
                    int? matchedGroupId = cacheManager.GetTypeGroupTreeLookup().TestGroups(
                        ruleQuery.filterGroupIds,
                        rule.relevantConditionEntities.deviceTypeIdToGroupIds,
                        rule.relevantActionEntities.deviceTypeIdToGroupIds,
                        searchUpGroupHierarchy: true);

                    // assume if nothing in the rule's relevant entities is a group (e.g. goto another rule),
                    // then this has an indeterminate relationship to groups in general and will therefore be shown.
                    // If we were to have the device listed in the filter specify an actual group in the action block
                    // (HavingRuleWithWhereDeviceListedWithGroupInActionBlock and SearchAndResolveRuleActionAndConditionEntities)
                    // then GetTypeGroupTreeLookup().TestGroups will return non-null.
                    if (matchedGroupId == null && ruleQuery.searchRulesWithoutGroups &&
                        cacheManager.GetTypeGroupTreeLookup().HasAnyGroups(rule.relevantConditionEntities.deviceTypeIdToGroupIds) == false)
                    {
                        // Do not filter out rules without group membership
                    }
                    else if (matchedGroupId == null)
                    {
                        foundRuleId = -1;
                    }
                }

                // Unlike the typeIds stage, this test always passes includeChildTypes: true rather
                // than the query's searchUpTypeHierarchy.
                if (foundRuleId != -1 && ruleQuery.filterTypeIds != null)
                {
                    if (!cacheManager.GetTypeGroupTreeLookup().TestTypes(
                            ruleQuery.filterTypeIds,
                            rule.relevantConditionEntities.deviceTypeIdToGroupIds,
                            rule.relevantActionEntities.deviceTypeIdToGroupIds,
                            includeChildTypes: true))
                    {
                        foundRuleId = -1;
                    }
                }

                // test passed?
                if (foundRuleId != -1)
                {
                    foundRulesCone.Add(rule);

                    foundRules.Add(new RuleQueryResult(foundRuleId, typeId, typeGroupId, rule.isActive));
                }
            }
        }

        // Without a checker, every match is returned and isAllowed keeps its default.
        if (permissionChecker != null)
        {
            IReadOnlyDictionary<int, ActionAllowance> allowance = await CheckRulePermissions(foundRulesCone, permissionChecker);
            bool foundNotAccessible = false;
            foreach (RuleQueryResult ruleQueryResult in foundRules)
            {
                // The dictionary has an entry for each found rule, so this lookup cannot miss. A
                // NotAllowed rule stays listed with isAllowed false, while a NotAccessible rule is
                // dropped below.
                ActionAllowance actionAllowance = allowance[ruleQueryResult.ruleId];
                if (actionAllowance == ActionAllowance.NotAccessible)
                {
                    foundNotAccessible = true;
                }

                ruleQueryResult.isAllowed = actionAllowance == ActionAllowance.Allowed;
            }

            if (foundNotAccessible)
            {
                // The list is rebuilt only when something must be hidden; otherwise the original
                // list is returned.
                foundRules = foundRules.Where(r => allowance[r.ruleId] != ActionAllowance.NotAccessible).ToList();
            }
        }

        return foundRules;
    }

    /// <summary>
    /// Returns the type ids keyed in the rule's condition entities, or an empty list for an unknown
    /// id. Action entities are not included.
    /// </summary>
    public List<int> GetDeviceTypeIdsByRuleId(int ruleId)
    {
        List<int> result = new();

        lock (rules)
        {
            foreach (Rule rule in rules.Where(r => r.id == ruleId).ToList())
            {
                foreach ((var key, List<int> value) in rule.relevantConditionEntities.deviceTypeIdToGroupIds)
                {
                    result.Add(key);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the devices tied to the given compliance rules minus complianceDeviceIds. The other
    /// active compliance rules are gathered into otherRuleDeviceIds and
    /// otherDeviceTypeIdToGroupIds, and PopulateAffectedDeviceIds fills complianceDeviceIds from
    /// each of those rules' condition entities.
    /// </summary>
    public HashSet<int> GetDeviceIdsExclusivelyAssociatedWithComplianceRules(IEnumerable<int> ruleIds, ICacheManager cacheManager)
    {
        Stopwatch sw = Stopwatch.StartNew();

        HashSet<int> complianceDeviceIds = new();

        HashSet<int> otherRuleDeviceIds = new();
        Dictionary<int, List<int>> otherDeviceTypeIdToGroupIds = new();

        // Devices reachable from the requested rules' condition entities. The devices collected
        // below into complianceDeviceIds are subtracted from this set.
        HashSet<int> deviceIdsAssociatedWithComplianceRules = GetAssociatedDeviceIdsForComplianceRules(ruleIds, cacheManager);

        lock (rules)
        {
            // Selects active compliance rules outside the requested set; ToList snapshots them
            // before iteration.
            foreach (Rule rule in rules.Where(r => r.type == RuleType.compliance && !ruleIds.Contains(r.id) && r.isActive).ToList())
            {
                otherRuleDeviceIds.UnionWith(rule.relevantConditionEntities.deviceIds);
                MergeTwoDeviceTypeInGroups(rule.relevantConditionEntities.deviceTypeIdToGroupIds, otherDeviceTypeIdToGroupIds);
                RuleEvalHelper.PopulateAffectedDeviceIds(cacheManager, complianceDeviceIds, rule.relevantConditionEntities);
            }

            RuleEvalHelper.PopulateAffectedDeviceIds(cacheManager, complianceDeviceIds, new RelevantEntities());
        }

        deviceIdsAssociatedWithComplianceRules.ExceptWith(complianceDeviceIds);

        sw.Stop();
        Log.Debug("GetDeviceIdsToResetComplianceStatus takes {SwElapsedMilliseconds}", sw.ElapsedMilliseconds);
        return deviceIdsAssociatedWithComplianceRules;
    }

    /// <summary>
    /// Collects devices for the given ids regardless of rule type or active flag. Ids of rules that
    /// are not loaded contribute nothing.
    /// </summary>
    private HashSet<int> GetAssociatedDeviceIdsForComplianceRules(IEnumerable<int> ruleIds, ICacheManager cacheManager)
    {
        Stopwatch sw = Stopwatch.StartNew();
        HashSet<int> complianceDeviceIds = new();

        lock (rules)
        {
            foreach (Rule rule in rules.Where(r => ruleIds.Contains(r.id)))
            {
                RuleEvalHelper.PopulateAffectedDeviceIds(cacheManager, complianceDeviceIds, rule.relevantConditionEntities);
            }
        }

        sw.Stop();
        Log.Debug("GetAssociatedDeviceIdsForComplianceRule takes {SwElapsedMilliseconds}", sw.ElapsedMilliseconds);
        return complianceDeviceIds;
    }

    /// <summary>
    /// Sets actualDeviceIds on every action of the result, replacing any previous set. For
    /// device-found or enrolled events that carry devices, an action gets all event devices if any
    /// event device type is keyed in its relevant entities, and none otherwise. For other events,
    /// each action's relevant entities are resolved through the cache. Example: OnDeviceEnrolled
    /// with devices [7, 8] and types [3]: an action keying type 3 gets {7, 8}, and one without it
    /// gets an empty set.
    /// </summary>
    private void ComputeActualDeviceIds(RuleEvalResult ruleEvalResult, RuleFilters ruleFilters, ICacheManager cacheManager)
    {
        if ((ruleFilters.eventId == "OnDeviceFound" || ruleFilters.eventId == "OnDeviceEnrolled") && ruleFilters.deviceIds.Count > 0)
        {
            foreach (ResultAction action in ruleEvalResult.actions)
            {
                action.actualDeviceIds = new HashSet<int>();

                if (CheckEnrollmentRuleDevices(ruleFilters.deviceTypeId, action))
                {
                    action.actualDeviceIds.UnionWith(ruleFilters.deviceIds);
                }
            }
        }
        else
        {
            foreach (ResultAction action in ruleEvalResult.actions)
            {
                action.actualDeviceIds = new HashSet<int>();

                RuleEvalHelper.PopulateAffectedDeviceIds(cacheManager, action.actualDeviceIds, action.relevantEntities);
            }
        }
    }

    /// <summary>
    /// Only results with at least one action count as firing, and the timestamp is recorded in UTC.
    /// </summary>
    private void UpdateLastFired(RuleEvalResult ruleEvalResult)
    {
        if (ruleEvalResult.actions.Count > 0)
        {
            lock (rules)
            {
                Rule? rule = rules.Where(r => r.id == ruleEvalResult.ruleId).FirstOrDefault();
                if (rule != null)
                {
                    rule.lastFired = DateTimeOffset.UtcNow;
                }
            }
        }
    }

    /// <summary>
    /// True when any of the event's device types is a key in the action's type-to-group map. The
    /// group lists are not consulted, and an empty type list yields false.
    /// </summary>
    private bool CheckEnrollmentRuleDevices(List<int> deviceTypeIDs, ResultAction action)
    {
        bool matched = false;

        foreach (int deviceTypeId in deviceTypeIDs)
        {
            if (action.relevantEntities.deviceTypeIdToGroupIds.ContainsKey(deviceTypeId))
            {
                matched = true;
                break;
            }
        }

        return matched;
    }

    /// <summary>
    /// Combines per-action permissions into one ActionAllowance per rule, after preloading the
    /// checker once for all entities the rules touch. All Allowed gives Allowed, and all
    /// NotAccessible gives NotAccessible. Any NotAllowed, or a mix of Allowed and NotAccessible,
    /// gives NotAllowed, and a rule with no action blocks counts as Allowed. Example: actions
    /// [NotAccessible, Allowed] start at NotAccessible; the Allowed case then turns this into
    /// NotAllowed and iteration stops.
    /// </summary>
    private static async ValueTask<IReadOnlyDictionary<int, ActionAllowance>> CheckRulePermissions(
        IReadOnlyCollection<Rule> foundRules,
        IRulePermissionChecker permissionChecker)
    {
        // ReSharper disable PossibleMultipleEnumeration

        HashSet<int> allRuleDeviceIds = new();
        HashSet<int> allRuleGroupIds = new();
        HashSet<int> allRuleTypeIds = new();

        foreach (Rule rule in foundRules)
        {
            // Only action-block and each-block entities feed the preload; condition entities are
            // not passed to the checker.
            List<RelevantEntities> relevantEntitiesToAnalyse = new();

            if (rule.relevantActionEntities != null)
            {
                relevantEntitiesToAnalyse.Add(rule.relevantActionEntities);
            }

            if (rule.eachBlock?.relevantEntities != null)
            {
                relevantEntitiesToAnalyse.Add(rule.eachBlock.relevantEntities);
            }

            foreach (RelevantEntities relevantEntities in relevantEntitiesToAnalyse)
            {
                foreach (int deviceId in relevantEntities.deviceIds)
                {
                    allRuleDeviceIds.Add(deviceId);
                }

                foreach ((int typeId, List<int>? groups) in relevantEntities.deviceTypeIdToGroupIds)
                {
                    allRuleTypeIds.Add(typeId);

                    if (groups != null)
                    {
                        foreach (int groupId in groups)
                        {
                            allRuleGroupIds.Add(groupId);
                        }
                    }
                }
            }
        }

        // Loading once lets the loop below check every action block with no further awaits.
        IActionChecker actionChecker = await permissionChecker.PreLoadActionChecker(allRuleDeviceIds, allRuleGroupIds, allRuleTypeIds);

        Dictionary<int, ActionAllowance> result = new();
        foreach (Rule rule in foundRules)
        {
            ActionAllowance? foundRuleActionAllowance = null;
            foreach ((string actionName, RelevantEntities relevantEntities, IReadOnlyDictionary<string, ActionInput> inputs) in EnumerateActionBlocks(rule))
            {
                try
                {
                    ActionAllowance actionAllowance = actionChecker.IsActionAllowed(
                        actionName,
                        relevantEntities.deviceIds,
                        relevantEntities.deviceTypeIdToGroupIds,
                        inputs);

                    // The first action seeds the combined value, and the switch then merges it
                    // with each later one.
                    foundRuleActionAllowance ??= actionAllowance;

                    switch (actionAllowance)
                    {
                        case ActionAllowance.Allowed:
                            // Skip log and notification has NotAccessible and has allowed
                            foundRuleActionAllowance = foundRuleActionAllowance == ActionAllowance.NotAccessible ? ActionAllowance.NotAllowed : foundRuleActionAllowance;
                            break;
                        case ActionAllowance.NotAllowed:
                            foundRuleActionAllowance = ActionAllowance.NotAllowed;
                            break;
                        case ActionAllowance.NotAccessible:
                            foundRuleActionAllowance = foundRuleActionAllowance == ActionAllowance.Allowed ? ActionAllowance.NotAllowed : foundRuleActionAllowance;
                            break;
                        default:
                            // The thrown exception is caught by the handler below, like any other
                            // checker failure.
                            throw new ArgumentOutOfRangeException(nameof(actionAllowance), actionAllowance, null);
                    }
                }
                catch (Exception e)
                {
                    // A failing check overwrites the combined value with NotAccessible, so Query
                    // hides the rule unless a later Allowed action turns it into NotAllowed.
                    Log.Error(e, "Failed to check permission for rule Id={FoundRuleId} Name={FoundRuleName}, rule will be hidden", rule.id, rule.name);
                    foundRuleActionAllowance = ActionAllowance.NotAccessible;
                }

                if (foundRuleActionAllowance == ActionAllowance.NotAllowed)
                {
                    // if rule is not allowed, stop iterating through action block, and skip the rest of the rule
                    break;
                }
            }

            result.Add(rule.id, foundRuleActionAllowance ?? ActionAllowance.Allowed);
        }

        // ReSharper restore PossibleMultipleEnumeration
        return result;
    }

    /// <summary>
    /// Yields the top-level action blocks, then the then-block actions of every condition, then
    /// those of the each block's nested rule. Nested actions are paired with the each block's
    /// relevant entities instead of their own, and are skipped entirely when the each block has no
    /// relevant entities. The iterator is lazy, so a break in CheckRulePermissions stops
    /// enumeration early.
    /// </summary>
    private static IEnumerable<(string actionName, RelevantEntities relevantEntities, IReadOnlyDictionary<string, ActionInput> inputs)> EnumerateActionBlocks(Rule rule)
    {
        if (rule.actionBlocks?.Count > 0)
        {
            foreach (ActionBlock actionBlock in rule.actionBlocks)
            {
                yield return (actionBlock.actionName, actionBlock.relevantEntities, actionBlock.inputs);
            }
        }

        if (rule.conditions != null && rule.conditions.Count > 0)
        {
            IEnumerable<ActionBlock> actionBlocks = rule.conditions
                                                        .SelectMany(conditionBlock => conditionBlock.thenBlock?.actionBlocks ?? Array.Empty<ActionBlock>());

            foreach (ActionBlock actionBlock in actionBlocks)
            {
                yield return (actionBlock.actionName, actionBlock.relevantEntities, actionBlock.inputs);
            }
        }

        if (rule.eachBlock?.relevantEntities != null)
        {
            if (rule.eachBlock?.ruleBlock != null)
            {
                Rule iaRule = rule.eachBlock.ruleBlock;

                if (iaRule.actionBlocks?.Count > 0)
                {
                    foreach (ActionBlock actionBlock in iaRule.actionBlocks)
                    {
                        yield return (actionBlock.actionName, rule.eachBlock.relevantEntities, actionBlock.inputs);
                    }
                }

                if (iaRule.conditions != null && iaRule.conditions.Count > 0)
                {
                    IEnumerable<ActionBlock> actionBlocks = iaRule.conditions
                                                                  .SelectMany(conditionBlock => conditionBlock.thenBlock?.actionBlocks ?? Array.Empty<ActionBlock>());

                    foreach (ActionBlock actionBlock in actionBlocks)
                    {
                        yield return (actionBlock.actionName, rule.eachBlock.relevantEntities, actionBlock.inputs);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unions each source type's group list into the destination. New keys get a copy, so later
    /// merges do not alter the source list. Example: dst {5:[1,2]} merged with src {5:[2,3], 7:[4]}
    /// becomes {5:[1,2,3], 7:[4]}.
    /// </summary>
    private void MergeTwoDeviceTypeInGroups(Dictionary<int, List<int>> src, Dictionary<int, List<int>> dst)
    {
        foreach ((int key, List<int> value) in src)
        {
            if (dst.ContainsKey(key))
            {
                dst[key] = dst[key].Union(value).ToList();
            }
            else
            {
                dst[key] = new List<int>(value);
            }
        }
    }

    public void EnableRuleEngine()
    {
        Log.Information("Enabling Rules engine");
        disableRuleEngine = false;
    }

    public void DisableRuleEngine()
    {
        Log.Information("Disabling Rules engine");
        disableRuleEngine = true;
    }

    /// <summary>
    /// Uses the same rule selection as RunRules but without evaluation. The narrowed device list is
    /// discarded, inactive rules are included, and the disable flag is not checked.
    /// </summary>
    public List<RuleDebugInfo> GetRuleInfos(RuleFilters ruleFilters, ICacheManager cacheManager)
    {
        lock (rules)
        {
            List<RuleDebugInfo> debugInfos = new(rules.Count);
            foreach (Rule rule in rules)
            {
                if (CheckFilter(rule, ruleFilters, cacheManager, out List<int> filteredDeviceIds))
                {
                    RuleDebugInfo info = BuildRuleInfo(rule);
                    debugInfos.Add(info);
                }
            }

            return debugInfos;
        }
    }

    public List<RuleDebugInfo> GetRuleInfos()
    {
        List<RuleDebugInfo> debugInfos = new List<RuleDebugInfo>();
        lock (rules)
        {
            foreach (var rule in rules)
            {
                RuleDebugInfo info = BuildRuleInfo(rule);
                debugInfos.Add(info);
            }
        }

        return debugInfos;
    }

    public RuleDebugInfo? GetRuleDebugInfo(int ruleId)
    {
        lock (rules)
        {
            Rule rule = rules.Where(r => r.id == ruleId).FirstOrDefault();
            if (rule == null)
            {
                return null;
            }

            return BuildRuleInfo(rule);
        }
    }

    private RuleDebugInfo BuildRuleInfo(Rule rule)
    {
        return new RuleDebugInfo
        {
            id = rule.id,
            isActive = rule.isActive,
            ruleStr = rule.ToString(0),
            eventId = rule.eventId,
            relevantConditionEntities = rule.relevantConditionEntities.ToString(),
            relevantActionEntities = rule.relevantActionEntities.ToString(),
        };
    }

    /// <summary>
    /// Builds a text dump with &lt;BR&gt; breaks: the rule count, then for each rule its flags,
    /// event, relevant entities, rule text and transition state JSON.
    /// </summary>
    public string DumpFullState()
    {
        StringBuilder sb = new();
        if (includeDebugInfo)
        {
            sb.AppendLine("Engine in debug mode.<BR>");
        }

        lock (rules)
        {
            sb.AppendLine($"{rules.Count} rules<BR>");
            foreach (Rule rule in rules)
            {
                string eventDeviceTypeStr = "";
                if (rule.eventDeviceTypeIds.Count > 0)
                {
                    eventDeviceTypeStr = "deviceTypeIds: " + rule.eventDeviceTypeIds.NullFriendlyToString();
                }

                sb.AppendLine($"<BR> ruleId:{rule.id} active:{rule.isActive} debug:{rule.includeDebugInfo} lastFired:{rule.lastFired}" +
                              $" event:{rule.eventId} {eventDeviceTypeStr}" +
                              $" relevant conditions:{rule.relevantConditionEntities.ToString()}" +
                              $" relevant actions:{rule.relevantActionEntities.ToString()}<BR>");

                sb.AppendLine($"  {rule.ToString(0)}<BR>");

                RuleTransitionState ruleTransitionState = new();

                // rule transition state
                rule.GetTransitionState(ruleTransitionState);
                sb.AppendLine(JsonSerializer.Serialize(ruleTransitionState));

                sb.AppendLine($"<BR>");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Runs two passes. A rule is removed by the first if its conditions contain the device, and
    /// otherwise by the second if its actions do, so each removed rule is counted once.
    /// </summary>
    public int DeleteRuleByDeviceId(int deviceId)
    {
        int removedCount = 0;
        lock (rules)
        {
            removedCount += rules.RemoveAll(r => r.relevantConditionEntities.ContainsDevice(deviceId));
            removedCount += rules.RemoveAll(r => r.relevantActionEntities.ContainsDevice(deviceId));
        }
        return removedCount;
    }

    /// <summary>
    /// The id must be loaded; for an unknown id, the null-forgiving dereference throws a
    /// NullReferenceException inside the lock.
    /// </summary>
    public void SetRuleActive(int ruleId, bool isActive)
    {
        lock (rules)
        {
            Rule? rule = rules.Find(r => r.id == ruleId);
            rule!.isActive = isActive;
        }
    }

    /// <summary>
    /// A null id sets the engine-wide flag and always returns true. Otherwise the method sets the
    /// rule's own flag, or returns false for an unknown id.
    /// </summary>
    public bool SetRuleDebugInfo(int? ruleId, bool isDebug)
    {
        if (ruleId == null)
        {
            includeDebugInfo = isDebug;
            return true;
        }

        lock (rules)
        {
            Rule? rule = rules.Find(r => r.id == ruleId);
            if (rule == null)
            {
                return false;
            }

            rule.includeDebugInfo = isDebug;
            return true;
        }
    }

    public static List<string> ActionInputsWithGroupIds = new List<string> { "GroupID", "SourceGroupsIDs" };
}
