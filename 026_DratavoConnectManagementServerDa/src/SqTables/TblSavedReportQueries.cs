/*
 * Describes dbo.SavedReportQueries: a saved report's name, sort settings, time window and included
 * or excluded property id strings. The SavedReportQueryColumns and SavedReportQueryDevices tables
 * reference its Id, as do the three SavedReportQueryTo* link tables.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SavedReportQueries.</summary>
public class TblSavedReportQueries : TableBase
{
    public TblSavedReportQueries() : this(Alias.Auto) { }

    public TblSavedReportQueries(Alias alias) : base("dbo", "SavedReportQueries", alias)
    {
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        this.Name = this.CreateNullableStringColumn("Name");
        this.SortProperty = this.CreateNullableStringColumn("SortProperty");
        this.SortDirection = this.CreateNullableStringColumn("SortDirection");
        // RelativeTimePeriod, StartTimePeriod and EndTimePeriod are all non-null, so every row
        // must store a value in each of the three.
        this.RelativeTimePeriod = this.CreateInt32Column("RelativeTimePeriod");
        this.StartTimePeriod = this.CreateDateTimeOffsetColumn("StartTimePeriod");
        this.EndTimePeriod = this.CreateDateTimeOffsetColumn("EndTimePeriod");
        // The property id lists are kept as single nullable strings on this row, not as rows in a
        // child table.
        this.ExcludedPropertyIdsString = this.CreateNullableStringColumn("ExcludedPropertyIdsString");
        this.IncludedPropertyIdsString = this.CreateNullableStringColumn("IncludedPropertyIdsString");
    }

    public Int32TableColumn Id { get; }
    public NullableStringTableColumn Name { get; }
    public NullableStringTableColumn SortProperty { get; }
    public NullableStringTableColumn SortDirection { get; }
    public Int32TableColumn RelativeTimePeriod { get; }
    public DateTimeOffsetTableColumn StartTimePeriod { get; }
    public DateTimeOffsetTableColumn EndTimePeriod { get; }
    public NullableStringTableColumn ExcludedPropertyIdsString { get; }
    public NullableStringTableColumn IncludedPropertyIdsString { get; }
}
