/*
 * Seeds two remote-update settings as key/value rows in the ApplicationConfigs table when the
 * migration is applied, and deletes those rows by key when it is rolled back. Both values are
 * stored as text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT19874 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(
                @"INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'paRemoteUpdateMaxAttempts', N'3')");

            // 1800 seconds is 30 minutes.
            migrationBuilder.Sql(
                @"INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'paRemoteUpdateOverallTimeoutSeconds', N'1800')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback matches on the key alone, so it removes every row with that key, whatever
            // its value.
            migrationBuilder.Sql(
                @"DELETE FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'paRemoteUpdateMaxAttempts'");

            migrationBuilder.Sql(
                @"DELETE FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'paRemoteUpdateOverallTimeoutSeconds'");
        }
    }
}
