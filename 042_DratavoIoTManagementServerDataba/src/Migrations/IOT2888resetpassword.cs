/*
 * An Entity Framework Core migration that adds a nullable PasswordResetJweToken text column to
 * dbo.SecurityUsers in Up and drops it in Down, so the two steps undo each other.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241213151400_IOT-2888-reset-password")]
    public partial class IOT2888resetpassword : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column can be added to a table with existing rows without a
            // default value; those rows hold NULL.
            migrationBuilder.AddColumn<string>(
                name: "PasswordResetJweToken",
                schema: "dbo",
                table: "SecurityUsers",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any values stored in this column are lost when the migration is rolled back.
            migrationBuilder.DropColumn(
                name: "PasswordResetJweToken",
                schema: "dbo",
                table: "SecurityUsers");
        }
    }
}
