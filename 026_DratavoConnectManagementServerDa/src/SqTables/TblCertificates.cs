/*
 * Maps dbo.Certificates for SqExpress. The constructor creates each column with its type,
 * nullability, length and metadata, and exposes them as get-only properties for queries.
 * TemplateId is an optional foreign key to TblCertificateTemplates and carries this table's only
 * index. TblCertificateHistories holds the same certificate fields, so a column added here does
 * not appear in that table unless it is added there too.
 */
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Type;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblCertificates : TableBase
    {
        /// <summary>
        /// Chains to the alias constructor with Alias.Auto, so a generated alias is used.
        /// </summary>
        public TblCertificates() : this(Alias.Auto)
        {
        }

        /// <summary>
        /// Supply an alias to reference this table more than once in one query; each column created
        /// below belongs to that alias.
        /// </summary>
        public TblCertificates(Alias alias) : base("dbo", "Certificates", alias)
        {
            // Primary key with identity, so the database assigns Id and inserts should not set it.
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // CertificateLocation and KeyLocation are declared with length 512, and KeyPassword
            // with 256.
            this.CertificateLocation = this.CreateNullableStringColumn("CertificateLocation", 512);
            this.KeyLocation = this.CreateNullableStringColumn("KeyLocation", 512);
            this.KeyPassword = this.CreateNullableStringColumn("KeyPassword", 256);
            this.Format = this.CreateInt32Column("Format");
            // Nullable foreign key, so a certificate may have no template. When a value is set, it
            // must match a TblCertificateTemplates.Id.
            this.TemplateId = this.CreateNullableInt32Column("TemplateId", ColumnMeta.ForeignKey<TblCertificateTemplates>(t => t.Id));
            this.Thumbprint = this.CreateNullableStringColumn("Thumbprint", 256);
            this.IssuedBy = this.CreateNullableStringColumn("IssuedBy", 512);
            this.CommonName = this.CreateNullableStringColumn("CommonName", 512);
            this.GeneratedDateTime = this.CreateDateTimeOffsetColumn("GeneratedDateTime");
            this.ExpirationDateTime = this.CreateDateTimeOffsetColumn("ExpirationDateTime");
            this.Category = this.CreateInt32Column("Category");
            this.Description = this.CreateNullableStringColumn("Description", 256);
            // RevocationReason is created before RevocationStatus here, the reverse of the order
            // in TblCertificateHistories. Code that maps by position rather than by name sees the
            // two swapped between the tables.
            this.RevocationReason = this.CreateInt32Column("RevocationReason");
            this.RevocationStatus = this.CreateInt32Column("RevocationStatus");
            this.RevocationDateTime = this.CreateNullableDateTimeOffsetColumn("RevocationDateTime");
            // Non-nullable with a database default, so inserts may omit SerialNumber.
            this.SerialNumber = this.CreateStringColumn("SerialNumber", columnMeta: ColumnMeta.DefaultValue(""));
            this.SubjectAlternativeNames = this.CreateNullableStringColumn("SubjectAlternativeNames");
            // IsRenewed defaults to false in the database, as DeleteOnDeploy does below.
            this.IsRenewed = this.CreateBooleanColumn("IsRenewed", ColumnMeta.DefaultValue(false));
            // Plain nullable integer with no foreign-key metadata, so the database does not check
            // its value.
            this.RenewOfCertificateId = this.CreateNullableInt32Column("RenewOfCertificateId");
            this.RenewDate = this.CreateNullableDateTimeOffsetColumn("RenewDate");
            this.DeployDate = this.CreateNullableDateTimeOffsetColumn("DeployDate");
            this.ErrorMessage = this.CreateNullableStringColumn("ErrorMessage");
            this.DeleteOnDeploy = this.CreateBooleanColumn("DeleteOnDeploy", ColumnMeta.DefaultValue(false));

            // Index on TemplateId speeds finding certificates by template.
            this.AddIndex(this.TemplateId);
        }

        public Int32TableColumn Id { get; }

        public NullableStringTableColumn CertificateLocation { get; }

        public NullableStringTableColumn KeyLocation { get; }

        public NullableStringTableColumn KeyPassword { get; }

        public Int32TableColumn Format { get; }

        public NullableInt32TableColumn TemplateId { get; }

        public NullableStringTableColumn Thumbprint { get; }

        public NullableStringTableColumn IssuedBy { get; }

        public NullableStringTableColumn CommonName { get; }

        public DateTimeOffsetTableColumn GeneratedDateTime { get; }

        public DateTimeOffsetTableColumn ExpirationDateTime { get; }

        public Int32TableColumn Category { get; }

        public NullableStringTableColumn Description { get; }

        public Int32TableColumn RevocationReason { get; }

        public Int32TableColumn RevocationStatus { get; }

        public NullableDateTimeOffsetTableColumn RevocationDateTime { get; }

        public StringTableColumn SerialNumber { get; }

        public NullableStringTableColumn SubjectAlternativeNames { get; }

        public BooleanTableColumn IsRenewed { get; }

        public NullableInt32TableColumn RenewOfCertificateId { get; }

        public NullableDateTimeOffsetTableColumn AutoRenewDate { get; }

        public NullableDateTimeOffsetTableColumn AutoDeployDate { get;  }

        public NullableDateTimeOffsetTableColumn RenewDate { get; }

        public NullableDateTimeOffsetTableColumn DeployDate { get; }

        public NullableStringTableColumn ErrorMessage { get; }

        public BooleanTableColumn DeleteOnDeploy { get; }
    }
}
