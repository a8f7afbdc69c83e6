using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceGroupClosure : TableBase
    {
        public TblDeviceGroupClosure() : this(Alias.Auto)
        {
        }

        public TblDeviceGroupClosure(Alias alias) : base("dbo", "DeviceGroupClosure", alias)
        {
            Id = CreateInt32Column("Id", ColumnMeta.PrimaryKey());
            ParentId = CreateInt32Column("ParentId", ColumnMeta.PrimaryKey());
            Depth = CreateInt32Column("Depth");
            // The key begins with Id, so this index serves lookups by ParentId alone.
            AddIndex(ParentId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn ParentId { get; }

        public Int32TableColumn Depth { get; }
    }
}
