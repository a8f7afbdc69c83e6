/*
 * Maps the dbo.ViewRuleDeviceTypeIds view, pairing integer rule ids with device type ids, for
 * SqExpress queries.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqViews;

public class ViewRuleDeviceTypeIds : TableBase
{
    /// <summary>
    /// The parameterless constructor delegates to Alias.Auto, letting SqExpress pick the alias.
    /// </summary>
    public ViewRuleDeviceTypeIds()
        : this(Alias.Auto)
    {
    }

    public ViewRuleDeviceTypeIds(Alias alias)
        : base("dbo", "ViewRuleDeviceTypeIds", alias)
    {
        RuleId = CreateInt32Column(nameof(RuleId));
        DeviceTypeId = CreateInt32Column(nameof(DeviceTypeId));
    }

    public Int32TableColumn RuleId { get; }

    public Int32TableColumn DeviceTypeId { get; }
}
