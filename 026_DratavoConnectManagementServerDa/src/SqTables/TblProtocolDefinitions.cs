/*
 * Maps dbo.ProtocolDefinitions for SqExpress as an identity key plus five nullable columns, with
 * no foreign keys or indexes of its own. TblProtocolToDeviceTypes and
 * TblProtocolToProtocolAdapters reference its Id.
 */
using System.CodeDom.Compiler;
using SqExpress;
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblProtocolDefinitions : SqExpress.TableBase
    {
        public TblProtocolDefinitions()
            : this(SqExpress.Alias.Auto)
        {
        }

        public TblProtocolDefinitions(SqExpress.Alias @alias)
            : base("dbo", "ProtocolDefinitions", @alias)
        {
            Id = base.CreateInt32Column("Id", SqExpress.ColumnMeta.PrimaryKey().Identity());
            InternalId = base.CreateNullableStringColumn("InternalId");
            Name = base.CreateNullableStringColumn("Name");
            ProtocolProfile = base.CreateNullableStringColumn("ProtocolProfile");
            // Created as a nullable XML column, unlike the plain text columns around it.
            ProtocolAdapterDef = base.CreateNullableXmlColumn("ProtocolAdapterDef");
            // Stored as plain nullable text, so the schema does not check that it holds valid
            // JSON.
            RegisterAPISettingsJson = base.CreateNullableStringColumn("RegisterAPISettingsJson");
        }

        public SqExpress.Int32TableColumn Id { get; }
        public SqExpress.NullableStringTableColumn InternalId { get; }
        public SqExpress.NullableStringTableColumn Name { get; }
        public SqExpress.NullableStringTableColumn ProtocolProfile { get; }
        public SqExpress.NullableStringTableColumn ProtocolAdapterDef { get; }
        public SqExpress.NullableStringTableColumn RegisterAPISettingsJson { get; }
    }
}
