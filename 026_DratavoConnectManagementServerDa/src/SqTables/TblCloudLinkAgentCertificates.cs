/*
 * Maps dbo.CloudLinkAgentCertificates for SqExpress. Each row belongs to one TblCloudLinkAgents
 * row through a required foreign key. Nothing makes CloudLinkAgentId unique, so one agent can have
 * several rows. Four nullable text columns hold certificate values, and rows are indexed for
 * lookup by CloudLinkAgentId or by EncryptionId.
 */
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblCloudLinkAgentCertificates : TableBase
    {
        public TblCloudLinkAgentCertificates() : this(Alias.Auto)
        {
        }

        public TblCloudLinkAgentCertificates(Alias alias) : base("dbo", "CloudLinkAgentCertificates", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Required foreign key to TblCloudLinkAgents.Id; indexed below.
            this.CloudLinkAgentId = this.CreateInt32Column("CloudLinkAgentId", ColumnMeta.ForeignKey<TblCloudLinkAgents>( fk => fk.Id));
            // Nullable with length 450, so a row may lack an EncryptionId. It is indexed below.
            this.EncryptionId = this.CreateNullableStringColumn("EncryptionId", 450);
            this.IsActive = this.CreateBooleanColumn("IsActive");
            // Non-nullable, so every insert must supply an expiry value.
            this.EarliestExpiryUtc = this.CreateDateTimeOffsetColumn("EarliestExpiryUtc");
            // The four certificate columns have no length, which leaves their width to the library
            // default.
            this.AgentSigningCert = this.CreateNullableStringColumn("AgentSigningCert");
            this.AgentEncryptionCert = this.CreateNullableStringColumn("AgentEncryptionCert");
            this.ClientSigningCert = this.CreateNullableStringColumn("ClientSigningCert");
            this.ClientEncryptionCert = this.CreateNullableStringColumn("ClientEncryptionCert");

            // Two separate single-column indexes, one per lookup key.
            this.AddIndex(this.CloudLinkAgentId);
            this.AddIndex(this.EncryptionId);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn CloudLinkAgentId { get; }

        public NullableStringTableColumn EncryptionId { get; }

        public BooleanTableColumn IsActive { get; }

        public DateTimeOffsetTableColumn EarliestExpiryUtc { get; }

        public NullableStringTableColumn AgentSigningCert { get; }

        public NullableStringTableColumn AgentEncryptionCert { get; }

        public NullableStringTableColumn ClientSigningCert { get; }

        public NullableStringTableColumn ClientEncryptionCert { get; }
    }
}
