/*
 * Describes dbo.SavedReportQueryColumns. Each row is one displayed column of a saved report query
 * and gives the property shown, its position and its width.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SavedReportQueryColumns.</summary>
public class TblSavedReportQueryColumns : TableBase
{
    public TblSavedReportQueryColumns() : this(Alias.Auto) { }

    public TblSavedReportQueryColumns(Alias alias) : base("dbo", "SavedReportQueryColumns", alias)
    {
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        // Foreign key to SavedReportQueries. The index added below serves fetching all the columns
        // of one query.
        this.SavedReportQueryId = this.CreateInt32Column("SavedReportQueryId", ColumnMeta.ForeignKey<TblSavedReportQueries>(t => t.Id));
        this.PropertyId = this.CreateNullableStringColumn("PropertyId");
        // ColumnOrder and ColumnWidth are required integers. Nothing in this definition makes
        // ColumnOrder unique within one query.
        this.ColumnOrder = this.CreateInt32Column("ColumnOrder");
        this.ColumnWidth = this.CreateInt32Column("ColumnWidth");
        this.AddIndex(this.SavedReportQueryId);
    }

    public Int32TableColumn Id { get; }
    public Int32TableColumn SavedReportQueryId { get; }
    public NullableStringTableColumn PropertyId { get; }
    public Int32TableColumn ColumnOrder { get; }
    public Int32TableColumn ColumnWidth { get; }
}
