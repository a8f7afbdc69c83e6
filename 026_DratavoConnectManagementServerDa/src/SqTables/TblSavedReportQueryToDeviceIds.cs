/*
 * Link table that pairs saved report queries with devices, one row per pair.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SavedReportQueryToDeviceIds.</summary>
public class TblSavedReportQueryToDeviceIds : TableBase
{
    public TblSavedReportQueryToDeviceIds() : this(Alias.Auto) { }

    public TblSavedReportQueryToDeviceIds(Alias alias) : base("dbo", "SavedReportQueryToDeviceIds", alias)
    {
        // Both columns are marked PrimaryKey, which forms a composite key. A given query and
        // device pair can be stored only once, and each id must exist in its referenced table.
        this.SavedReportQueryId = this.CreateInt32Column("SavedReportQueryId", ColumnMeta.PrimaryKey().ForeignKey<TblSavedReportQueries>(t => t.Id));
        this.DeviceId = this.CreateInt32Column("DeviceId", ColumnMeta.PrimaryKey().ForeignKey<TblDevices>(t => t.Id));
        // A separate index on DeviceId serves lookups by device alone.
        this.AddIndex(this.DeviceId);
    }

    public Int32TableColumn SavedReportQueryId { get; }
    public Int32TableColumn DeviceId { get; }
}
