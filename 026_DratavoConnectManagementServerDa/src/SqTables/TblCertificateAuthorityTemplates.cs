/*
 * Maps dbo.CertificateAuthorityTemplates for SqExpress: the constructor creates the columns, three
 * foreign keys and one index on TableBase, and the properties expose the columns for queries. Id
 * is an identity primary key that the database assigns on insert.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    using SqExpress;

    public class TblCertificateAuthorityTemplates : TableBase
    {
        public TblCertificateAuthorityTemplates() : this(Alias.Auto)
        {
        }

        public TblCertificateAuthorityTemplates(Alias alias) : base("dbo", "CertificateAuthorityTemplates", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Name and TemplateJson are non-null Unicode strings with no length cap, so each
            // insert must supply both.
            this.Name = this.CreateStringColumn("Name", null, true, false, null);
            this.AuthorityType = this.CreateInt32Column("AuthorityType");
            this.TemplateJson = this.CreateStringColumn("TemplateJson", null, true, false, null);
            this.CreationDate = this.CreateDateTimeOffsetColumn("CreationDate");
            this.LastModifiedDate = this.CreateDateTimeOffsetColumn("LastModifiedDate");
            // CreatedBy and LastModifiedBy are non-null foreign keys to TblSecurityUsers.Id, so
            // both must name an existing user row; the two dates above also have no default.
            this.CreatedBy = this.CreateInt32Column("CreatedBy", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            this.LastModifiedBy = this.CreateInt32Column("LastModifiedBy", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            // CloudLinkAgentId is the only nullable foreign key, so a template may have no agent;
            // the index below serves lookups and joins by agent.
            this.CloudLinkAgentId = this.CreateNullableInt32Column("CloudLinkAgentId", ColumnMeta.ForeignKey<TblCloudLinkAgents>(t => t.Id));

            this.AddIndex(this.CloudLinkAgentId);
        }

        public Int32TableColumn Id { get; }

        public StringTableColumn Name { get; }

        /// <summary>
        /// The type of the certificate authority.  This column holds a numeric ordinal whose values are:
        /// <para>
        ///     0 - GlobalGpo <br/>
        ///     1 - SCEP <br/>     
        /// </para>
        /// </summary>
        public Int32TableColumn AuthorityType { get; }

        /// <summary>
        /// The serialization of the appropriate certificate authority template object (depending on AuthorityType).
        /// </summary>
        public StringTableColumn TemplateJson { get; }

        public DateTimeOffsetTableColumn CreationDate { get; }

        public DateTimeOffsetTableColumn LastModifiedDate { get; }

        public Int32TableColumn CreatedBy { get; }

        public Int32TableColumn LastModifiedBy { get; }

        public NullableInt32TableColumn CloudLinkAgentId { get; }
    }
}
