/*
 * Schema migration for dbo.ConnectCertificates: Up adds a required integer KeyAlgorithm column and
 * renames KeyLengthBytes to KeyLengthBits, and Down undoes both changes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251217143856_IOT-7788AddKeyAlgorithmColumn")]
    public partial class IOT7788AddKeyAlgorithmColumn : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so rows already in the table get the default 0 when it
            // is added.
            migrationBuilder.AddColumn<int>(
                name: "KeyAlgorithm",
                schema: "dbo",
                table: "ConnectCertificates",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Only the column name changes; the stored numbers stay as they are.
            migrationBuilder.RenameColumn(
                name: "KeyLengthBytes",
                schema: "dbo",
                table: "ConnectCertificates",
                newName: "KeyLengthBits");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored KeyAlgorithm value, so running Up again
            // starts each row at 0.
            migrationBuilder.DropColumn(
                name: "KeyAlgorithm",
                schema: "dbo",
                table: "ConnectCertificates");

            // Restores the earlier column name without touching its values.
            migrationBuilder.RenameColumn(
                name: "KeyLengthBits",
                schema: "dbo",
                table: "ConnectCertificates",
                newName: "KeyLengthBytes");
        }
    }
}
