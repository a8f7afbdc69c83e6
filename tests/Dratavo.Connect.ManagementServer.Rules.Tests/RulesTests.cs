using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Rules.Tests;

public class RulesTests
{
    private const string StateChanged = "OnStateChange";

    /// <summary>
    /// Each action starts with empty entities, so its targets come from the rule.
    /// </summary>
    private static ActionBlock Action(string name) => new() { actionName = name, relevantEntities = new RelevantEntities() };

    /// <summary>
    /// IF temp > 40 THEN Cool ELSE Report, for every device of type 10 (and its subtypes).
    /// </summary>
    private static RuleConditional OverheatRule(params IExpression[] conditions)
    {
        // With no conditions given, the rule uses the single condition temp > 40.
        var rule = new RuleConditional
        {
            id = 1,
            name = "overheat",
            isActive = true,
            type = RuleType.IndividualAutomation,
            eventId = StateChanged,
            relevantEntities = new RelevantEntities(),
            conditionJoiner = "AND",
            expressions = conditions.Length > 0 ? conditions.ToList() : [new CompareDevicePropToConstantExpression("temp", ">", "40", "int")],
            thenActionBlocks = [Action("Cool")],
            elseActionBlocks = [Action("Report")],
        };
        // Type 10 also covers devices of type 11, as the first test relies on.
        rule.relevantEntities.AddTypes([10]);
        return rule;
    }

    /// <summary>
    /// Runs the rules for the state-change event, limited to the given devices.
    /// </summary>
    private static List<RuleEvalResult> Run(RuleEngine engine, ICacheManager cache, params int[] deviceIds)
        => engine.RunRules(new RuleFilters { eventId = StateChanged, deviceIds = deviceIds.ToList() }, cache);

    [Fact]
    public void A_conditional_rule_gives_then_actions_to_matching_devices_and_else_actions_to_the_others()
    {
        var cache = TestCache.Create();
        var hot = TestCache.AddDevice(cache, 11, "printer-1", new() { ["temp"] = "42" });
        var cool = TestCache.AddDevice(cache, 11, "printer-2", new() { ["temp"] = "30" });
        var engine = new RuleEngine();
        engine.AddRule(OverheatRule());

        // One result comes back per rule, not per device; its actions split the devices between
        // then and else.
        var result = Assert.Single(Run(engine, cache, hot, cool));

        Assert.Equal(1, result.ruleId);
        Assert.Equal([hot], result.actions.Single(a => a.actionName == "Cool").actualDeviceIds);
        Assert.Equal([cool], result.actions.Single(a => a.actionName == "Report").actualDeviceIds);
        Assert.NotNull(engine.GetRuleInfo(1).lastFired);
    }

    [Fact]
    public void A_transition_rule_fires_once_until_its_condition_turns_false()
    {
        var cache = TestCache.Create();
        var device = TestCache.AddDevice(cache, 10, "printer-1", new() { ["temp"] = "42" });
        var rule = OverheatRule();
        rule.isTransitionRule = true;
        var engine = new RuleEngine();
        engine.AddRule(rule);
        // An empty string means the run fired no action at all, not even the else action.
        string Fired() => string.Join(",", Run(engine, cache, device).Single().actions.Select(a => a.actionName));

        Assert.Equal("Cool", Fired());
        // While the condition stays true, a transition rule fires nothing more.
        Assert.Equal("", Fired());
        cache.GetCacheManagerDevice().UpdateDeviceState(device, new() { ["temp"] = "30" });
        // Falling back to false fires neither Cool nor the else action Report.
        Assert.Equal("", Fired());
        cache.GetCacheManagerDevice().UpdateDeviceState(device, new() { ["temp"] = "45" });
        Assert.Equal("Cool", Fired());

        // The per-device state survives a restart through the saved rule state.
        var reloaded = OverheatRule();
        reloaded.isTransitionRule = true;
        var restarted = new RuleEngine();
        restarted.AddRule(reloaded);
        // The state is copied before the restarted engine runs. Without it, the device at 45 would
        // fire Cool again.
        restarted.SetRuleState(1, engine.GetRuleState(1));
        Assert.Empty(Run(restarted, cache, device).Single().actions);
    }

    [Fact]
    public void Conditions_join_with_AND_or_OR_and_an_unknown_property_stops_the_rule()
    {
        var cache = TestCache.Create();
        var device = TestCache.AddDevice(cache, 10, "printer-1", new() { ["temp"] = "42", ["mode"] = "idle" });
        var hot = new CompareDevicePropToConstantExpression("temp", ">", "40", "int");
        var busy = new CompareDevicePropToConstantExpression("mode", "==", "busy", "string");
        string Fired(RuleConditional rule)
        {
            var engine = new RuleEngine();
            engine.AddRule(rule);
            return string.Join(",", Run(engine, cache, device).Single().actions.Select(a => a.actionName));
        }

        // Under AND, temp > 40 holds but mode is not busy, so Report runs.
        Assert.Equal("Report", Fired(OverheatRule(hot, busy)));
        var either = OverheatRule(hot, busy);
        either.conditionJoiner = "OR";
        Assert.Equal("Cool", Fired(either));
        // The unknown property makes the condition an error, so neither then nor else fires, even
        // though temp > 40 holds.
        Assert.Equal("", Fired(OverheatRule(new CompareDevicePropToConstantExpression("missing", "==", "1", "int"), hot)));
    }

