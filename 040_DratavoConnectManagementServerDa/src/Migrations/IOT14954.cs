/*
 * Entity Framework Core migration that drops the IDPMigrate table with raw SQL when it is applied;
 * it has no matching schema changes to reverse.
 */
using Dratavo.Connect.ManagementServer.Database;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250512202733_IOT-14954")]
    public partial class IOT14954 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Passing false for suppressTransaction runs the statement inside the migration's
            // transaction rather than outside it.
            migrationBuilder.Sql("DROP TABLE IDPMigrate", false);
        }

        /// <summary>
        /// Reverting runs nothing, so the dropped table and its rows are not recreated.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
