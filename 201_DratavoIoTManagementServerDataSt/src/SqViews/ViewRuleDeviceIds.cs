namespace Dratavo.IoT.ManagementServer.DataStructures.SqViews;

using SqExpress;

/// <summary>
/// View - ViewRuleDeviceIds
/// </summary>
public class ViewRuleDeviceIds : TableBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ViewRuleDeviceIds"/> class.
    /// </summary>
    public ViewRuleDeviceIds()
        : this(Alias.Auto)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewRuleDeviceIds"/> class.
    /// </summary>
    /// <param name="alias">Sets/Overrides table alias</param>
    public ViewRuleDeviceIds(Alias alias)
            : base("dbo", "ViewRuleDeviceIds", alias)
    {
        // Column names must match the columns of dbo.ViewRuleDeviceIds exactly, because SqExpress
        // builds SQL from these strings. Renaming a property does not rename the column.
        this.RuleId = base.CreateInt32Column("RuleId");
        this.DeviceId = base.CreateInt32Column("DeviceId");
    }

    /// <summary>
    /// RuleId
    /// </summary>
    public Int32TableColumn RuleId { get; }

    /// <summary>
    /// DeviceId
    /// </summary>
    public Int32TableColumn DeviceId { get; }
}
