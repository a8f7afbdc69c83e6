/*
 * Adds a required integer Category column to dbo.ApiClients, filling existing rows with 0, then
 * sets Category to 1 wherever IsEditable is 1; Down removes the column again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231004141731_IOT-18328")]
    public partial class IOT18328 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>("Category", "ApiClients", "int", schema: "dbo", nullable: false, defaultValue: 0);
            // Must follow AddColumn so the column exists; e.g. a row with IsEditable 1 ends with
            // Category 1, while other rows keep 0.
            migrationBuilder.Sql("UPDATE [ApiClients] SET [Category] = 1 WHERE [IsEditable] = 1");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every Category value set by Up.
            migrationBuilder.DropColumn("Category", "ApiClients", "dbo");
        }
    }
}
