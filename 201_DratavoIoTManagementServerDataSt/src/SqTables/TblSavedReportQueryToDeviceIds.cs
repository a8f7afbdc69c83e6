/*
 * Maps the SavedReportQueryToDeviceIds link table, pairing saved report queries with devices.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSavedReportQueryToDeviceIds : TableBase {
        public TblSavedReportQueryToDeviceIds() : this(Alias.Auto) {
        }

        public TblSavedReportQueryToDeviceIds(Alias alias) : base("dbo", "SavedReportQueryToDeviceIds", alias) {
            // The two columns form one composite primary key, so each query and device pair can
            // appear only once. Each side must also exist in the table it references.
            SavedReportQueryId = CreateInt32Column(nameof(SavedReportQueryId), ColumnMeta.PrimaryKey().ForeignKey<TblSavedReportQueries>(t=>t.Id));
            DeviceId = CreateInt32Column(nameof(DeviceId), ColumnMeta.PrimaryKey().ForeignKey<TblDevices>(t=>t.Id));
            AddIndex(DeviceId);
        }

        public Int32TableColumn SavedReportQueryId { get; }

        public Int32TableColumn DeviceId { get; }

    }
}
