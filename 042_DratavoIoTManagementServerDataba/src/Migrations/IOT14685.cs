/*
 * Entity Framework Core migration that adds a thumbprint column to dbo.ConnectCertificates in Up
 * and removes it in Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240613212348_IOT-14685")]
    public partial class IOT14685 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            // The column is nullable, so existing rows get NULL and the table needs no default
            // value.
            migrationBuilder.AddColumn<string>(
                name: "LinkedRootCertificateThumbprint",
                schema: "dbo",
                table: "ConnectCertificates",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes any thumbprints stored in it, and Up does not restore
            // them.
            migrationBuilder.DropColumn(
               name: "LinkedRootCertificateThumbprint",
               schema: "dbo",
               table: "ConnectCertificates");
        }
    }
}
