/*
 * Maps the SavedReportQueryDevices table, which holds group, device and device type ids as text
 * for each saved report query.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSavedReportQueryDevices : TableBase {
        public TblSavedReportQueryDevices() : this(Alias.Auto) {
        }

        public TblSavedReportQueryDevices(Alias alias) : base("dbo", "SavedReportQueryDevices", alias) {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey().Identity());
            SavedReportQueryId = CreateInt32Column(nameof(SavedReportQueryId), ColumnMeta.ForeignKey<TblSavedReportQueries>(t=>t.Id));
            // These three id lists are nullable Unicode strings with no length given and no
            // foreign keys. The SavedReportQueryTo link tables differ here: their integer keys
            // reference the device, device type and device group tables.
            GroupIds = CreateNullableStringColumn(nameof(GroupIds), null, true);
            DeviceIds = CreateNullableStringColumn(nameof(DeviceIds), null, true);
            DeviceTypeIds = CreateNullableStringColumn(nameof(DeviceTypeIds), null, true);
            // With this index, rows can be looked up by their parent query.
            AddIndex(SavedReportQueryId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn SavedReportQueryId { get; }

        public NullableStringTableColumn GroupIds { get; }

        public NullableStringTableColumn DeviceIds { get; }

        public NullableStringTableColumn DeviceTypeIds { get; }

    }
}
