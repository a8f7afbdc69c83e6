/*
 * Maps the dbo.ViewRuleDeviceIds view, pairing integer rule ids with device ids, for SqExpress
 * queries.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqViews;

public class ViewRuleDeviceIds : TableBase
{
    public ViewRuleDeviceIds()
        : this(Alias.Auto)
    {
    }

    public ViewRuleDeviceIds(Alias alias)
        : base("dbo", "ViewRuleDeviceIds", alias)
    {
        // Because the column name comes from nameof, renaming a property renames the SQL column it
        // reads.
        RuleId = CreateInt32Column(nameof(RuleId));
        DeviceId = CreateInt32Column(nameof(DeviceId));
    }

    public Int32TableColumn RuleId { get; }

    public Int32TableColumn DeviceId { get; }
}
