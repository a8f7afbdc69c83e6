/*
 * Entity Framework Core migration that drops RuleText from dbo.Rules on upgrade and re-adds it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231122191726_IOT-13346")]
    public partial class IOT13346 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping discards the stored text; rolling back cannot restore it.
            migrationBuilder.DropColumn(
                name: "RuleText",
                table: "Rules",
                schema: "dbo");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing rows can take the column without a default; after rollback
            // every row holds null.
            migrationBuilder.AddColumn<string>(
                name: "RuleText",
                table: "Rules",
                type: "nvarchar(max)",
                schema: "dbo",
                nullable: true);
        }
    }
}
