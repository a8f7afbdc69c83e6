/*
 * Adds a nullable DeletedDateTime column to CertificateHistories and redefines
 * DeviceCertificatesView so that it exposes the new column. Down runs the same steps in reverse
 * order. A shared helper builds the view SQL and can leave out the new column.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20240416184720_IOT-19907")]
public partial class IOT19907 : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Because the column is nullable, existing history rows get NULL and no default value is
        // needed.
        migrationBuilder.AddColumn<DateTimeOffset>(
            name: "DeletedDateTime",
            schema: "dbo",
            table: "CertificateHistories",
            type: "datetimeoffset",
            nullable: true);

        // This must run after AddColumn, because the view text reads h.DeletedDateTime and CREATE
        // OR ALTER VIEW would fail before that column exists.
        AlterDeviceCertificatesView(migrationBuilder);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The view selects h.DeletedDateTime, so it is redefined without that column before the
        // column is dropped.
        AlterDeviceCertificatesView(migrationBuilder, withDeletedDateTime: false);

        migrationBuilder.DropColumn(
            name: "DeletedDateTime",
            schema: "dbo",
            table: "CertificateHistories");
    }

    /// <summary>
    /// Up relies on the default of true, and Down passes false to restore the earlier column list.
    /// </summary>
    private void AlterDeviceCertificatesView(MigrationBuilder migrationBuilder, bool withDeletedDateTime = true)
    {
        // The FULL JOIN keeps certificates that have no history and history rows whose certificate
        // is gone. Each COALESCE prefers the history value, so a certificate with no history takes
        // every value from c, d and ct, and its DeletedDateTime is NULL. The Id column is a row
        // number ordered by generation time, so it can change when rows are added.
        var sql = $@"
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

        if (!withDeletedDateTime)
        {
            // Both replacements match the text exactly, so editing the SQL above could make them
            // silently do nothing. Dropping the comma after TemplateName keeps the SELECT list
            // valid once the last column is removed.
            sql = sql.Replace("AS TemplateName,", "AS TemplateName").Replace("h.DeletedDateTime AS DeletedDateTime", "");
        }

        // The SQL runs as raw text inside the migration, so EF does not check it against the
        // model.
        migrationBuilder.Sql(sql);
    }
}
