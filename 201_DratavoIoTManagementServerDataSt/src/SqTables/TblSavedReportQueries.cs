/*
 * Maps the SavedReportQueries table, the parent row that the column, device and link tables in
 * this namespace point to through their SavedReportQueryId foreign keys. The table itself declares
 * no foreign keys or extra indexes.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSavedReportQueries : TableBase {
        public TblSavedReportQueries() : this(Alias.Auto) {
        }

        public TblSavedReportQueries(Alias alias) : base("dbo", "SavedReportQueries", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            // Name and both sort settings are nullable Unicode strings with no length given.
            Name = CreateNullableStringColumn(nameof(Name), null, true);
            SortProperty = CreateNullableStringColumn(nameof(SortProperty), null, true);
            SortDirection = CreateNullableStringColumn(nameof(SortDirection), null, true);
            // RelativeTimePeriod, StartTimePeriod and EndTimePeriod are non-null and have no
            // default value, so every insert must supply them.
            RelativeTimePeriod = CreateInt32Column(nameof(RelativeTimePeriod));
            StartTimePeriod = CreateDateTimeOffsetColumn(nameof(StartTimePeriod));
            EndTimePeriod = CreateDateTimeOffsetColumn(nameof(EndTimePeriod));
            // The two property id lists are kept as plain text, so the database does not check
            // their contents.
            ExcludedPropertyIdsString = CreateNullableStringColumn(nameof(ExcludedPropertyIdsString), null, true);
            IncludedPropertyIdsString = CreateNullableStringColumn(nameof(IncludedPropertyIdsString), null, true);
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
}
