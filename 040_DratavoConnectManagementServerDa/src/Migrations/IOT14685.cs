/*
 * Adds a nullable text column for a linked root certificate thumbprint to the
 * dbo.ConnectCertificates table when applied, and removes it when rolled back.
 */
#nullable disable
// ReSharper disable all

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240613212348_IOT-14685")]
    public partial class IOT14685 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column needs no default value, so existing certificate rows get
            // null.
            migrationBuilder.AddColumn<string>("LinkedRootCertificateThumbprint", "ConnectCertificates", "nvarchar(max)", schema: "dbo", nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes Up exactly; any thumbprints stored in the column are lost on rollback.
            migrationBuilder.DropColumn("LinkedRootCertificateThumbprint", "ConnectCertificates", "dbo");
        }
    }
}
