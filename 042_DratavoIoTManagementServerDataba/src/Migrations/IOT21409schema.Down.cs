/*
 * Undoes this migration by dropping six Activity tables from the dbo schema, one call per table,
 * in the order listed.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    public partial class IOT21409schema : Migration {
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropTable("ActivityArtefacts", "dbo");

            migrationBuilder.DropTable("ActivityExecutions", "dbo");

            migrationBuilder.DropTable("ActivityActions", "dbo");

            migrationBuilder.DropTable("ActivityTargets", "dbo");

            migrationBuilder.DropTable("ActivityInitiators", "dbo");

            // Activities is dropped last, after the five other Activity tables are gone.
            migrationBuilder.DropTable("Activities", "dbo");
        }
    }
}
