/*
 * Seeds the Settings table with a row named MetatransactionTimeoutConfig whose JSON sets a timeout
 * in milliseconds. Down is empty, so rolling this migration back leaves the row in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240123024551_IOT-18204-Metatransaction")]
    public partial class IOT18204Metatransaction : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // In this verbatim string each doubled quote becomes one quote, so the stored JSON is
            // {"timeoutValueInMs":600000}, which is 600000 ms, or 10 minutes.
            var jsonString = @"
                INSERT INTO [dbo].[Settings] ([Name], [Json]) VALUES (N'MetatransactionTimeoutConfig', N'{""timeoutValueInMs"":600000}')
                ";

            // The insert runs once, when the migration is applied.
            migrationBuilder.Sql(jsonString.Replace("\"", "\""));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
