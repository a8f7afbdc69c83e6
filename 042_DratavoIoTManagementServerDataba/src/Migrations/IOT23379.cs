/*
 * Migration that adds one row to ApplicationConfigs, setting the key
 * ldapUserGroupCacheExpirationMinutes to 240.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250303143740_IOT-23379")]
    public partial class IOT23379 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The value is inserted as the string '240'. Going by the key name, it is a count of
            // minutes, so 240 equals four hours.
            migrationBuilder.Sql("""
INSERT INTO [ApplicationConfigs]
    ([Key] ,[Value])
VALUES
    ('ldapUserGroupCacheExpirationMinutes', '240')
""");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
