/*
 * An Entity Framework Core migration that, when applied, adds one configuration row to the
 * ApplicationConfigs table through raw SQL; its Down step makes no changes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250303143740_IOT-23379")]
    public partial class IOT23379 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The insert supplies only the Key and Value columns, and the value is written as the
            // quoted text '240', not as a number.
            migrationBuilder.Sql(@"INSERT INTO [ApplicationConfigs]
    ([Key] ,[Value])
VALUES
    ('ldapUserGroupCacheExpirationMinutes', '240')");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
