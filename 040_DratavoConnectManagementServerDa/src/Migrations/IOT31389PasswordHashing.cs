/*
 * EF Core migration that seeds a PasswordHashingConfig row in the Settings table with a Balanced
 * strategy on upgrade and deletes it on downgrade.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260617191759_IOT31389-Password-Hashing")]
    public partial class IOT31389PasswordHashing : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF NOT EXISTS guard keeps any existing row and its value, so no duplicate is
            // inserted.
            migrationBuilder.Sql(
                "IF NOT EXISTS (SELECT * FROM [dbo].[Settings] WHERE [Name] = 'PasswordHashingConfig') BEGIN\r\n  INSERT INTO [dbo].[Settings]([Name],[Json])\r\n  VALUES ('PasswordHashingConfig', '{\"strategy\":\"Balanced\"}')\r\nEND");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the row whatever its current Json, including values changed after the
            // upgrade.
            migrationBuilder.Sql(
                "DELETE FROM [dbo].[Settings] WHERE [Name] = 'PasswordHashingConfig'");
        }
    }
}
