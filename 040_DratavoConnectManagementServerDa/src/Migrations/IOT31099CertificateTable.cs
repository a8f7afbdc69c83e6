/*
 * Replaces the boolean renewal flag on certificates with two integer status columns and fills both
 * from existing data. The flag is then dropped from certificates and their history table. The
 * order matters: columns are added first, the backfills read IsRenewed, RenewDate and device
 * deployments, and the view is redefined before the flag is dropped, since its new definition does
 * not use it. Down removes the status columns and re-adds IsRenewed with a default of 0.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260623192234_IOT-31099-CertificateTable")]
    public partial class IOT31099CertificateTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows first receive 0 here. The update further down then overwrites every
            // row with 1 or 2, because its CASE has an ELSE branch.
            migrationBuilder.AddColumn<int>(
                name: "ActiveStatus",
                schema: "dbo",
                table: "Certificates",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The default is a SQL constraint expression, so existing rows and later inserts that
            // omit the column get 1. The backfill below recomputes the value for existing rows.
            migrationBuilder.AddColumn<int>(
                name: "RenewalStatus",
                schema: "dbo",
                table: "Certificates",
                type: "int",
                nullable: false,
                defaultValueSql: "((1))");

            // IsRenewed is checked first, so a renewed row gets 3 even when RenewDate is set.
            // Example: IsRenewed = 0 with a RenewDate gives 2, and IsRenewed = 0 with a NULL
            // RenewDate gives 1. This has to run before the columns are dropped at the end of Up.
            migrationBuilder.Sql(@"
                UPDATE [dbo].[Certificates]
                SET RenewalStatus = 
                  CASE
                    WHEN IsRenewed = 1 THEN 3 --Renewed
                    WHEN RenewDate is not NULL and IsRenewed <> 1 THEN 2 --Scheduled
	                ELSE 1  -- NotScheduled
                  END
                ");

            // Only device links with DeploymentStatus = 1 are ranked, within each (DeviceId,
            // Category) pair, newest DeploymentDateTime first. Example: a device with category X
            // certificates deployed at 10:00 and 12:00 marks the 12:00 one as 1 and the 10:00 one
            // as 2. A certificate that ranks first on any device counts as active. Certificates
            // with no such deployment become 2. When deployment times tie, ROW_NUMBER gives rn = 1
            // to just one of the tied rows.
            migrationBuilder.Sql(@"
                UPDATE [dbo].[Certificates]
                 SET ActiveStatus = 
                    CASE
		                WHEN id in (
			                SELECT CertificateId
			                FROM (
				                SELECT
					                CertificateId,
					                DeviceId,
					                Category,
					                DeploymentDateTime,
					                ROW_NUMBER() OVER (
						                PARTITION BY DeviceId, Category
						                ORDER BY DeploymentDateTime DESC
					                ) AS rn
				                FROM (
 		                           	SELECT c.id AS CertificateId, 
					                dc.DeviceId AS DeviceId, 
					                c.Category AS Category, 
					                dc.DeploymentDateTime AS DeploymentDateTime
					                FROM Certificates AS c
					                JOIN DeviceToCertificates AS dc on c.id = dc.CertificateId
					                WHERE DeviceId IS NOT NULL AND DeploymentStatus = 1
					                 ) AS source
				                 ) AS ranked
				                WHERE rn = 1  
			                ) THEN 1 -- active
		                ELSE 2       -- not active
                    END
                ");

            // For each column, the history row's value wins over the live certificate's value. The
            // FULL JOIN keeps certificates without history and history rows without a certificate.
            // ActiveStatus and RenewalStatus come only from Certificates, so history-only rows
            // show 0. Id is a row number computed at query time, so it can change as data changes.
            // A certificate linked to several devices yields one row per link.
            migrationBuilder.Sql(@"
                ALTER VIEW [dbo].[DeviceCertificatesView] AS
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
                COALESCE (h.RenewOfCertificateId, c.RenewOfCertificateId) AS RenewOfCertificateId,
                COALESCE (h.RenewDate, c.RenewDate) AS RenewDate,
                COALESCE (h.DeployDate, c.DeployDate) AS DeployDate,
                COALESCE (h.ErrorMessage, c.ErrorMessage) AS ErrorMessage,
                COALESCE (h.DeleteOnDeploy, c.DeleteOnDeploy) AS DeleteOnDeploy,
                CAST(CASE WHEN h.CertificateId IS NOT NULL THEN 1 ELSE 0 END AS bit) AS Deleted,
                COALESCE (c.ActiveStatus, 0) AS ActiveStatus,
                COALESCE (c.RenewalStatus, 0) AS RenewalStatus,
                COALESCE (h.DeviceId, d.DeviceId) AS DeviceId,
                COALESCE (h.AssociationDateTime, d.AssociationDateTime) AS AssociationDateTime,
                COALESCE (h.DeploymentDateTime, d.DeploymentDateTime) AS DeploymentDateTime,
                COALESCE (h.DeploymentStatus, d.DeploymentStatus, 0) AS DeploymentStatus,
                COALESCE (h.TemplateName, ct.Name) AS TemplateName,
                h.DeletedDateTime AS DeletedDateTime,
                dev.Name AS DeviceName,
                CAST(CASE WHEN GETUTCDATE() >= COALESCE(h.ExpirationDateTime, c.ExpirationDateTime) THEN 1 ELSE 0 END AS bit) AS Expired
                FROM [CertificateHistories] h
                    FULL JOIN [Certificates] c ON h.CertificateId = c.Id
                    LEFT JOIN [DeviceToCertificates] d ON c.Id = d.CertificateId
                    LEFT JOIN [CertificateTemplates] ct ON ct.Id = c.TemplateId
                    LEFT JOIN [Devices] dev ON dev.Id = COALESCE(h.DeviceId, d.DeviceId)
                ");

            // Dropped only after both backfills, which read this column.
            migrationBuilder.DropColumn(
                name: "IsRenewed",
                schema: "dbo",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "IsRenewed",
                schema: "dbo",
                table: "CertificateHistories");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops both status columns, and their values are lost.
            migrationBuilder.DropColumn(
                name: "ActiveStatus",
                schema: "dbo",
                table: "Certificates");

            migrationBuilder.DropColumn(
                name: "RenewalStatus",
                schema: "dbo",
                table: "Certificates");

            // Both status columns are dropped before this runs, so nothing is copied back. Every
            // row gets the default 0, whatever its RenewalStatus was.
            migrationBuilder.AddColumn<bool>(
                name: "IsRenewed",
                schema: "dbo",
                table: "Certificates",
                type: "bit",
                nullable: false,
                defaultValueSql: "((0))");

            // Same as the Certificates column above, so every history row also gets 0.
            migrationBuilder.AddColumn<bool>(
            name: "IsRenewed",
                schema: "dbo",
                table: "CertificateHistories",
                type: "bit",
                nullable: false,
                defaultValueSql: "((0))");
        }
    }
}
