/*
 * Entity Framework Core migration that reshapes the dbo.FirmwareFiles table: Up renames two
 * columns and adds a nullable Extension column, and Down undoes those steps in reverse order so
 * the table returns to its earlier shape.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240912142659_IOT-21742")]
    /// <inheritdoc />
    public partial class IOT21742 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // RenameColumn keeps each row's existing value, where dropping and re-adding the
            // column would lose it.
            migrationBuilder.RenameColumn(
                name: "UploadedDate",
                table: "FirmwareFiles",
                newName: "LastModified",
                schema: "dbo");

            migrationBuilder.RenameColumn(
                name: "FileName",
                table: "FirmwareFiles",
                newName: "Name",
                schema: "dbo");

            // Being nullable lets the column be added to a table that already has rows, which
            // simply get null, so no default value is given.
            migrationBuilder.AddColumn<string>(
                name: "Extension",
                table: "FirmwareFiles",
                type: "nvarchar(max)",
                nullable: true,
                schema: "dbo");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any Extension values stored since Up ran.
            migrationBuilder.DropColumn(
                name: "Extension",
                table: "FirmwareFiles",
                schema: "dbo");

            // These renames restore the earlier column names while keeping the data in them.
            migrationBuilder.RenameColumn(
                name: "Name",
                table: "FirmwareFiles",
                newName: "FileName",
                schema: "dbo");

            migrationBuilder.RenameColumn(
                name: "LastModified",
                table: "FirmwareFiles",
                newName: "UploadedDate",
                schema: "dbo");
        }
    }
}
