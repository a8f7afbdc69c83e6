/*
 * EF Core migration whose Up step clears TransitionStateJson on every RULES row, while Down leaves
 * the data unchanged.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260205184617_IOT-29534-RE-mem")]
    
    public partial class IOT29534REmem : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // With no WHERE clause every row is affected, and passing true as suppressTransaction
            // runs the statement outside the migration's transaction.
            migrationBuilder.Sql(@"UPDATE RULES SET TransitionStateJson = NULL", true);
        }

        /// <summary>
        /// Cleared JSON values cannot be restored, so rolling back changes nothing.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
