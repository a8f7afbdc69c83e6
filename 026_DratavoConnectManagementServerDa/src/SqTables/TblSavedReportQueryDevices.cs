/*
 * Describes dbo.SavedReportQueryDevices, which holds the group, device and device type selections
 * for a saved report query, each stored as one nullable string.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SavedReportQueryDevices.</summary>
public class TblSavedReportQueryDevices : TableBase
{
    public TblSavedReportQueryDevices() : this(Alias.Auto) { }

    public TblSavedReportQueryDevices(Alias alias) : base("dbo", "SavedReportQueryDevices", alias)
    {
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        // SavedReportQueryId has a plain index, not a unique one, so one query may have several of
        // these rows.
        this.SavedReportQueryId = this.CreateInt32Column("SavedReportQueryId", ColumnMeta.ForeignKey<TblSavedReportQueries>(t => t.Id));
        // These strings sit beside the SavedReportQueryTo* link tables, which store the same kinds
        // of ids as one row per id, with foreign keys.
        this.GroupIds = this.CreateNullableStringColumn("GroupIds");
        this.DeviceIds = this.CreateNullableStringColumn("DeviceIds");
        this.DeviceTypeIds = this.CreateNullableStringColumn("DeviceTypeIds");
        this.AddIndex(this.SavedReportQueryId);
    }

    public Int32TableColumn Id { get; }
    public Int32TableColumn SavedReportQueryId { get; }
    public NullableStringTableColumn GroupIds { get; }
    public NullableStringTableColumn DeviceIds { get; }
    public NullableStringTableColumn DeviceTypeIds { get; }
}
