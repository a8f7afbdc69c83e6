/*
 * Seeds a default rate-limiting configuration row into the Settings table as an Entity Framework
 * Core migration. Up inserts the row only if none with that name exists. Down is empty, so rolling
 * back leaves the row in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250815132720_IOT-26228")]
    public partial class IOT26228 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF NOT EXISTS guard leaves an existing row untouched, so a value that is already
            // there is neither overwritten nor duplicated. The email, sms and slack entries each
            // allow 30 permits per one-second window, with a batch size of 1000. Passing false
            // keeps the statement inside the migration's transaction.
            migrationBuilder.Sql(
            """
                IF NOT EXISTS (SELECT 1 FROM [Settings] WHERE [Name] = N'RateLimitingConfig')
                BEGIN
                    INSERT INTO [Settings] ([Name], [Json]) VALUES
                    (N'RateLimitingConfig', N'{"email":{"name":"EmailRateLimiter","maxBatchSize":1000,"permitLimit":30,"window":"00:00:01","isEnabled":true},"sms":{"name":"SmsRateLimiter","maxBatchSize":1000,"permitLimit":30,"window":"00:00:01","isEnabled":true},"slack":{"name":"SlackRateLimiter","maxBatchSize":1000,"permitLimit":30,"window":"00:00:01","isEnabled":true}}')
                END
            """, false);
        }


        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
