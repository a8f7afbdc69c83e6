/*
 * Adds an integer DisplayedOn column to dbo.DeviceImages when the migration is applied, and drops
 * it again when the migration is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
  [DbContext(typeof(ApplicationDbContext))]
  [Migration("20230803153422_IOT-17702")]
  public partial class IOT17702 : Migration
  {
    protected override void Up(MigrationBuilder migrationBuilder)
    {
      // The column is non-nullable, so the default of 0 gives existing rows a value.
      migrationBuilder.AddColumn<int>(
        name: "DisplayedOn",
        schema: "dbo",
        table: "DeviceImages",
        type: "int",
        nullable: false,
        defaultValue: 0);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
      // Dropping the column discards its stored values, and reapplying Up resets them to 0.
      migrationBuilder.DropColumn(
        name: "DisplayedOn",
        table: "DeviceImages",
        schema: "dbo"
      );
    }
  }
}
