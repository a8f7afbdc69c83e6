/*
 * Maps dbo.ProtocolInstances for SqExpress. Each instance can be linked, though it need not be, to
 * one protocol-to-adapter pairing row in TblProtocolToProtocolAdapters. The instance keeps its own
 * name, address, settings text and connection flag.
 */
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblProtocolInstances : SqExpress.TableBase
    {
        public TblProtocolInstances()
            : this(SqExpress.Alias.Auto)
        {
        }

        public TblProtocolInstances(SqExpress.Alias @alias)
            : base("dbo", "ProtocolInstances", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            Name = base.CreateNullableStringColumn("Name");
            Address = base.CreateNullableStringColumn("Address");
            // Nullable foreign key, so an instance can exist without a pairing; the column is
            // indexed below.
            ProtocolToProtocolAdapterId = base.CreateNullableInt32Column("ProtocolToProtocolAdapterId", SqExpress.ColumnMeta.ForeignKey<TblProtocolToProtocolAdapters>(t => t.Id));
            RegisterAPISettingsJson = base.CreateNullableStringColumn("RegisterAPISettingsJson");
            // Becomes false when an insert leaves it out, whereas IsConnected in
            // TblProtocolAdapters has no default.
            IsConnected = base.CreateBooleanColumn("IsConnected", SqExpress.ColumnMeta.DefaultValue(false));
            base.AddIndex(ProtocolToProtocolAdapterId);
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.NullableStringTableColumn Name { get; }
        public SqExpress.NullableStringTableColumn Address { get; }
        public SqExpress.NullableInt32TableColumn ProtocolToProtocolAdapterId { get; }
        public SqExpress.NullableStringTableColumn RegisterAPISettingsJson { get; }
        public SqExpress.BooleanTableColumn IsConnected { get; }
    }
}
