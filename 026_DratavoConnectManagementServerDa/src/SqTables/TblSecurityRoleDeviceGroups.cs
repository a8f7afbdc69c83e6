/*
 * Link table that pairs security roles with device groups, keyed by the pair.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SecurityRoleDeviceGroups.</summary>
public class TblSecurityRoleDeviceGroups : TableBase
{
    public TblSecurityRoleDeviceGroups() : this(Alias.Auto) { }

    public TblSecurityRoleDeviceGroups(Alias alias) : base("dbo", "SecurityRoleDeviceGroups", alias)
    {
        // Composite primary key over both columns: each role and group pair appears only once, and
        // both ids must exist in their referenced tables.
        this.SecurityRoleId = this.CreateInt32Column("SecurityRoleId", ColumnMeta.PrimaryKey().ForeignKey<TblSecurityRoles>(t => t.Id));
        this.DeviceGroupId = this.CreateInt32Column("DeviceGroupId", ColumnMeta.PrimaryKey().ForeignKey<TblDeviceGroups>(t => t.Id));
        // Each column gets its own index, so lookups by group alone and by role alone both have an
        // index.
        this.AddIndex(this.DeviceGroupId);
        this.AddIndex(this.SecurityRoleId);
    }

    public Int32TableColumn SecurityRoleId { get; }
    public Int32TableColumn DeviceGroupId { get; }
}
