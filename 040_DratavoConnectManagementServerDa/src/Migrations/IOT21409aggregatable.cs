/*
 * Adds a non-nullable bit column named Aggregatable to the dbo.Activities table when migrating
 * forward, and drops it again when this migration is reverted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations {
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241009230346_IOT-21409-aggregatable")]
    public partial class IOT21409aggregatable : Migration {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder) {
            // The default of false fills the column for rows that already exist, which lets a NOT
            // NULL column be added to a table that has data.
            migrationBuilder.AddColumn<bool>(
                name: "Aggregatable",
                schema: "dbo",
                table: "Activities",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Any values stored in the column are lost on rollback.
            migrationBuilder.DropColumn(
                name: "Aggregatable",
                schema: "dbo",
                table: "Activities");
        }
    }
}
