/*
 * Adds a nullable TemplateName text column to dbo.CertificateHistories and redefines the
 * DeviceCertificatesView SQL view to expose a template name. Up adds the column before altering
 * the view, because the view reads h.TemplateName. Down works in the opposite order. Both
 * directions build the view from one query through AlterDeviceCertificatesView.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240314193338_IOT-19665")]
    public partial class IOT19665 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing history rows need no value.
            migrationBuilder.AddColumn<string>(
                name: "TemplateName",
                table: "CertificateHistories",
                type: "nvarchar(max)",
                schema: "dbo",
                nullable: true);

            // This must run after AddColumn, because the view reads h.TemplateName and altering it
            // would fail while that column is absent.
            AlterDeviceCertificatesView(migrationBuilder);
        }

        /// <summary>
        /// withTemplateName chooses between the full query and the same text with the template
        /// column and join cut out.
        /// </summary>
        private void AlterDeviceCertificatesView(MigrationBuilder migrationBuilder, bool withTemplateName = true)
        {
            // The FULL JOIN yields rows for certificates without history and for history rows
            // without a certificate. Each COALESCE prefers the history value. For example, a
            // history row with a null TemplateName whose certificate's template is named X gives
            // X.
            const string query = @"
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
COALESCE (h.DeviceId, d.DeviceId) AS DeviceId,
COALESCE (h.AssociationDateTime, d.AssociationDateTime) AS AssociationDateTime,
COALESCE (h.DeploymentDateTime, d.DeploymentDateTime) AS DeploymentDateTime,
COALESCE (h.DeploymentStatus, d.DeploymentStatus) AS DeploymentStatus,
COALESCE (h.TemplateName, ct.Name) AS TemplateName

FROM [CertificateHistories] h 
	FULL JOIN [Certificates] c ON h.CertificateId = c.Id
	LEFT JOIN [DeviceToCertificates] d ON c.Id = d.CertificateId
    LEFT JOIN [CertificateTemplates] ct ON ct.Id = c.TemplateId";

            // Each Replace needs an exact text match, or it quietly changes nothing. Dropping the
            // comma after DeploymentStatus keeps the select list valid once the last column is
            // removed.
            migrationBuilder.Sql(withTemplateName ? query : query.Replace("AS DeploymentStatus,", "AS DeploymentStatus").Replace("COALESCE (h.TemplateName, ct.Name) AS TemplateName", "").Replace("LEFT JOIN [CertificateTemplates] ct ON ct.Id = c.TemplateId", ""));
        }

        /// <summary>
        /// The view is first redefined without h.TemplateName, as IOT-18714 left it, then the
        /// column is dropped.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            AlterDeviceCertificatesView(migrationBuilder, withTemplateName: false);

            // The view no longer names this column at this point, so dropping it cannot leave the
            // view broken.
            migrationBuilder.DropColumn(
                name: "TemplateName",
                table: "CertificateHistories",
                schema: "dbo");
        }
    }
}
