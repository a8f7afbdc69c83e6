/*
 * Maps the SavedReportQueryToGroupIds link table, pairing saved report queries with device groups.
 */
using SqExpress;

namespace Dratavo.IoT.ManagementServer.DataStructures.SqTables {
    public class TblSavedReportQueryToGroupIds : TableBase {
        public TblSavedReportQueryToGroupIds() : this(Alias.Auto) {
        }

        public TblSavedReportQueryToGroupIds(Alias alias) : base("dbo", "SavedReportQueryToGroupIds", alias) {
            // The two primary key columns form one composite key, so each query and group pair is
            // stored once. GroupId also gets its own index below.
            SavedReportQueryId = CreateInt32Column(nameof(SavedReportQueryId), ColumnMeta.PrimaryKey().ForeignKey<TblSavedReportQueries>(t=>t.Id));
            GroupId = CreateInt32Column(nameof(GroupId), ColumnMeta.PrimaryKey().ForeignKey<TblDeviceGroups>(t=>t.Id));
            AddIndex(GroupId);
        }

        public Int32TableColumn SavedReportQueryId { get; }

        public Int32TableColumn GroupId { get; }

    }
}
