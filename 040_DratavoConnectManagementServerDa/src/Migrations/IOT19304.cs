/*
 * An EF Core schema migration that adds an optional text column SFAssetReferenceId to dbo.Licenses
 * on upgrade and removes it on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240215193106_IOT-19304")]
    public partial class IOT19304 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing license rows get NULL and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "SFAssetReferenceId",
                table: "Licenses",
                type: "nvarchar(80)",
                schema: "dbo",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes the column and every value stored in it.
            migrationBuilder.DropColumn(
                name: "SFAssetReferenceId",
                table: "Licenses",
                schema: "dbo");
        }
    }
}
