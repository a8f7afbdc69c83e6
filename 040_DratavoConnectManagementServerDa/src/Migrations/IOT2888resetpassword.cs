/*
 * An Entity Framework Core migration that adds a nullable PasswordResetJweToken text column to
 * dbo.SecurityUsers in Up and removes it in Down.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241213151400_IOT-2888-reset-password")]
    public partial class IOT2888resetpassword : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing user rows get null and need no default, and
            // nvarchar(max) sets no length cap on the stored token.
            migrationBuilder.AddColumn<string>(
                name: "PasswordResetJweToken",
                schema: "dbo",
                table: "SecurityUsers",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes any tokens stored in it, and they are not restored if Up
            // runs again.
            migrationBuilder.DropColumn(
                name: "PasswordResetJweToken",
                schema: "dbo",
                table: "SecurityUsers");
        }
    }
}
