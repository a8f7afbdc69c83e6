/*
 * Maps the SavedSearches table, storing named search queries along with their type and last change
 * time.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSavedSearches : TableBase {
        public TblSavedSearches() : this(Alias.Auto) {
        }

        public TblSavedSearches(Alias alias) : base("dbo", "SavedSearches", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            Name = CreateNullableStringColumn(nameof(Name), null, true);
            // Query is required, unlike Name, and is a Unicode string with no length given.
            Query = CreateStringColumn(nameof(Query), null, true);
            // ContainsCustomAttribute, SearchType and LastModifiedDate are non-null with no
            // default, so every insert has to set them.
            ContainsCustomAttribute = CreateBooleanColumn(nameof(ContainsCustomAttribute));
            SearchType = CreateInt32Column(nameof(SearchType));
            LastModifiedDate = CreateDateTimeOffsetColumn(nameof(LastModifiedDate));
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn Name { get; }

        public StringTableColumn Query { get; }

        public BooleanTableColumn ContainsCustomAttribute { get; }

        public Int32TableColumn SearchType { get; }

        public DateTimeOffsetTableColumn LastModifiedDate { get; }
    }
}
