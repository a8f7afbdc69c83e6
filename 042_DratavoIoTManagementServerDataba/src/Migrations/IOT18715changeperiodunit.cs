/*
 * Entity Framework Core migration that renames the ExpiryPeriodHours column of
 * dbo.CertificateTemplates to ExpiryPeriodDays, and renames it back on rollback; stored numbers
 * are left unchanged.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240425195145_IOT-18715-change-period-unit")]
    public partial class IOT18715changeperiodunit : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The arguments are named, so their order is free: name is the current column and
            // newName the column it becomes.
            migrationBuilder.RenameColumn(
                schema: "dbo",
                newName:"ExpiryPeriodDays",
                table: "CertificateTemplates",
                name: "ExpiryPeriodHours");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This is the reverse of Up, with name and newName swapped.
            migrationBuilder.RenameColumn(
                schema: "dbo",
                newName:"ExpiryPeriodHours",
                name: "ExpiryPeriodDays",
                table: "CertificateTemplates");
        }
    }
}
