/*
 * An Entity Framework Core migration that adds a non-null int column,
 * CertificateFileExpirationMode, to CertificateTemplates and a non-null bit column,
 * DeleteOnDeploy, to both Certificates and CertificateHistories. Up sets the new mode from
 * ExpiryPeriodDays and then redefines DeviceCertificatesView so that it exposes DeleteOnDeploy.
 * Down does the reverse and rewrites the view before it drops the columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240524004534_IOT-18716")]
    public partial class IOT18716 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing template rows get 0 here. The UPDATE further down then changes some of
            // them.
            migrationBuilder.AddColumn<int>(
                    name: "CertificateFileExpirationMode",
                    schema: "dbo",
                    table: "CertificateTemplates",
                    type: "int",
                    nullable: false,
                    defaultValue: 0);

            // The SQL default ((0)) fills existing rows with false, so the non-null constraint
            // holds on populated tables.
            migrationBuilder.AddColumn<bool>(
                    name: "DeleteOnDeploy",
                    schema: "dbo",
                    table: "Certificates",
                    type: "bit",
                    nullable: false,
                    defaultValueSql: "((0))");

            migrationBuilder.AddColumn<bool>(
                    name: "DeleteOnDeploy",
                    schema: "dbo",
                    table: "CertificateHistories",
                    type: "bit",
                    nullable: false,
                    defaultValueSql: "((0))");

            // This must run after the column exists. Templates with an ExpiryPeriodDays value get
            // mode 1, and all other templates keep the 0 default.
            migrationBuilder.Sql(
                @"UPDATE [CertificateTemplates] SET [CertificateFileExpirationMode] = 1 WHERE [ExpiryPeriodDays] IS NOT NULL", suppressTransaction: false);

            // This comes last because the view reads c.DeleteOnDeploy and h.DeleteOnDeploy, and
            // the statement would fail if those columns did not exist yet.
            AlterDeviceCertificatesView(migrationBuilder);
        }

        /// <summary>
        /// Both Up and Down share this one view definition. The flag decides whether DeleteOnDeploy
        /// is kept in it.
        /// </summary>
        private void AlterDeviceCertificatesView(MigrationBuilder migrationBuilder, bool withDeleteOnDeploy = true)
        {
            // The FULL JOIN keeps certificates that have no history and history rows that have no
            // current certificate. COALESCE prefers the history value. Device and template columns
            // are joined through c.Id and c.TemplateId, so a history-only row gets them only from
            // h. Id is a row number ordered by generation time and is computed again on each
            // query.
            var alterSQL = @"
CREATE OR ALTER VIEW DeviceCertificatesView AS
SELECT 

CAST(ROW_NUMBER() OVER (ORDER BY COALESCE (h.GeneratedDateTime, c.GeneratedDateTime)) AS int) AS Id, 
COALESCE (h.CertificateId, c.Id) AS CertificateId, 
COALESCE (h.TemplateId, c.TemplateId) AS TemplateId, 
COALESCE (h.CertificateLocation, c.CertificateLocation) AS CertificateLocation, 
COALESCE (h.KeyLocation, c.KeyLocation) AS KeyLocation, 
COALESCE (h.KeyPassword, c.KeyPassword) AS KeyPassword,
COALESCE (h.Format, c.Format) AS Format, 
COALESCE (h.Thumbprint, c.Thumbprint) AS Thumbprint, 
COALESCE (h.IssuedBy, c.IssuedBy) AS IssuedBy, 
COALESCE (h.CommonName, c.CommonName) AS CommonName,
COALESCE (h.GeneratedDateTime, c.GeneratedDateTime) AS GeneratedDateTime,
COALESCE (h.ExpirationDateTime, c.ExpirationDateTime) AS ExpirationDateTime,
COALESCE (h.Description, c.Description) AS Description,
COALESCE (h.Category, c.Category) AS Category,
COALESCE (h.RevocationReason, c.RevocationReason) AS RevocationReason,
COALESCE (h.RevocationStatus, c.RevocationStatus) AS RevocationStatus,
COALESCE (h.RevocationDateTime, c.RevocationDateTime) AS RevocationDateTime,
COALESCE (h.SerialNumber, c.SerialNumber) AS SerialNumber,
COALESCE (h.SubjectAlternativeNames, c.SubjectAlternativeNames) AS SubjectAlternativeNames,
COALESCE (h.IsRenewed, c.IsRenewed) AS IsRenewed,
COALESCE (h.RenewOfCertificateId, c.RenewOfCertificateId) AS RenewOfCertificateId,
COALESCE (h.RenewDate, c.RenewDate) AS RenewDate,
COALESCE (h.DeployDate, c.DeployDate) AS DeployDate,
COALESCE (h.ErrorMessage, c.ErrorMessage) AS ErrorMessage,
COALESCE (h.DeleteOnDeploy, c.DeleteOnDeploy) AS DeleteOnDeploy,
COALESCE (h.DeviceId, d.DeviceId) AS DeviceId,
COALESCE (h.AssociationDateTime, d.AssociationDateTime) AS AssociationDateTime,
COALESCE (h.DeploymentDateTime, d.DeploymentDateTime) AS DeploymentDateTime,
COALESCE (h.DeploymentStatus, d.DeploymentStatus) AS DeploymentStatus,
COALESCE (h.TemplateName, ct.Name) AS TemplateName,
h.DeletedDateTime AS DeletedDateTime

FROM [CertificateHistories] h 
	FULL JOIN [Certificates] c ON h.CertificateId = c.Id
	LEFT JOIN [DeviceToCertificates] d ON c.Id = d.CertificateId
    LEFT JOIN [CertificateTemplates] ct ON ct.Id = c.TemplateId";

            if (!withDeleteOnDeploy)
            {
                // The search text must match the SELECT line exactly, including its trailing
                // comma. If it does not match, nothing is removed and the view keeps the column.
                alterSQL = alterSQL.Replace("COALESCE (h.DeleteOnDeploy, c.DeleteOnDeploy) AS DeleteOnDeploy,", "");
            }

            // With suppressTransaction set to false, the view change runs inside the migration's
            // transaction.
            migrationBuilder.Sql(alterSQL, suppressTransaction: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The view must stop reading DeleteOnDeploy before those columns are dropped, so it is
            // redefined without it, as IOT-19907 left it.
            AlterDeviceCertificatesView(migrationBuilder, withDeleteOnDeploy: false);

            // These drops only work because the view was redefined first and no longer refers to
            // DeleteOnDeploy.
            migrationBuilder.DropColumn(
                name: "CertificateFileExpirationMode",
                    schema: "dbo",
                    table: "CertificateTemplates");

            migrationBuilder.DropColumn(
                    name: "DeleteOnDeploy",
                    schema: "dbo",
                    table: "Certificates");

            migrationBuilder.DropColumn(
                name: "DeleteOnDeploy",
                    schema: "dbo",
                    table: "CertificateHistories");
        }
    }
}
