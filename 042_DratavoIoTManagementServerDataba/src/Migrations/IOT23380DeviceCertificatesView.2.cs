/*
 * Adds a database migration that creates a SQL view pairing each certificate's details with the
 * MAC address of the device client it is linked to, and removes that view on rollback. Both
 * directions run raw SQL instead of model-building operations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250211234843_IOT-23380-DeviceCertificatesView")]
    public partial class IOT23380DeviceCertificatesView : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Inner joins leave out any DeviceCertificates row whose certificate or device client
            // has no match. A device with several linked certificates appears once per
            // certificate.
            migrationBuilder.Sql(
                @"CREATE   view dbo.ClientDevicesCertificatesView as 
                select 
                dc.MACAddress,
                c.[CertificateIdentifier],
                c.[SubjectName],
                c.[IssuerName],
                c.[ExpiryDate],
                c.[CreateDate] ,
                c.[KeyUsages]  ,
                c.[EnhancedKeyUsages] ,
                c.[AlternativeSubjectNames],
                c.[ResourceAccess] ,
                c.[AuthorityKeyIdentifier] ,
                c.[BasicConstraintsIsCA],
                c.[BasicConstraintsHasPathLengthConstraint] ,
                c.[BasicConstraintsPathLengthConstraint] 

                from dbo.[DeviceCertificates] ddc
                join dbo.Certificates c on c.Id = ddc.CertificateId 
                join dbo.DeviceClients dc on dc.Id = ddc.DeviceClientId"
            );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets the rollback succeed even when the view has already been dropped.
            migrationBuilder.Sql("DROP VIEW IF EXISTS dbo.ClientDevicesCertificatesView");
        }
    }
}
