/*
 * Schema migration that adds a required integer Purpose column to dbo.ProtocolAdapters and seeds a
 * PrintServerConfig row in dbo.Settings; rolling back removes only the column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251217163803_IOT-29171")]
    /// <inheritdoc />
    public partial class IOT29171 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing adapter rows receive the default 0.
            migrationBuilder.AddColumn<int>(
                name: "Purpose",
                schema: "dbo",
                table: "ProtocolAdapters",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The IF NOT EXISTS guard leaves any existing PrintServerConfig row untouched; the
            // doubled quotes yield JSON with a null Host and Port 0.
            migrationBuilder.Sql(
                @"IF NOT EXISTS (SELECT * FROM [dbo].[Settings] WHERE [Name] = 'PrintServerConfig') BEGIN
  INSERT INTO [dbo].[Settings]([Name],[Json])
  VALUES ('PrintServerConfig', '{""Host"":null,""Port"":0}')
END"
            );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The seeded Settings row is not deleted here, so it remains after rollback.
            migrationBuilder.DropColumn(
                name: "Purpose",
                schema: "dbo",
                table: "ProtocolAdapters");
        }
    }
}
