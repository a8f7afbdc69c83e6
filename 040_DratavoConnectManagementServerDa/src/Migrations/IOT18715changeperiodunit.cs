/*
 * An Entity Framework Core migration that renames the expiry column of CertificateTemplates in the
 * dbo schema: Up renames it from hours to days, and Down renames it back.
 */
namespace Dratavo.Connect.ManagementServer.Database.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240425195145_IOT-18715-change-period-unit")]
public partial class IOT18715changeperiodunit : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Only the name changes, and the stored numbers stay as they are.
        migrationBuilder.RenameColumn(
            name: "ExpiryPeriodHours",
            table: "CertificateTemplates",
            newName: "ExpiryPeriodDays",
            schema: "dbo");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Exactly mirrors Up, so running Down after Up restores the original column name.
        migrationBuilder.RenameColumn(
            name: "ExpiryPeriodDays",
            table: "CertificateTemplates",
            newName: "ExpiryPeriodHours",
            schema: "dbo");
    }
}
