/*
 * Maps the dbo.ViewRuleGroupIds view, pairing integer rule ids with group ids, for SqExpress
 * queries.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqViews;

public class ViewRuleGroupIds : TableBase
{
    public ViewRuleGroupIds()
        : this(Alias.Auto)
    {
    }

    /// <summary>
    /// The schema and view name are fixed; only the alias varies between instances.
    /// </summary>
    public ViewRuleGroupIds(Alias alias)
        : base("dbo", "ViewRuleGroupIds", alias)
    {
        RuleId = CreateInt32Column(nameof(RuleId));
        GroupId = CreateInt32Column(nameof(GroupId));
    }

    public Int32TableColumn RuleId { get; }

    public Int32TableColumn GroupId { get; }
}
