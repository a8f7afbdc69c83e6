/*
 * Holds two steps of the IOT18714 migration and its rollback. One step adds a one-year, 0.5 GB
 * history truncation rule to the stored DatabaseTruncationConfig JSON setting. The other creates
 * DeviceCertificatesView, which merges certificate history, current certificates and device links.
 * Down drops the view and the CertificateHistories table.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using System.Linq;
using System.Text.Json;

using Microsoft.EntityFrameworkCore.Migrations;

using Dratavo.IoT.ManagementServer.DataStructures.Settings;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class IOT18714 : Migration
    {
        private void AddTruncationSettings(MigrationBuilder migrationBuilder)
        {
            // The setting is changed through a separate context and saved at once by SaveChanges,
            // so this write is not queued on migrationBuilder and does not appear in a generated
            // migration script.
            var contextFactory = new DbContextFactory();
            var context = contextFactory.CreateNewApplicationDbContext();

            // When no DatabaseTruncationConfig row exists, the method returns without creating
            // one.
            var setting = context.Settings.FirstOrDefault(x => x.Name == "DatabaseTruncationConfig");
            if (setting != null)
            {
                var config = JsonSerializer.Deserialize<DatabaseTruncationConfig>(setting.Json);

                // This replaces any DeviceCertsHistory rule already in the stored JSON. The other
                // properties of the config are kept as they were deserialized.
                config.DeviceCertsHistory = new TruncationSettings()
                {
                    Enabled = true,
                    TimeValue = 1,
                    TimeUnit = TimeUnit.Years,
                    SizeInGb = 0.5,
                    Archive = false
                };

                setting.Json = JsonSerializer.Serialize(config);
                context.SaveChanges();
            }
        }

        private void InitDeviceCertificatesView(MigrationBuilder migrationBuilder)
        {
            // The FULL JOIN keeps certificates with no history and history rows with no
            // certificate, and COALESCE prefers the history value in each column. For example, a
            // certificate with two history rows gives two view rows built from history values. A
            // certificate with no history gives one row built from its own values. Id is a row
            // number ordered by generation time, so it shifts whenever rows are added.
            var viewSql = @"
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
COALESCE (h.DeploymentStatus, d.DeploymentStatus) AS DeploymentStatus

FROM [CertificateHistories] h 
	FULL JOIN [Certificates] c ON h.CertificateId = c.Id
	LEFT JOIN [DeviceToCertificates] d ON c.Id = d.CertificateId";

            // CREATE OR ALTER lets this statement run again without failing when the view already
            // exists.
            migrationBuilder.Sql(viewSql);
        }

        /// <summary>
        /// Drops DeviceCertificatesView and CertificateHistories; the truncation setting is left in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The view is dropped first because it reads from CertificateHistories.
            migrationBuilder.Sql("DROP VIEW IF EXISTS DeviceCertificatesView");

            migrationBuilder.DropTable(
                name: "CertificateHistories",
                schema: "dbo");
        }
    }
}
