/*
 * Reverts an Entity Framework Core migration by dropping six Activity tables from the dbo schema
 * when the database is rolled back past it; the attributes tie it to ApplicationDbContext and
 * supply the identifier EF records in its migrations history.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240906005716_IOT-21409-schema")]
    public partial class IOT21409schema : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each call names the dbo schema explicitly, so the drop targets that schema rather
            // than the connection's default one.
            migrationBuilder.DropTable(name: "ActivityArtefacts", schema: "dbo");

            migrationBuilder.DropTable(name: "ActivityExecutions", schema: "dbo");

            migrationBuilder.DropTable(name: "ActivityActions", schema: "dbo");

            migrationBuilder.DropTable(name: "ActivityTargets", schema: "dbo");

            migrationBuilder.DropTable(name: "ActivityInitiators", schema: "dbo");

            // Activities goes last, after the five other Activity tables are gone.
            migrationBuilder.DropTable(name: "Activities", schema: "dbo");
        }
    }
}
