/*
 * Link table that pairs saved report queries with device types, one row per pair.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SavedReportQueryToDeviceTypeIds.</summary>
public class TblSavedReportQueryToDeviceTypeIds : TableBase
{
    public TblSavedReportQueryToDeviceTypeIds() : this(Alias.Auto) { }

    public TblSavedReportQueryToDeviceTypeIds(Alias alias) : base("dbo", "SavedReportQueryToDeviceTypeIds", alias)
    {
        // Both columns are marked PrimaryKey, which forms a composite key. Inserting the same
        // query and device type pair twice fails, and both ids must exist in their referenced
        // tables.
        this.SavedReportQueryId = this.CreateInt32Column("SavedReportQueryId", ColumnMeta.PrimaryKey().ForeignKey<TblSavedReportQueries>(t => t.Id));
        this.DeviceTypeId = this.CreateInt32Column("DeviceTypeId", ColumnMeta.PrimaryKey().ForeignKey<TblDeviceTypes>(t => t.Id));
        // A separate index on DeviceTypeId serves lookups by device type alone.
        this.AddIndex(this.DeviceTypeId);
    }

    public Int32TableColumn SavedReportQueryId { get; }
    public Int32TableColumn DeviceTypeId { get; }
}
