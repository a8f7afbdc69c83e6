using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250225183907_IOT-23582")]
    public partial class IOT23582 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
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
            migrationBuilder.Sql(@"
                UPDATE [dbo].[Settings]
                SET [Json] = JSON_MODIFY([Json], '$.timeoutValueInMs', 60000)
                WHERE [Name] = 'TransactionTimeoutConfig'
            ");
        }
    }
}
