/*
 * Adds one setting row to the ApplicationConfigs table when the migration is applied and removes
 * it by key when it is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250127152327_IOT-23014")]
    public partial class IOT23014 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Stores the value as the Unicode string '5', not a number.
            migrationBuilder.Sql(@"INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'activityTrackingDbSyncIntervalSeconds', N'5')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Matches on key only, so rollback deletes every row with this key, including any
            // whose value was changed after the upgrade.
            migrationBuilder.Sql(@"DELETE FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'activityTrackingDbSyncIntervalSeconds'");
        }
    }
}
