using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblClusterManagementServerBoss : TableBase
    {
        public TblClusterManagementServerBoss() : this(Alias.Auto)
        {
        }

        public TblClusterManagementServerBoss(Alias alias) : base("dbo", "ClusterManagementServerBoss", alias)
        {
            ComponentType = CreateInt32Column("ComponentType", ColumnMeta.PrimaryKey());
            // Limited to 128 characters.
            ComponentId = CreateNullableStringColumn("ComponentId", 128);
            ActiveUntil = CreateNullableDateTimeColumn("ActiveUntil");
            LockCheck = CreateBooleanColumn("LockCheck");
        }

        public Int32TableColumn ComponentType { get; }

        public NullableStringTableColumn ComponentId { get; }

        public NullableDateTimeTableColumn ActiveUntil { get; }

        public BooleanTableColumn LockCheck { get; }
    }
}
