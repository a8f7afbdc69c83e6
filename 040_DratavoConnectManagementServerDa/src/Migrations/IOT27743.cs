/*
 * Adds one ApplicationConfigs row when the migration is applied and removes it when it is rolled
 * back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using MigrationAttribute = Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20251010131748_IOT-27743")]
public partial class IOT27743 : global::Microsoft.EntityFrameworkCore.Migrations.Migration
{
    protected override void Up(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // Passing false keeps the insert inside the migration's transaction, and the value is
        // stored as the text '5', not as a number.
        migrationBuilder.Sql("INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'certificateDeployFileActionTimeoutMin', N'5')", false);
    }

    protected override void Down(global::Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // Matches on the key alone, so every row with that key is deleted, not only the one Up
        // added.
        migrationBuilder.Sql("DELETE FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'certificateDeployFileActionTimeoutMin'", false);
    }
}
