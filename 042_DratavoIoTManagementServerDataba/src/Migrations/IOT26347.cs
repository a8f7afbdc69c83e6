/*
 * Redefines the SQL Server view DeviceCertificatesView so that it lists certificate history rows
 * and live certificates as separate rows instead of merging them with a full join. Up builds the
 * view from three common table expressions whose outputs are concatenated, and Down restores the
 * earlier join-and-coalesce definition. Both directions use ALTER VIEW, so the view must already
 * exist when either runs, and both keep the same column names and order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.IoT.ManagementServer.Database;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250912182334_IOT-26347")]
    public partial class IOT26347 : Migration
    {
        /// <summary>
        /// Applies the union-based view. A certificate that has any row in CertificateHistories is
        /// represented only by its history rows, and one with none is represented by its live row.
        /// For example, certificate 5 with two history rows yields two view rows, both taken
        /// entirely from history with no values from Certificates. Certificate 7 with no history
        /// and links to two devices yields two rows, one per DeviceToCertificates link.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CTE_History passes history columns through as stored, so a NULL there stays NULL in
            // the view. CTE_Current fills device and template columns through left joins, sets
            // DeploymentStatus to 0 when no link exists and sets DeletedDateTime to NULL. The NOT
            // EXISTS filter keeps any certificate from appearing in both sets. UNION ALL needs
            // both column lists in the same order and with compatible types, so a column added to
            // one CTE must be added to the other. Id is a ROW_NUMBER over GeneratedDateTime
            // computed on every query, so a given row's Id can shift as rows are inserted.
            string Query = @"ALTER VIEW [dbo].[DeviceCertificatesView] AS
WITH CTE_History AS
(
	SELECT 
		h.CertificateId AS CertificateId, 
		h.TemplateId AS TemplateId, 
		h.CertificateLocation AS CertificateLocation, 
		h.KeyLocation AS KeyLocation, 
		h.KeyPassword AS KeyPassword,
		h.Format AS Format, 
		h.Thumbprint AS Thumbprint, 
		h.IssuedBy AS IssuedBy, 
		h.CommonName AS CommonName,
		h.GeneratedDateTime AS GeneratedDateTime,
		h.ExpirationDateTime AS ExpirationDateTime,
		h.Description AS Description,
		h.Category AS Category,
		h.RevocationReason AS RevocationReason,
		h.RevocationStatus AS RevocationStatus,
		h.RevocationDateTime AS RevocationDateTime,
		h.SerialNumber AS SerialNumber,
		h.SubjectAlternativeNames AS SubjectAlternativeNames,
		h.IsRenewed AS IsRenewed,
		h.RenewOfCertificateId AS RenewOfCertificateId,
		h.RenewDate AS RenewDate,
		h.DeployDate AS DeployDate,
		h.ErrorMessage AS ErrorMessage,
		h.DeleteOnDeploy AS DeleteOnDeploy,
		h.DeviceId AS DeviceId,
		h.AssociationDateTime AS AssociationDateTime,
		h.DeploymentDateTime AS DeploymentDateTime,
		h.DeploymentStatus AS DeploymentStatus,
		h.TemplateName AS TemplateName,
		h.DeletedDateTime AS DeletedDateTime
	FROM [CertificateHistories] h 
),
CTE_Current AS (
	SELECT 
		c.Id AS CertificateId, 
		c.TemplateId AS TemplateId, 
		c.CertificateLocation AS CertificateLocation, 
		c.KeyLocation AS KeyLocation, 
		c.KeyPassword AS KeyPassword,
		c.[Format] AS [Format], 
		c.Thumbprint AS Thumbprint, 
		c.IssuedBy AS IssuedBy, 
		c.CommonName AS CommonName,
		c.GeneratedDateTime AS GeneratedDateTime,
		c.ExpirationDateTime AS ExpirationDateTime,
		c.Description AS Description,
		c.Category AS Category,
		c.RevocationReason AS RevocationReason,
		c.RevocationStatus AS RevocationStatus,
		c.RevocationDateTime AS RevocationDateTime,
		c.SerialNumber AS SerialNumber,
		c.SubjectAlternativeNames AS SubjectAlternativeNames,
		c.IsRenewed AS IsRenewed,
		c.RenewOfCertificateId AS RenewOfCertificateId,
		c.RenewDate AS RenewDate,
		c.DeployDate AS DeployDate,
		c.ErrorMessage AS ErrorMessage,
		c.DeleteOnDeploy AS DeleteOnDeploy,
		d.DeviceId AS DeviceId,
		d.AssociationDateTime AS AssociationDateTime,
		d.DeploymentDateTime AS DeploymentDateTime,
		ISNULL(d.DeploymentStatus, 0) AS DeploymentStatus,
		ct.Name AS TemplateName,
		NULL AS DeletedDateTime
	FROM [Certificates] 
		c
	LEFT JOIN [DeviceToCertificates] 
		d ON 
		d.CertificateId = c.Id
	LEFT JOIN [CertificateTemplates] 
		ct ON 
		ct.Id = c.TemplateId
	WHERE NOT EXISTS 
	(
		SELECT 1 FROM [CertificateHistories] h WHERE h.CertificateId = c.Id
	)
)
,CTE_JoinWithHistory AS (
	SELECT CertificateId,TemplateId,CertificateLocation,KeyLocation,KeyPassword,[Format],Thumbprint,IssuedBy,CommonName,GeneratedDateTime,ExpirationDateTime,[Description],Category,RevocationReason,RevocationStatus,RevocationDateTime,SerialNumber,SubjectAlternativeNames,IsRenewed,RenewOfCertificateId,RenewDate,DeployDate,ErrorMessage,DeleteOnDeploy,DeviceId,AssociationDateTime,DeploymentDateTime,DeploymentStatus,TemplateName,DeletedDateTime FROM CTE_History
UNION ALL
	SELECT CertificateId,TemplateId,CertificateLocation,KeyLocation,KeyPassword,[Format],Thumbprint,IssuedBy,CommonName,GeneratedDateTime,ExpirationDateTime,[Description],Category,RevocationReason,RevocationStatus,RevocationDateTime,SerialNumber,SubjectAlternativeNames,IsRenewed,RenewOfCertificateId,RenewDate,DeployDate,ErrorMessage,DeleteOnDeploy,DeviceId,AssociationDateTime,DeploymentDateTime,DeploymentStatus,TemplateName,DeletedDateTime FROM CTE_Current
)
SELECT 
	CAST(ROW_NUMBER() OVER (ORDER BY h.GeneratedDateTime) AS int) AS Id,
	h.*
FROM CTE_JoinWithHistory h";
            // Sends the statement as raw SQL, so the EF model snapshot is not changed by this
            // migration.
            migrationBuilder.Sql(Query);
        }

        /// <summary>
        /// Reverts to the previous definition, in which history and live certificates are matched
        /// on CertificateId by a full join and each column prefers the history value.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The device and template joins hang off c, so for a history row every device link of
            // its certificate produces a separate row, with DeviceId falling back to the link's
            // value only when the history value is NULL. A history row whose certificate no longer
            // exists in Certificates still appears, with the device and template values from the
            // history row alone. DeploymentStatus falls back to 0 when neither source has a value.
            string Query = @"ALTER VIEW [dbo].[DeviceCertificatesView] AS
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
            // Executed as raw SQL; the model snapshot is unaffected in this direction as well.
            migrationBuilder.Sql(Query);
        }
    }
}
