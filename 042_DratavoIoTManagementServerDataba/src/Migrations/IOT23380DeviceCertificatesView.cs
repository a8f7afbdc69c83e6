/*
 * Entity Framework Core migration that redefines the SQL Server view DeviceCertificatesView from
 * certificate history, current certificates, device links and templates. Up replaces the view
 * definition with raw SQL, and Down has no steps.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// Migration to alter the view of device certificates.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250211234843_IOT-23380-DeviceCertificatesView")]
    public partial class IOT23380DeviceCertificatesView : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // FULL JOIN keeps certificates that have only history rows, only current rows, or
            // both, and each COALESCE takes the history value before the current one. For a
            // certificate with no history, every h column is null, so values come from c, d and
            // ct. For a history-only row, c.Id is null, so d and ct find no match and values come
            // only from h. A certificate linked to two devices gives two rows. DeploymentStatus
            // falls back to 0 when neither side has it, and Id is a row number ordered by
            // generated time, so it can change as rows are added.
            var sqlCommand = @"
ALTER   VIEW [dbo].[DeviceCertificatesView] AS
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
COALESCE (h.DeploymentStatus, d.DeploymentStatus, 0) AS DeploymentStatus,
COALESCE (h.TemplateName, ct.Name) AS TemplateName,
h.DeletedDateTime AS DeletedDateTime
FROM [CertificateHistories] h 
	FULL JOIN [Certificates] c ON h.CertificateId = c.Id
	LEFT JOIN [DeviceToCertificates] d ON c.Id = d.CertificateId
    LEFT JOIN [CertificateTemplates] ct ON ct.Id = c.TemplateId";
            // With suppressTransaction false, the ALTER VIEW runs inside the migration's
            // transaction.
            migrationBuilder.Sql(sqlCommand, suppressTransaction: false);
        }

        /// <summary>
        /// Down has no steps, so reverting this migration leaves the view as Up defined it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
