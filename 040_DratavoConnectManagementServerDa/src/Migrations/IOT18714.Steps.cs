/*
 * Part of a schema migration. One helper rewrites the stored truncation configuration JSON to add
 * a retention policy for device certificate history. Another creates a view that merges
 * certificate history rows with current certificates and their device links. Down drops that view
 * and then the history table. The settings helper ignores the migration builder and writes through
 * its own database context, while the view helper emits SQL through the builder.
 */
using System.Linq;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Text.Json;
using Dratavo.Connect.ManagementServer.WebEntities;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT18714 : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        private void AddTruncationSettings(MigrationBuilder migrationBuilder)
        {
            // The settings row is read and saved through a separate context at the moment this
            // method runs, rather than being queued on the migration builder.
            var dbFactory = new DbContextFactory();
            var dbContext = dbFactory.CreateNewApplicationDbContext();
            var setting = dbContext.Settings.FirstOrDefault(x => x.Name == "DatabaseTruncationConfig");
            // If no row named DatabaseTruncationConfig exists, nothing is written and no default
            // setting is created.
            if(setting != null)
            {
                var jsonConfig = JsonSerializer.Deserialize<DatabaseTruncationConfig>(setting.Json);
                // Any existing DeviceCertsHistory entry is overwritten with an enabled policy of
                // one year or 0.5 GB and no archiving.
                jsonConfig.DeviceCertsHistory = new TruncationSettings { Enabled = true, TimeValue = 1, TimeUnit = TimeUnit.Year, SizeInGb = 0.5, Archive = false };
                setting.Json = JsonSerializer.Serialize(jsonConfig);
                dbContext.SaveChanges();
            }
        }

        private void InitDeviceCertificatesView(MigrationBuilder migrationBuilder)
        {
            // FULL JOIN keeps certificates without history as well as history rows whose
            // certificate is gone, and COALESCE prefers history values. For example, a certificate
            // with two history rows gives two view rows carrying history values, while one with no
            // history gives one row of its own values. Id is a row number ordered by generation
            // time, so it shifts as rows change.
            var s = @"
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
            // CREATE OR ALTER replaces an existing view instead of failing.
            migrationBuilder.Sql(s);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The view reads CertificateHistories, so it is dropped before the table. IF EXISTS
            // lets Down run even when the view is absent.
            migrationBuilder.Sql("DROP VIEW IF EXISTS DeviceCertificatesView");

            migrationBuilder.DropTable(
                name: "CertificateHistories",
                schema: "dbo");
        }
    }
}
