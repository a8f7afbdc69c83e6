namespace Dratavo.IoT.ManagementServer.DataStructures.SqViews;

using SqExpress;

/// <summary>
/// View - ViewRuleDeviceTypeIds
/// </summary>
public class ViewRuleDeviceTypeIds : TableBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ViewRuleDeviceTypeIds"/> class.
    /// </summary>
    public ViewRuleDeviceTypeIds()
        : this(Alias.Auto)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewRuleDeviceTypeIds"/> class.
    /// </summary>
    /// <param name="alias">Sets/Overrides table alias</param>
    public ViewRuleDeviceTypeIds(Alias alias)
            : base("dbo", "ViewRuleDeviceTypeIds", alias)
    {
        // Column names must match the columns of dbo.ViewRuleDeviceTypeIds exactly, because
        // SqExpress emits these strings into generated SQL. A mismatch only fails when a query
        // runs.
        this.RuleId = base.CreateInt32Column("RuleId");
        this.DeviceTypeId = base.CreateInt32Column("DeviceTypeId");
    }

    /// <summary>
    /// RuleId
    /// </summary>
    public Int32TableColumn RuleId { get; }

    /// <summary>
    /// DeviceTypeId
    /// </summary>
    public Int32TableColumn DeviceTypeId { get; }
}
