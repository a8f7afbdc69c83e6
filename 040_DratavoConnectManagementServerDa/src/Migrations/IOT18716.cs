/*
 * Adds an integer expiration-mode column to certificate templates and a non-null DeleteOnDeploy
 * flag to both current and historical certificates, then backfills the mode and rebuilds the
 * device-certificates view so it exposes the flag. Down runs the same steps in reverse: it
 * rebuilds the view without the flag, then drops the three columns. Both directions use one helper
 * that holds the view SQL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT18716 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing template rows get 0 unless the backfill
            // below changes them.
            migrationBuilder.AddColumn<int>(
                name: "CertificateFileExpirationMode",
                schema: "dbo",
                table: "CertificateTemplates",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The database-side default sets every existing certificate, and any insert that omits
            // the flag, to false.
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

            // This must run after the AddColumn above, because it writes the new column. Only
            // templates with an ExpiryPeriodDays value get mode 1; all others keep 0.
            migrationBuilder.Sql(@"UPDATE [CertificateTemplates] SET [CertificateFileExpirationMode] = 1 WHERE [ExpiryPeriodDays] IS NOT NULL");

            // The view is rebuilt last because its SELECT reads DeleteOnDeploy from both tables,
            // and those columns must exist before it can be created.
            AlterDeviceCertificatesView(migrationBuilder);

        }

        private void AlterDeviceCertificatesView(MigrationBuilder migrationBuilder, bool withDeleteOnDeploy = true)
        {
            // The FULL JOIN pairs history rows with live certificates, and each COALESCE prefers
            // the history value. For example, a certificate with no history row has every h column
            // null, so its values come from c, its device link d and its template ct. Id is a
            // ROW_NUMBER over the generated time, so it is renumbered on each query.
            // DeletedDateTime comes only from history.
            string sqlText = @"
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
                // The search text must match the line in the template exactly, including spacing
                // and the trailing comma. If that line is edited and this string is not, the
                // column stays in the view and the columns dropped in Down would still be
                // referenced.
                sqlText = sqlText.Replace("COALESCE (h.DeleteOnDeploy, c.DeleteOnDeploy) AS DeleteOnDeploy,", "");
            }

            migrationBuilder.Sql(sqlText);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The view must stop reading DeleteOnDeploy before those columns are dropped, so it is
            // redefined without it, as IOT-19907 left it.
            AlterDeviceCertificatesView(migrationBuilder, withDeleteOnDeploy: false);

            // This is only reached after the view has stopped reading DeleteOnDeploy.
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
