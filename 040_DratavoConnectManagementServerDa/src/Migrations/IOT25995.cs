/*
 * Entity Framework Core migration that, when applied, runs raw SQL deleting every RULES row whose
 * RuleType is 1; its rollback step executes nothing.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;

    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250704175231_IOT-25995")]
    public partial class IOT25995 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The statement goes straight to the database as SQL, bypassing the EF model and
            // change tracking.
            migrationBuilder.Sql("DELETE RULES WHERE RuleType = 1");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
