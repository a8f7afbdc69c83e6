/*
 * EF Core migration that, when applied, removes the IDPMigrate table through raw SQL; reverting it
 * leaves the schema unchanged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250512202733_IOT-14954")]
    public partial class IOT14954 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Without IF EXISTS, this statement fails when the table is already absent.
            migrationBuilder.Sql("DROP TABLE IDPMigrate");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
