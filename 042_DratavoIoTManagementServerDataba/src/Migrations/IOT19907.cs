/*
 * Adds a nullable DeletedDateTime column to dbo.CertificateHistories and redefines
 * DeviceCertificatesView to expose it. Up adds the column before rewriting the view, and Down
 * rewrites the view before dropping the column, because the view selects that column.
 * AlterDeviceCertificatesView builds the view SQL for both directions, and a flag strips the
 * DeletedDateTime select item.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240416184720_IOT-19907")]
public partial class IOT19907 : Migration {
    /// <summary>
    /// The column is nullable, so existing history rows get NULL and need no default.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) {
        migrationBuilder.AddColumn<DateTimeOffset>(
            name: "DeletedDateTime",
            table: "CertificateHistories",
            type: "datetimeoffset",
            nullable: true,
            schema: "dbo");

        // This must follow AddColumn, since the view definition references h.DeletedDateTime.
        AlterDeviceCertificatesView(migrationBuilder);
    }

    protected override void Down(MigrationBuilder migrationBuilder) {
        // The view selects h.DeletedDateTime, so it is redefined without that column before the
        // column is dropped.
        AlterDeviceCertificatesView(migrationBuilder, withDeletedDateTime: false);

        // This is safe to drop only after the view above no longer selects it.
        migrationBuilder.DropColumn(
            name: "DeletedDateTime",
            table: "CertificateHistories",
            schema: "dbo");
    }

    /// <summary>
    /// The default of true gives Up's view with DeletedDateTime, and Down passes false to get the
    /// view without it.
    /// </summary>
    private void AlterDeviceCertificatesView(MigrationBuilder migrationBuilder, bool withDeletedDateTime = true) {
        // The full join keeps certificates without history and history rows without a certificate.
        // Each COALESCE takes the history value unless it is NULL, so columns fall back to the
        // current certificate, device link or template name. Id is a row number ordered by
        // generated time, so it can shift as rows change.
        var sqlQuery = @"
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
COALESCE (h.TemplateName, ct.Name) AS TemplateName,
h.DeletedDateTime AS DeletedDateTime

FROM [CertificateHistories] h 
	FULL JOIN [Certificates] c ON h.CertificateId = c.Id
	LEFT JOIN [DeviceToCertificates] d ON c.Id = d.CertificateId
    LEFT JOIN [CertificateTemplates] ct ON ct.Id = c.TemplateId";
        if (!withDeletedDateTime) {
            // Dropping the trailing comma after TemplateName leaves it as the last select item.
            // Both search strings must match the SQL text exactly, or Replace changes nothing.
            sqlQuery = sqlQuery.Replace("AS TemplateName,", "AS TemplateName").Replace("h.DeletedDateTime AS DeletedDateTime", "");
        }
        // CREATE OR ALTER either creates the view or replaces its definition, so both directions
        // use the same statement.
        migrationBuilder.Sql(sqlQuery);
    }
}
