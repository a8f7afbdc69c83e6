/*
 * Maps dbo.DeviceTypeClosure, rows pairing an Id with a ParentId and an integer Depth.
 */
using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblDeviceTypeClosure : TableBase
    {
        public TblDeviceTypeClosure() : this(Alias.Auto)
        {
        }

        public TblDeviceTypeClosure(Alias alias) : base("dbo", "DeviceTypeClosure", alias)
        {
            Id = CreateInt32Column(nameof(Id), ColumnMeta.PrimaryKey());
            // Two primary key columns make the key composite, so each Id and ParentId pair appears
            // at most once.
            ParentId = CreateInt32Column(nameof(ParentId), ColumnMeta.PrimaryKey());
            Depth = CreateInt32Column(nameof(Depth));
            // The key leads with Id, so this index serves lookups by ParentId alone.
            AddIndex(ParentId);
        }

        public Int32TableColumn Id { get; }
        public Int32TableColumn ParentId { get; }
        public Int32TableColumn Depth { get; }
    }
}
