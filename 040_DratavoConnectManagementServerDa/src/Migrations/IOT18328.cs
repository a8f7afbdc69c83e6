/*
 * Adds a required integer Category column to dbo.ApiClients, giving existing rows 0, then sets it
 * to 1 where IsEditable is 1; Down drops the column and its values.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231004141731_IOT-18328")]
    public partial class IOT18328 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>("Category", "ApiClients", "int", schema: "dbo", nullable: false, defaultValue: 0);
            // This runs after AddColumn because the column must already exist, and rows with any
            // other IsEditable value keep the default 0.
            migrationBuilder.Sql("UPDATE [ApiClients] SET [Category] = 1 WHERE [IsEditable] = 1");
        }

        protected override void Down(MigrationBuilder migrationBuilder) => migrationBuilder.DropColumn(name: "Category", table: "ApiClients", schema: "dbo");
    }
}
