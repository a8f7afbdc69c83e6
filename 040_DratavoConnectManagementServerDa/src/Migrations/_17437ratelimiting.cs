/*
 * Seeds a default API rate-limit setting into the ApplicationConfigs table as one JSON value,
 * stored under the key apiRateLimit, when this migration is applied.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251030181217_17437-rate-limiting")]
    public partial class _17437ratelimiting : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF NOT EXISTS guard leaves any existing apiRateLimit row unchanged. Doubled
            // quotes in the verbatim string become plain quotes in the JSON. The Common chain
            // allows 20000 requests per 10000 ms window, Authentication allows 3000, and
            // FileStoreIo caps concurrency at 10000.
            migrationBuilder.Sql(@"IF NOT EXISTS (SELECT * FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'apiRateLimit')
BEGIN
  INSERT INTO [dbo].[ApplicationConfigs]([Key],[Value])
  VALUES ('apiRateLimit', '{""LogDetectedIPs"":false,""CustomForwardedForHeaderName"":"""",""LimitersChains"":{""Common"":{""Limiters"":[{""TypeId"":""FixedWindowRateLimiter"",""RequestsProcessingThreshold"":20000,""WindowDurationMs"":10000,""MaxQueuedPendingRequests"":20000}]},""Authentication"":{""Limiters"":[{""TypeId"":""FixedWindowRateLimiter"",""RequestsProcessingThreshold"":3000,""WindowDurationMs"":10000,""MaxQueuedPendingRequests"":3000}]},""FileStoreIo"":{""Limiters"":[{""TypeId"":""ConcurrencyLimiter"",""RequestsProcessingThreshold"":10000,""MaxQueuedPendingRequests"":20000}]}}}')
END", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
