/*
 * Maps dbo.ProtocolToDeviceTypes, a link table in which each row pairs one protocol definition
 * with one device type through two required foreign keys.
 */
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblProtocolToDeviceTypes : SqExpress.TableBase
    {
        public TblProtocolToDeviceTypes()
            : this(SqExpress.Alias.Auto)
        {
        }

        public TblProtocolToDeviceTypes(SqExpress.Alias @alias)
            : base("dbo", "ProtocolToDeviceTypes", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            ProtocolId = base.CreateInt32Column("ProtocolId", SqExpress.ColumnMeta.ForeignKey<TblProtocolDefinitions>(t => t.Id));
            DeviceTypeId = base.CreateInt32Column("DeviceTypeId", SqExpress.ColumnMeta.ForeignKey<TblDeviceTypes>(t => t.Id));
            // Each foreign-key side is indexed for lookups from either end; no unique constraint
            // is declared, so the same pair can be stored more than once.
            base.AddIndex(DeviceTypeId);
            base.AddIndex(ProtocolId);
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.Int32TableColumn ProtocolId { get; }
        public SqExpress.Int32TableColumn DeviceTypeId { get; }
    }
}
