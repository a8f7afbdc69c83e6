/*
 * Entity Framework Core migration that adds a nullable integer ExpiryPeriodHours column to
 * dbo.CertificateTemplates in Up and drops it again in Down.
 */
#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240408220722_IOT-18715")]
    public partial class IOT18715 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, rows already in the table get NULL and need no
            // default value.
            migrationBuilder.AddColumn<int>(
                name: "ExpiryPeriodHours",
                table: "CertificateTemplates",
                type: "int",
                schema: "dbo",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the column, so any expiry periods stored in it are lost.
            migrationBuilder.DropColumn(
                name: "ExpiryPeriodHours",
                table: "CertificateTemplates",
                schema: "dbo");
        }
    }
}
