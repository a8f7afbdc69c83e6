/*
 * Collects one rule debug trace per visited device, kept in insertion order and keyed by device
 * id, with duplicates allowed.
 */
namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

public class EachDebug
{
    public string description;

    public List<Tuple<int, RuleDebug>> deviceToRuleDebug = new();

    public RuleDebug AddRule(int deviceId)
    {
        var ruleDebug = new RuleDebug();
        deviceToRuleDebug.Add(new Tuple<int, RuleDebug>(deviceId, ruleDebug));
        return ruleDebug;
    }
}
