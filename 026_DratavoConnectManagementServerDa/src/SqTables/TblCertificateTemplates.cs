/*
 * Maps dbo.CertificateTemplates for SqExpress. The constructor creates every column, attaches
 * primary-key, foreign-key and default metadata, and stores each column in a get-only property for
 * use in queries. Three foreign keys tie a template to one TblCertificateAuthorityTemplates row
 * and to two TblSecurityUsers rows, for the creator and the last editor. Unlike the other tables
 * in this set, this one adds no indexes.
 */
using SqExpress;
using SqExpress.DataAccess;
using SqExpress.Syntax;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Type;

namespace Dratavo.Connect.ManagementServer.DataStructures.SqTables
{
    public class TblCertificateTemplates : TableBase
    {
        /// <summary>
        /// Chains to the alias constructor with Alias.Auto, so callers that need no particular
        /// alias can use this one.
        /// </summary>
        public TblCertificateTemplates() : this(Alias.Auto)
        {
        }

        /// <summary>
        /// An explicit alias lets a query use this table more than once; all columns below are
        /// bound to the given alias.
        /// </summary>
        public TblCertificateTemplates(Alias alias) : base("dbo", "CertificateTemplates", alias)
        {
            this.Id = this.CreateInt32Column("Id", ColumnMeta.PrimaryKey().Identity());
            // Foreign key to TblCertificateAuthorityTemplates.Id, where the lambda selects the
            // referenced column. A stored value must match an existing row there.
            this.CaTemplateId = this.CreateInt32Column("CaTemplateId", ColumnMeta.ForeignKey<TblCertificateAuthorityTemplates>(t => t.Id));
            this.CreationDate = this.CreateDateTimeOffsetColumn("CreationDate");
            this.LastModifiedDate = this.CreateDateTimeOffsetColumn("LastModifiedDate");
            // CreatedBy and LastModifiedBy both reference TblSecurityUsers.Id. A query that needs
            // both users must join two TblSecurityUsers instances under different aliases.
            this.CreatedBy = this.CreateInt32Column("CreatedBy", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            this.LastModifiedBy = this.CreateInt32Column("LastModifiedBy", ColumnMeta.ForeignKey<TblSecurityUsers>(t => t.Id));
            // Nullable, like AutoRenewalDeployAfter. By contrast, CreationDate and
            // LastModifiedDate must be set on every insert.
            this.LastUsedForCertificationGeneration = this.CreateNullableDateTimeOffsetColumn("LastUsedForCertificationGeneration");
            // Name, SubjectName, SubjectAlternativeName and Description are non-nullable strings
            // with no default and no length, so every insert must supply them.
            this.Name = this.CreateStringColumn("Name");
            this.SubjectName = this.CreateStringColumn("SubjectName");
            this.SubjectAlternativeName = this.CreateStringColumn("SubjectAlternativeName");
            // Non-nullable with no default, as are PreservePrivateKey and
            // PublishCertificateToLdap, so inserts must give each a value.
            this.ProvisionToAuthenticatedUsersOnly = this.CreateBooleanColumn("ProvisionToAuthenticatedUsersOnly");
            this.PreservePrivateKey = this.CreateBooleanColumn("PreservePrivateKey");
            this.CertificateUsage = this.CreateInt32Column("CertificateUsage");
            this.KeySize = this.CreateInt32Column("KeySize");
            // DaysBeforeAutomaticRenewal, AutoRenewalAction and CertificateFileExpirationMode
            // default to 0 in the database, so inserts that omit them still produce valid rows.
            this.DaysBeforeAutomaticRenewal = this.CreateInt32Column("DaysBeforeAutomaticRenewal", ColumnMeta.DefaultValue(0));
            this.PublishCertificateToLdap = this.CreateBooleanColumn("PublishCertificateToLdap");
            this.KeyProtection = this.CreateInt32Column("KeyProtection");
            this.CertificateCategory = this.CreateInt32Column("CertificateCategory");
            this.Description = this.CreateStringColumn("Description");
            this.AutoRenewalAction = this.CreateInt32Column("AutoRenewalAction", ColumnMeta.DefaultValue(0));
            this.AutoRenewalDeployAfter = this.CreateNullableDateTimeOffsetColumn("AutoRenewalDeployAfter");
            this.CaAuthorityName = this.CreateNullableStringColumn("CaAuthorityName");
            // Nullable, so a stored null stays distinct from a period of 0 days.
            this.ExpiryPeriodDays = this.CreateNullableInt32Column("ExpiryPeriodDays");
            this.CertificateFileExpirationMode = this.CreateInt32Column("CertificateFileExpirationMode", ColumnMeta.DefaultValue(0));
        }

        public Int32TableColumn Id { get; }

        public Int32TableColumn CaTemplateId { get; }

        public DateTimeOffsetTableColumn CreationDate { get; }

        public DateTimeOffsetTableColumn LastModifiedDate { get; }

        public Int32TableColumn CreatedBy { get; }

        public Int32TableColumn LastModifiedBy { get; }

        public NullableDateTimeOffsetTableColumn LastUsedForCertificationGeneration { get; }
        
        public StringTableColumn Name { get; }

        public StringTableColumn SubjectName { get; }

        public StringTableColumn SubjectAlternativeName { get; }

        public BooleanTableColumn ProvisionToAuthenticatedUsersOnly { get; }

        public BooleanTableColumn PreservePrivateKey { get; }

        public Int32TableColumn CertificateUsage { get; }

        public Int32TableColumn KeySize { get; }

        public BooleanTableColumn IsAutomaticRenewal { get; }

        public Int32TableColumn DaysBeforeAutomaticRenewal { get; }

        public BooleanTableColumn PublishCertificateToLdap { get; }

        public Int32TableColumn KeyProtection { get; }

        public Int32TableColumn CertificateCategory { get; }

        public StringTableColumn Description { get; }

        public Int32TableColumn AutoRenewalAction { get; }

        public NullableDateTimeOffsetTableColumn AutoRenewalDeployAfter { get; }

        public NullableStringTableColumn CaAuthorityName { get; }

        public NullableInt32TableColumn ExpiryPeriodDays { get; }

        public Int32TableColumn CertificateFileExpirationMode { get; }
    }
}
