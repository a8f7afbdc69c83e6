/*
 * Tests how rule actions with masked secrets are merged and marked when several actions share one
 * action id. Each test builds two or three actions of the same kind and checks that each is
 * handled at its own position, not just the first match.
 */
using System.Collections.Generic;
using System.Text.Json;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class MaskPasswordHelperTests
{
    [Fact]
    public void UpdateKeepsEveryNewActionOfTheSameKind()
    {
        var stored = """[{"actionId":"email","inputs":{}}]""";
        var edited = """[{"actionId":"email","inputs":{}},{"actionId":"email","inputs":{}},{"actionId":"sms","inputs":{}}]""";

        // The stored list has one email action; the edited list has two emails and an sms, and all
        // three must remain in the merged JSON array.
        var merged = MaskPasswordHelper.actioninput_Filter(stored, edited);

        Assert.Equal(3, JsonDocument.Parse(merged).RootElement.GetArrayLength());
    }

    [Fact]
    public void RuleUpdateKeepsTheStoredSecretOfEachActionOfTheSameKind()
    {
        // A null secret gives an empty value list with SecretPresent true, like an edited action
        // whose secret was not sent back.
        static ConditionActionView Webhook(string secret) => new()
        {
            ActionId = "webhook",
            Inputs = new Dictionary<string, InputView> { ["token"] = new() { Id = "token", Values = secret == null ? [] : [secret], SecretPresent = true } },
        };
        var stored = new List<ConditionActionView> { Webhook("first"), Webhook("second") };
        var edited = new List<ConditionActionView> { Webhook(null), Webhook(null) };

        // Fills the edited actions in place; each must receive the stored secret at its own
        // position, first and second.
        MaskPasswordHelper.ruleinput_Filter(stored, edited);

        Assert.Equal(["first"], edited[0].Inputs["token"].Values);
        Assert.Equal(["second"], edited[1].Inputs["token"].Values);
    }

    [Fact]
    public void NewRuleMarksTheSecretOfEachActionOfTheSameKindAsPresent()
    {
        static ConditionActionView Webhook(string secret) => new()
        {
            ActionId = "webhook",
            Inputs = new Dictionary<string, InputView> { ["token"] = new() { Id = "token", Values = [secret], SecretPresent = false } },
        };
        var actions = new List<ConditionActionView> { Webhook("first"), Webhook("second") };

        // Marks the actions in place; both must be flagged, not only the first webhook.
        MaskPasswordHelper.set_SecretRule(actions);

        Assert.True(actions[0].Inputs["token"].SecretPresent);
        Assert.True(actions[1].Inputs["token"].SecretPresent);
    }
}
