/*
 * An Entity Framework Core migration for ApplicationDbContext whose upgrade runs one raw SQL
 * delete, while its rollback is empty.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database.Context;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250704175231_IOT-25995")]
    /// <inheritdoc />
    public partial class IOT25995 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The text is sent to the database unchanged, and removes every RULES row with
            // RuleType 1; Down does not restore them.
            migrationBuilder.Sql("DELETE RULES WHERE RuleType = 1");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
