/*
 * Maps the SavedReportQueryToDeviceTypeIds link table, pairing saved report queries with device
 * types.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSavedReportQueryToDeviceTypeIds : TableBase {
        public TblSavedReportQueryToDeviceTypeIds() : this(Alias.Auto) {
        }

        public TblSavedReportQueryToDeviceTypeIds(Alias alias) : base("dbo", "SavedReportQueryToDeviceTypeIds", alias) {
            SavedReportQueryId = CreateInt32Column(nameof(SavedReportQueryId), ColumnMeta.PrimaryKey().ForeignKey<TblSavedReportQueries>(t=>t.Id));
            DeviceTypeId = CreateInt32Column(nameof(DeviceTypeId), ColumnMeta.PrimaryKey().ForeignKey<TblDeviceTypes>(t=>t.Id));
            // Besides the composite key on both columns, DeviceTypeId gets a separate index for
            // lookups by device type.
            AddIndex(DeviceTypeId);
        }

        public Int32TableColumn SavedReportQueryId { get; }

        public Int32TableColumn DeviceTypeId { get; }

    }
}
