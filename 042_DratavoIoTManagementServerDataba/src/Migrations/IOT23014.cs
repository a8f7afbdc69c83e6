/*
 * Entity Framework Core migration that adds one application setting row on upgrade and removes it
 * on rollback, with both steps matching on the same key.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250127152327_IOT-23014")]
    public partial class IOT23014 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The interval is stored as the text N'5', so readers must parse it as a number.
            migrationBuilder.Sql("INSERT INTO [dbo].[ApplicationConfigs] ([Key], [Value]) VALUES (N'activityTrackingDbSyncIntervalSeconds', N'5')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Matches on the key alone, so the row is removed whatever its value has become.
            migrationBuilder.Sql("DELETE FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'activityTrackingDbSyncIntervalSeconds'");
        }
    }
}
