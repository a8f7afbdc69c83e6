/*
 * An Entity Framework Core migration that drops the RuleText column from dbo.Rules and adds it
 * back on rollback.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20231122191726_IOT-13346")]
public partial class IOT13346 : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Any text stored in this column is discarded, and rolling back does not recover it.
        migrationBuilder.DropColumn(
            name: "RuleText",
            table: "Rules",
            schema: "dbo");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The column comes back nullable, so existing rows can hold null in place of the dropped
        // text.
        migrationBuilder.AddColumn<string>(
            name: "RuleText",
            table: "Rules",
            type: "nvarchar(max)",
            schema: "dbo",
            nullable: true);
    }
}
