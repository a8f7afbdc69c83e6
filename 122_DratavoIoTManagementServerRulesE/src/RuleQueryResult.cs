namespace Dratavo.IoT.ManagementServer.Rules.Engine2;

/// <summary>
/// One rule matched by a query, with the type or group it was inherited through when it was not
/// assigned directly.
/// </summary>
public class RuleQueryResult
{
    public int ruleId;
    public int? inheritedTypeId;
    public int? inheritedGroupId;
    /// <summary>
    /// Null until it is set after construction; the constructor never sets it.
    /// </summary>
    public bool? isAllowed; // whether the rule will fire, if there is a rule assignment override down the hierarchy chain
    public bool isActive;

    public RuleQueryResult(int ruleId, int? inheritedTypeId, int? inheritedGroupId, bool isActive)
    {
        this.ruleId = ruleId;
        this.inheritedGroupId = inheritedGroupId;
        this.inheritedTypeId = inheritedTypeId;
        this.isActive = isActive;
    }
}
