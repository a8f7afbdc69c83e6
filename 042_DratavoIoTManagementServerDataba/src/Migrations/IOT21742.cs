/*
 * An Entity Framework Core migration that reshapes the dbo.FirmwareFiles table. Up renames two
 * columns and adds a text column; Down undoes these steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240912142659_IOT-21742")]
    public partial class IOT21742 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming in place keeps each row's stored values, which dropping and re-adding the
            // column would lose.
            migrationBuilder.RenameColumn(name: "UploadedDate", table: "FirmwareFiles", newName: "LastModified", schema: "dbo");
            migrationBuilder.RenameColumn(name: "FileName", table: "FirmwareFiles", newName: "Name", schema: "dbo");
            // Because the column is nullable, existing rows receive NULL and need no default
            // value.
            migrationBuilder.AddColumn<string>(name: "Extension", table: "FirmwareFiles", type: "nvarchar(max)", nullable: true, schema: "dbo");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored Extension values are lost when rolling back.
            migrationBuilder.DropColumn(name: "Extension", table: "FirmwareFiles", schema: "dbo");
            migrationBuilder.RenameColumn(name: "Name", table: "FirmwareFiles", newName: "FileName", schema: "dbo");
            migrationBuilder.RenameColumn(name: "LastModified", table: "FirmwareFiles", newName: "UploadedDate", schema: "dbo");
        }
    }
}
