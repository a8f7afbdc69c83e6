using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Rules.Engine2;
using Dratavo.Connect.ManagementServer.Rules.Engine2.Expressions;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Rules.Tests;

public class RuleParserTests
{
    private static ConditionView TempAbove40() => new()
    {
        DeviceIds = [12], Property = "temp", PropertyType = PropertyType.integer, ComparisonOperator = ">", ComparisonValue = "40",
    };

    private static Rule Stored(int id, RuleType type, object view) => new()
    {
        Id = id, Name = "rule", RuleType = type, RuleJson = JsonSerializer.Serialize(view, JsonSerializerUtilities.DefaultOptions),
    };

    [Fact]
    public void A_stored_individual_automation_rule_becomes_a_conditional_rule_with_its_condition_and_action()
    {
        var view = new InputIndividualAutomationRuleView
        {
            Name = "overheat", OverallDeviceIds = [11], ConditionRelation = ConditionRelation.AND,
            Conditions = [TempAbove40()], Actions = [new ConditionActionView { ActionId = "Cool", DeviceIds = [11] }],
        };

        // The second element of the returned pair is not needed here.
        var (parsed, _) = new RuleParser().ParseConditionalRule(Stored(7, RuleType.IndividualAutomation, view));

        var rule = Assert.IsType<RuleConditional>(parsed);
        // The joiner is kept as the enum name in text form.
        Assert.Equal((7, RuleType.IndividualAutomation, "AND"), (rule.id, rule.type, rule.conditionJoiner));
        var condition = Assert.IsType<CompareDevicePropToConstantExpression>(Assert.Single(rule.expressions));
        // PropertyType.integer is stored as the data type "int".
        Assert.Equal(("temp", ">", "40", "int"), (condition.propertyId, condition.comparison, condition.value, condition.dataType));
        Assert.Equal("Cool", Assert.Single(rule.thenActionBlocks).actionName);
        // The rule covers its overall devices and the devices its condition names.
        Assert.Equal([11, 12], rule.relevantEntities!.deviceIds.Order());
    }

    [Fact]
    public void A_compliance_rule_sets_compliant_in_then_and_not_compliant_then_its_own_actions_in_else()
    {
        var view = new InputComplianceRuleView
        {
            Name = "fw", OverallDeviceIds = [11], Conditions = [TempAbove40()],
            Actions = [new ConditionActionView { ActionId = "Notify" }],
        };
        var compliant = new ConditionActionView { ActionId = "SetCompliant" };
        var notCompliant = new ConditionActionView { ActionId = "SetNotCompliant" };

        // The set-compliant and set-not-compliant actions are passed in separately from the view's
        // own actions.
        var (parsed, _) = new RuleParser().ParseComplianceRule(Stored(8, RuleType.Compliance, view), compliant, notCompliant);

        var rule = Assert.IsType<RuleConditional>(parsed);
        Assert.Equal(8, rule.id);
        Assert.Equal(["SetCompliant"], rule.thenActionBlocks.Select(a => a.actionName));
        // The not-compliant action always comes before the rule's own actions in else.
        Assert.Equal(["SetNotCompliant", "Notify"], rule.elseActionBlocks.Select(a => a.actionName));
    }
}
