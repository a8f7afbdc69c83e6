/*
 * Seeds a RateLimitingConfig row into the Settings table when the migration is applied, giving
 * email, SMS and Slack identical limiter settings stored as JSON.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20250815132720_IOT-26228")]
public partial class IOT26228 : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The IF NOT EXISTS guard leaves any existing RateLimitingConfig row, edited or not,
        // untouched rather than duplicating it; each channel allows 30 permits per one-second
        // window and batches of up to 1000.
        migrationBuilder.Sql(@"    IF NOT EXISTS (SELECT 1 FROM [Settings] WHERE [Name] = N'RateLimitingConfig')
    BEGIN
        INSERT INTO [Settings] ([Name], [Json]) VALUES
        (N'RateLimitingConfig', N'{""email"":{""name"":""EmailRateLimiter"",""maxBatchSize"":1000,""permitLimit"":30,""window"":""00:00:01"",""isEnabled"":true},""sms"":{""name"":""SmsRateLimiter"",""maxBatchSize"":1000,""permitLimit"":30,""window"":""00:00:01"",""isEnabled"":true},""slack"":{""name"":""SlackRateLimiter"",""maxBatchSize"":1000,""permitLimit"":30,""window"":""00:00:01"",""isEnabled"":true}}')
    END");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
