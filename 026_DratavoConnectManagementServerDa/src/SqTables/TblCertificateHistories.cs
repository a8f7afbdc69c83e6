/*
 * Maps the dbo.CertificateHistories table for SqExpress queries and schema work. The constructor
 * registers each column and two indexes on this instance, and exposes them as get-only properties
 * that query code references. The row repeats the certificate columns of TblCertificates. It adds
 * per-device deployment data (DeviceId, DeploymentStatus, and the deployment and association
 * times), a stored TemplateName and a DeletedDateTime. No foreign keys are declared, so the
 * database does not check CertificateId, TemplateId, DeviceId or RenewOfCertificateId against any
 * other table.
 */
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Type;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblCertificateHistories : TableBase
    {
        /// <summary>
        /// Chains to the alias constructor with Alias.Auto, so an instance used once in a query
        /// needs no alias chosen by the caller.
        /// </summary>
        public TblCertificateHistories() : this(Alias.Auto)
        {
        }

        /// <summary>
        /// Pass an explicit alias when one query needs this table twice, for example to compare two
        /// history rows. Every column created below is bound to this instance and so to its alias.
        /// </summary>
        public TblCertificateHistories(Alias alias) : base("dbo", "CertificateHistories", alias)
        {
            // Primary key with identity, so the database assigns Id on insert and insert
            // statements should leave it out.
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            this.CertificateId = this.CreateInt32Column("CertificateId");
            // Nullable, so a history row can exist with no device value. It is indexed below.
            this.DeviceId = this.CreateNullableInt32Column("DeviceId");
            this.DeploymentStatus = this.CreateInt32Column("DeploymentStatus");
            this.DeploymentDateTime = this.CreateNullableDateTimeOffsetColumn("DeploymentDateTime");
            this.AssociationDateTime = this.CreateNullableDateTimeOffsetColumn("AssociationDateTime");
            this.CertificateLocation = this.CreateNullableStringColumn("CertificateLocation", 512);
            this.KeyLocation = this.CreateNullableStringColumn("KeyLocation", 512);
            this.KeyPassword = this.CreateNullableStringColumn("KeyPassword", 256);
            this.Format = this.CreateInt32Column("Format");
            this.TemplateId = this.CreateNullableInt32Column("TemplateId");
            this.Thumbprint = this.CreateNullableStringColumn("Thumbprint", 256);
            this.IssuedBy = this.CreateNullableStringColumn("IssuedBy", 512);
            this.CommonName = this.CreateNullableStringColumn("CommonName", 512);
            // GeneratedDateTime and ExpirationDateTime are the only non-nullable date columns
            // here. DeploymentDateTime, AssociationDateTime, RevocationDateTime, RenewDate,
            // DeployDate and DeletedDateTime may all be null.
            this.GeneratedDateTime = this.CreateDateTimeOffsetColumn("GeneratedDateTime");
            this.ExpirationDateTime = this.CreateDateTimeOffsetColumn("ExpirationDateTime");
            this.Category = this.CreateInt32Column("Category");
            this.Description = this.CreateNullableStringColumn("Description", 256);
            this.RevocationStatus = this.CreateInt32Column("RevocationStatus");
            this.RevocationReason = this.CreateInt32Column("RevocationReason");
            this.RevocationDateTime = this.CreateNullableDateTimeOffsetColumn("RevocationDateTime");
            // Non-nullable with a database default, so an insert that omits SerialNumber still
            // succeeds.
            this.SerialNumber = this.CreateStringColumn("SerialNumber", columnMeta: ColumnMeta.DefaultValue(""));
            // No length is passed for this column or for ErrorMessage and TemplateName, so their
            // width is left to the library default rather than the explicit 256 or 512 used by the
            // other text columns.
            this.SubjectAlternativeNames = this.CreateNullableStringColumn("SubjectAlternativeNames");
            // IsRenewed and DeleteOnDeploy default to false in the database, so rows inserted
            // without them read as false.
            this.IsRenewed = this.CreateBooleanColumn("IsRenewed", ColumnMeta.DefaultValue(false));
            this.RenewOfCertificateId = this.CreateNullableInt32Column("RenewOfCertificateId");
            this.RenewDate = this.CreateNullableDateTimeOffsetColumn("RenewDate");
            this.DeployDate = this.CreateNullableDateTimeOffsetColumn("DeployDate");
            this.ErrorMessage = this.CreateNullableStringColumn("ErrorMessage");
            this.TemplateName = this.CreateNullableStringColumn("TemplateName");
            this.DeletedDateTime = this.CreateNullableDateTimeOffsetColumn("DeletedDateTime");
            this.DeleteOnDeploy = this.CreateBooleanColumn("DeleteOnDeploy", ColumnMeta.DefaultValue(false));

            // Two separate single-column indexes, for filtering by device and for filtering or
            // sorting by generation time.
            this.AddIndex(this.DeviceId);
            this.AddIndex(this.GeneratedDateTime);
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn CertificateId { get; }

        public NullableInt32TableColumn DeviceId { get; }

        public Int32TableColumn DeploymentStatus { get; }

        public NullableDateTimeOffsetTableColumn DeploymentDateTime { get; }

        public NullableDateTimeOffsetTableColumn AssociationDateTime { get; }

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

        public Int32TableColumn RevocationStatus { get; }

        public Int32TableColumn RevocationReason { get; }

        public NullableDateTimeOffsetTableColumn RevocationDateTime { get; }

        public StringTableColumn SerialNumber { get; }

        public NullableStringTableColumn SubjectAlternativeNames { get; }

        public BooleanTableColumn IsRenewed { get; }

        public NullableInt32TableColumn RenewOfCertificateId { get; }

        public NullableDateTimeOffsetTableColumn RenewDate { get; }

        public NullableDateTimeOffsetTableColumn DeployDate { get; }

        public NullableStringTableColumn ErrorMessage { get; }

        public NullableStringTableColumn TemplateName { get; }

        public NullableDateTimeOffsetTableColumn DeletedDateTime { get; }

        public BooleanTableColumn DeleteOnDeploy { get; }
    }
}
