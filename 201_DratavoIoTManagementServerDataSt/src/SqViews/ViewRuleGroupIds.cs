namespace Dratavo.IoT.ManagementServer.DataStructures.SqViews;

using SqExpress;

/// <summary>
/// View - ViewRuleGroupIds
/// </summary>
public class ViewRuleGroupIds : TableBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ViewRuleGroupIds"/> class.
    /// </summary>
    public ViewRuleGroupIds()
        : this(Alias.Auto)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewRuleGroupIds"/> class.
    /// </summary>
    /// <param name="alias">Sets/Overrides table alias</param>
    public ViewRuleGroupIds(Alias alias)
            : base("dbo", "ViewRuleGroupIds", alias)
    {
        // Column names must match the columns of dbo.ViewRuleGroupIds exactly, because SqExpress
        // emits these strings into generated SQL. Both columns are mapped as 32-bit integers.
        this.RuleId = base.CreateInt32Column("RuleId");
        this.GroupId = base.CreateInt32Column("GroupId");
    }

    /// <summary>
    /// RuleId
    /// </summary>
    public Int32TableColumn RuleId { get; }

    /// <summary>
    /// GroupId
    /// </summary>
    public Int32TableColumn GroupId { get; }
}
