/*
 * Maps the SavedReportQueryColumns table, where each row sets one report column's property,
 * position and width for a saved report query.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSavedReportQueryColumns : TableBase {
        public TblSavedReportQueryColumns() : this(Alias.Auto) {
        }

        public TblSavedReportQueryColumns(Alias alias) : base("dbo", "SavedReportQueryColumns", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // Many rows can point to one saved query. The index on SavedReportQueryId supports
            // fetching all the columns of a query.
            SavedReportQueryId = CreateInt32Column(nameof(SavedReportQueryId), ColumnMeta.ForeignKey<TblSavedReportQueries>(t=>t.Id));
            PropertyId = CreateNullableStringColumn(nameof(PropertyId), null, true);
            // ColumnOrder and ColumnWidth are non-null integers with no default.
            ColumnOrder = CreateInt32Column(nameof(ColumnOrder));
            ColumnWidth = CreateInt32Column(nameof(ColumnWidth));
            AddIndex(SavedReportQueryId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn SavedReportQueryId { get; }

        public NullableStringTableColumn PropertyId { get; }

        public Int32TableColumn ColumnOrder { get; }

        public Int32TableColumn ColumnWidth { get; }

    }
}
