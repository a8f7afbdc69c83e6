/*
 * EF Core schema migration that adds an optional SFAssetReferenceId text column to dbo.Licenses
 * when applied and removes it on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240215193106_IOT-19304")]
    public partial class IOT19304 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing license rows stay valid without a default value; stored values
            // are capped at 80 characters.
            migrationBuilder.AddColumn<string>(
                name: "SFAssetReferenceId",
                schema: "dbo",
                table: "Licenses",
                type: "nvarchar(80)",
                nullable: true);

        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up exactly; any reference ids already stored are lost when the column is
            // dropped.
            migrationBuilder.DropColumn(
                name: "SFAssetReferenceId",
                schema: "dbo",
                table: "Licenses");
        }
    }
}
