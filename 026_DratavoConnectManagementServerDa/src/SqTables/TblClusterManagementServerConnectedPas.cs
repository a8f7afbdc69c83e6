using SqExpress;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblClusterManagementServerConnectedPas : TableBase
    {
        public TblClusterManagementServerConnectedPas() : this(Alias.Auto)
        {
        }

        public TblClusterManagementServerConnectedPas(Alias alias) : base("dbo", "ClusterManagementServerConnectedPas", alias)
        {
            // Forms a composite key with ConnectedPaComponentId, so each server and component pair
            // appears once. Its variable-length Unicode definition of 128 characters matches
            // TblClusterManagementServers.ComponentId, which it references.
            ManagementServerComponentId = CreateStringColumn("ManagementServerComponentId", 128, isUnicode: true, isFixed: false, ColumnMeta.PrimaryKey().ForeignKey<TblClusterManagementServers>(t => t.ComponentId));
            ConnectedPaComponentId = CreateStringColumn("ConnectedPaComponentId", 128, isUnicode: true, isFixed: false, ColumnMeta.PrimaryKey());
            PaComponentType = CreateInt32Column("PaComponentType");
            AddIndex(ManagementServerComponentId);
        }

        public StringTableColumn ManagementServerComponentId { get; }

        public StringTableColumn ConnectedPaComponentId { get; }

        public Int32TableColumn PaComponentType { get; }
    }
}
