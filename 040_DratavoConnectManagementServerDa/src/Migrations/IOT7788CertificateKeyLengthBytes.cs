/*
 * Entity Framework Core migration that adds a nullable integer KeyLengthBytes column to the
 * dbo.ConnectCertificates table on upgrade and removes it again on rollback.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251202130318_IOT-7788-CertificateKeyLengthBytes")]
    public partial class IOT7788CertificateKeyLengthBytes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table need no default value and hold null once this
            // runs.
            migrationBuilder.AddColumn<int>(
                name: "KeyLengthBytes",
                schema: "dbo",
                table: "ConnectCertificates",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up exactly; dropping the column discards any key lengths stored in it.
            migrationBuilder.DropColumn(
                name: "KeyLengthBytes",
                schema: "dbo",
                table: "ConnectCertificates");
        }
    }
}
