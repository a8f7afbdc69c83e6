/*
 * Link table that pairs saved report queries with device groups, one row per pair.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SavedReportQueryToGroupIds.</summary>
public class TblSavedReportQueryToGroupIds : TableBase
{
    public TblSavedReportQueryToGroupIds() : this(Alias.Auto) { }

    public TblSavedReportQueryToGroupIds(Alias alias) : base("dbo", "SavedReportQueryToGroupIds", alias)
    {
        // Both columns are marked PrimaryKey, which forms a composite key. Each query and group
        // pair appears at most once, and both ids must exist in their referenced tables.
        this.SavedReportQueryId = this.CreateInt32Column("SavedReportQueryId", ColumnMeta.PrimaryKey().ForeignKey<TblSavedReportQueries>(t => t.Id));
        this.GroupId = this.CreateInt32Column("GroupId", ColumnMeta.PrimaryKey().ForeignKey<TblDeviceGroups>(t => t.Id));
        // A separate index on GroupId serves lookups by group alone.
        this.AddIndex(this.GroupId);
    }

    public Int32TableColumn SavedReportQueryId { get; }
    public Int32TableColumn GroupId { get; }
}
