/*
 * Maps dbo.ProtocolAdapters for SqExpress, with a nullable self-reference that lets one adapter
 * row point at another. Status and cluster values are stored as booleans and as integers that
 * default to 0. Version is the only column with a length limit, set at 32.
 */
using System;
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblProtocolAdapters : SqExpress.TableBase
    {
        public TblProtocolAdapters()
            : this(SqExpress.Alias.Auto)
        {
        }

        /// <summary>
        /// An explicit alias matters here, because joining an adapter to the adapter named in
        /// ClusterProtocolAdapterId needs two instances of this table with different aliases.
        /// </summary>
        public TblProtocolAdapters(SqExpress.Alias @alias)
            : base("dbo", "ProtocolAdapters", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            InternalId = base.CreateNullableStringColumn("InternalId");
            Name = base.CreateNullableStringColumn("Name");
            IsConnected = base.CreateBooleanColumn("IsConnected");
            Address = base.CreateNullableStringColumn("Address");
            // ComponentType, ClusterState and ClusterRole are non-null integers that become 0 when
            // an insert leaves them out.
            ComponentType = base.CreateInt32Column("ComponentType", SqExpress.ColumnMeta.DefaultValue(0));
            ClusterState = base.CreateInt32Column("ClusterState", SqExpress.ColumnMeta.DefaultValue(0));
            ClusterRole = base.CreateInt32Column("ClusterRole", SqExpress.ColumnMeta.DefaultValue(0));
            // Nullable foreign key back to this same table's Id; null leaves the row without a
            // linked adapter, and the index below supports lookups by it.
            ClusterProtocolAdapterId = base.CreateNullableInt32Column("ClusterProtocolAdapterId", SqExpress.ColumnMeta.ForeignKey<TblProtocolAdapters>(t => t.Id));
            Version = base.CreateNullableStringColumn("Version", 32);
            base.AddIndex(ClusterProtocolAdapterId);
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.NullableStringTableColumn InternalId { get; }
        public SqExpress.NullableStringTableColumn Name { get; }
        public SqExpress.BooleanTableColumn IsConnected { get; }
        public SqExpress.NullableStringTableColumn Address { get; }
        public SqExpress.Int32TableColumn ComponentType { get; }
        public SqExpress.Int32TableColumn ClusterState { get; }
        public SqExpress.Int32TableColumn ClusterRole { get; }
        public SqExpress.NullableInt32TableColumn ClusterProtocolAdapterId { get; }
        public SqExpress.NullableStringTableColumn Version { get; }
    }
}
