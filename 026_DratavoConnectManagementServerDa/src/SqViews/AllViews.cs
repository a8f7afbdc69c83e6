/*
 * Factory methods for the three rule-to-id view descriptors; each call builds a new instance.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqViews;

public static class AllViews
{
    public static ViewRuleDeviceIds GetRuleDeviceIds() => new(Alias.Auto);

    /// <summary>
    /// An explicit alias keeps two references to this view apart within one query.
    /// </summary>
    public static ViewRuleDeviceIds GetRuleDeviceIds(Alias alias) => new(alias);

    public static ViewRuleDeviceTypeIds GetRuleDeviceTypeIds() => new(Alias.Auto);

    public static ViewRuleDeviceTypeIds GetRuleDeviceTypeIds(Alias alias) => new(alias);

    public static ViewRuleGroupIds GetRuleGroupIds() => new(Alias.Auto);

    public static ViewRuleGroupIds GetRuleGroupIds(Alias alias) => new(alias);
}
