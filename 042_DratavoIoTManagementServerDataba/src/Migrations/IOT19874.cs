/*
 * Adds two remote update settings as key and value rows in the ApplicationConfigs table when the
 * migration is applied, and deletes them by key when it is rolled back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240726123322_IOT-19874")]
public partial class IOT19874 : Migration
{
    /// <summary>
    /// Both values are written as Unicode string literals, so the numbers 3 and 1800 are stored as
    /// text.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql("INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'paRemoteUpdateMaxAttempts', N'3')");
        migrationBuilder.Sql("INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'paRemoteUpdateOverallTimeoutSeconds', N'1800')");
    }

    /// <summary>
    /// Each delete removes every row with that key, not only the rows that Up inserted.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql("DELETE FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'paRemoteUpdateMaxAttempts'");
        migrationBuilder.Sql("DELETE FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'paRemoteUpdateOverallTimeoutSeconds'");
    }
}