    [Theory]
    [InlineData("int", ">", "42", "40", ExpressionEvalResultEnum.TRUE)]
    [InlineData("int", "<=", "42", "40", ExpressionEvalResultEnum.FALSE)]
    [InlineData("bool", "==", "true", "False", ExpressionEvalResultEnum.FALSE)]
    [InlineData("string", "contains", "HP LaserJet", "Laser", ExpressionEvalResultEnum.TRUE)]
    [InlineData("string", "regex", "ABC-123", "^[A-Z]+-\\d+$", ExpressionEvalResultEnum.TRUE)]
    [InlineData("string", "notstartswith", "HP LaserJet", "HP", ExpressionEvalResultEnum.FALSE)]
    [InlineData("time", "<", "2000-01-01T00:00:00Z", "now-1D", ExpressionEvalResultEnum.TRUE)]
    [InlineData("time", ">", "2000-01-01T00:00:00Z", "now+1Y", ExpressionEvalResultEnum.FALSE)]
    [InlineData("time", "<", "2000-01-01T00:00:00Z", "now-1X", ExpressionEvalResultEnum.ERROR)]
    [InlineData("int", ">", "forty", "40", ExpressionEvalResultEnum.ERROR)]
    [InlineData("int", "~", "1", "1", ExpressionEvalResultEnum.ERROR)]
    [InlineData("color", "==", "red", "red", ExpressionEvalResultEnum.ERROR)]
    public void Comparisons_follow_the_data_type(string dataType, string comparison, string left, string right, ExpressionEvalResultEnum expected)
    {
        // The device value is the left operand and the constant the right. "now-1D" is a time
        // relative to now, and an unknown unit, operator, data type or a non-numeric int gives
        // ERROR.
        Assert.Equal(expected, Evaluator.DoEval(comparison, dataType, left, right, out _));
    }

    [Fact]
    public void An_invalid_regex_pattern_gives_error()
    {
        // A pattern that does not compile gives ERROR and an error text.
        Assert.Equal(ExpressionEvalResultEnum.ERROR, Evaluator.DoEval("regex", "string", "ABC-123", "[A-Z", out var error));
        Assert.NotNull(error);
    }

    [Fact]
    public void Only_active_rules_of_the_event_run_while_the_engine_is_enabled()
    {
        var cache = TestCache.Create();
        var device = TestCache.AddDevice(cache, 10, "printer-1", new() { ["temp"] = "42" });
        var engine = new RuleEngine();
        engine.AddRule(OverheatRule());

        Assert.Empty(engine.RunRules(new RuleFilters { eventId = "OnOtherEvent", deviceIds = [device] }, cache));
        // The event "*" matches rules of any event.
        Assert.Single(engine.RunRules(new RuleFilters { eventId = "*", deviceIds = [device] }, cache));
        engine.SetRuleActive(1, false);
        // An inactive rule yields no result at all, not a result with no actions.
        Assert.Empty(Run(engine, cache, device));
        engine.SetRuleActive(1, true);
        engine.DisableRuleEngine();
        // A disabled engine also yields an empty list.
        Assert.Empty(Run(engine, cache, device));
        engine.EnableRuleEngine();
        Assert.Single(Run(engine, cache, device));
    }

    [Fact]
    public void An_action_rule_targets_the_devices_of_its_types_within_its_groups()
    {
        var cache = TestCache.Create();
        var inFloor = TestCache.AddDevice(cache, 11, "printer-1");
        var elsewhere = TestCache.AddDevice(cache, 10, "printer-2");
        TestCache.AddDevice(cache, 12, "router-1");
        cache.GetCacheManagerDeviceGroup().AddDevicesToGroup([inFloor], 101);
        var reboot = Action("Reboot");
        // Type 10 limited to the tree of group 100, which includes group 101.
        reboot.relevantEntities.AddTypeGroups(10, [100]);
        var rule = new RuleAction { id = 2, name = "reboot site", isActive = true, type = RuleType.Action, eventId = "Scheduled", actionBlocks = [reboot], relevantEntities = reboot.relevantEntities };
        var engine = new RuleEngine();
        engine.AddRule(rule);

        // No device ids are given, so the rule picks its own targets from its entities.
        var result = engine.RunRules(new RuleFilters { eventId = "Scheduled" }, cache).Single();

        Assert.Equal([inFloor], Assert.Single(result.actions).actualDeviceIds);
        Assert.DoesNotContain(elsewhere, result.actions[0].actualDeviceIds);
    }

    [Fact]
    public void A_compliance_rule_does_not_claim_devices_that_another_active_compliance_rule_covers()
    {
        var cache = TestCache.Create();
        var shared = TestCache.AddDevice(cache, 10, "printer-1");
        var own = TestCache.AddDevice(cache, 10, "printer-2");
        var byType = new RuleConditional { id = 3, name = "all printers", isActive = true, type = RuleType.Compliance, relevantEntities = new RelevantEntities() };
        byType.relevantEntities.AddTypes([10]);
        var byDevice = new RuleConditional { id = 4, name = "printer 1", isActive = true, type = RuleType.Compliance, relevantEntities = new RelevantEntities() };
        byDevice.relevantEntities.AddDevices(shared);
        var engine = new RuleEngine();
        engine.AddRule(byType);
        engine.AddRule(byDevice);

        // Rule 3 covers type 10, but printer-1 is named by rule 4, so only printer-2 is left to
        // rule 3.
        Assert.Equal([own], engine.GetDeviceIdsAssociatedWithComplianceRule(3, cache));
    }
}
