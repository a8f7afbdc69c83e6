/*
 * Maps dbo.CloudLinkAgents for SqExpress. Each row references one TblApiClients row and is the
 * parent row that TblCloudLinkAgentCertificates points to.
 */
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblCloudLinkAgents : TableBase
    {
        public TblCloudLinkAgents() : this(Alias.Auto)
        {
        }

        public TblCloudLinkAgents(Alias alias) : base("dbo", "CloudLinkAgents", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.Name = this.CreateNullableStringColumn("Name");
            // Required foreign key to TblApiClients.Id, indexed below for lookups by API client.
            this.ApiClientId = this.CreateInt32Column("ApiClientId", ColumnMeta.ForeignKey<TblApiClients>(fk => fk.Id));
            // Nullable, with no length or index, so looking up by ClaId scans the table.
            this.ClaId = this.CreateNullableStringColumn("ClaId");

            this.AddIndex(this.ApiClientId);
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn Name { get; }

        public Int32TableColumn ApiClientId { get; }

        public NullableStringTableColumn ClaId { get; }
    }
}
