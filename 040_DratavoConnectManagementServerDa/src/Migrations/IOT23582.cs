/*
 * EF Core migration that raises the stored transaction timeout in the Settings JSON to at least
 * 120000 ms, and sets it to 60000 ms on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250225183907_IOT-23582")]
    public partial class IOT23582 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only rows below 120000 change, so 90000 becomes 120000 while 180000 stays. A missing
            // key gives NULL, and that row is left alone.
            migrationBuilder.Sql(@"
                UPDATE [dbo].[Settings]
                SET [Json] = JSON_MODIFY([Json], '$.timeoutValueInMs', 120000)
                WHERE [Name] = 'TransactionTimeoutConfig'
                AND CAST(JSON_VALUE([Json], '$.timeoutValueInMs') AS int) < 120000;
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No value filter here, so every TransactionTimeoutConfig row gets 60000, including
            // ones that were above 120000 before Up.
            migrationBuilder.Sql(@"
                UPDATE [dbo].[Settings]
                SET [Json] = JSON_MODIFY([Json], '$.timeoutValueInMs', 60000)
                WHERE [Name] = 'TransactionTimeoutConfig'
            ");
        }
    }
}
