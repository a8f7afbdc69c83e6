/*
 * Supplies the rollback step of an Entity Framework Core migration.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.Common;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public partial class InitialMigration3 : Migration
    {

        /// <summary>
        /// The empty body means reverting this migration leaves the database schema unchanged.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
