/*
 * Describes dbo.SecurityRoleDeviceTypes, which associates a security role with a device type id.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SecurityRoleDeviceTypes.</summary>
public class TblSecurityRoleDeviceTypes : TableBase
{
    public TblSecurityRoleDeviceTypes() : this(Alias.Auto) { }

    public TblSecurityRoleDeviceTypes(Alias alias) : base("dbo", "SecurityRoleDeviceTypes", alias)
    {
        // Rows are keyed by their own identity Id, so this table sets no uniqueness rule on the
        // SecurityRoleId and DeviceTypeId pair.
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        this.SecurityRoleId = this.CreateInt32Column("SecurityRoleId", ColumnMeta.ForeignKey<TblSecurityRoles>(t => t.Id));
        // Unlike SecurityRoleId, DeviceTypeId carries no foreign key, so this definition does not
        // check its values against a device type table.
        this.DeviceTypeId = this.CreateInt32Column("DeviceTypeId");
        this.AddIndex(this.SecurityRoleId);
    }

    public Int32TableColumn Id { get; }
    public Int32TableColumn SecurityRoleId { get; }
    public Int32TableColumn DeviceTypeId { get; }
}
