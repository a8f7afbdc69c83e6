/*
 * Maps dbo.ProtocolToProtocolAdapters, which pairs a required protocol definition with a required
 * protocol adapter and adds an IsInitialized flag. TblProtocolInstances refers to these rows by
 * Id.
 */
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblProtocolToProtocolAdapters : SqExpress.TableBase
    {
        public TblProtocolToProtocolAdapters()
            : this(SqExpress.Alias.Auto)
        {
        }

        public TblProtocolToProtocolAdapters(SqExpress.Alias @alias)
            : base("dbo", "ProtocolToProtocolAdapters", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            ProtocolId = base.CreateInt32Column("ProtocolId", SqExpress.ColumnMeta.ForeignKey<TblProtocolDefinitions>(t => t.Id));
            ProtocolAdapterId = base.CreateInt32Column("ProtocolAdapterId", SqExpress.ColumnMeta.ForeignKey<TblProtocolAdapters>(t => t.Id));
            // Non-null with no default, so every insert must set it.
            IsInitialized = base.CreateBooleanColumn("IsInitialized");
            // Both foreign keys are indexed, as in the other link tables.
            base.AddIndex(ProtocolAdapterId);
            base.AddIndex(ProtocolId);
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.Int32TableColumn ProtocolId { get; }
        public SqExpress.Int32TableColumn ProtocolAdapterId { get; }
        public SqExpress.BooleanTableColumn IsInitialized { get; }
    }
}
