/*
 * Describes dbo.SavedSearches: a named saved search with its query text, a search type number, a
 * custom attribute flag and its last modification time.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables;

/// <summary>Table dbo.SavedSearches.</summary>
public class TblSavedSearches : TableBase
{
    public TblSavedSearches() : this(Alias.Auto) { }

    public TblSavedSearches(Alias alias) : base("dbo", "SavedSearches", alias)
    {
        this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
        this.Name = this.CreateNullableStringColumn("Name");
        // Query is a non-null string, unlike Name, so a row cannot be saved without query text.
        this.Query = this.CreateStringColumn("Query");
        // ContainsCustomAttribute is a required flag stored beside the query. Nothing in this
        // definition derives it from Query, so every writer must set it.
        this.ContainsCustomAttribute = this.CreateBooleanColumn("ContainsCustomAttribute");
        this.SearchType = this.CreateInt32Column("SearchType");
        this.LastModifiedDate = this.CreateDateTimeOffsetColumn("LastModifiedDate");
    }

    public Int32TableColumn Id { get; }
    public NullableStringTableColumn Name { get; }
    public StringTableColumn Query { get; }
    public BooleanTableColumn ContainsCustomAttribute { get; }
    public Int32TableColumn SearchType { get; }
    public DateTimeOffsetTableColumn LastModifiedDate { get; }
}
