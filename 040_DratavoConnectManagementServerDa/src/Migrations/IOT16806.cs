/*
 * An EF Core migration for ApplicationDbContext: Up adds an optional text column of up to 1024
 * characters to dbo.PropertyBasedGroupMapings, and Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231129170819_IOT-16806")]
    public partial class IOT16806 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column needs no default, so existing rows simply hold NULL;
            // maxLength matches the declared nvarchar(1024).
            migrationBuilder.AddColumn<string>(
                name: "AutoNameTemplate",
                schema: "dbo",
                table: "PropertyBasedGroupMapings",
                type: "nvarchar(1024)",
                maxLength: 1024,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the column along with any values stored in it.
            migrationBuilder.DropColumn(
                name: "AutoNameTemplate",
                schema: "dbo",
                table: "PropertyBasedGroupMapings");
        }
    }
}
