/*
 * EF Core migration that rewrites the seeded RemoteApplication row with Id 22. Up sets a new
 * checksum, publisher and version 0.0.52, and Down puts back the earlier checksum, publisher and
 * version 0.0.16.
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
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The row is matched on Id alone. The two date columns are written as null, so any
            // dates the row already holds are cleared.
            migrationBuilder.UpdateData(
                table: "RemoteApplication",
                keyColumn: "Id",
                keyValue: 22,
                columns: new[] { "Checksum", "DatePublished", "LastLiveUpdateDate", "Publisher", "Version" },
                values: new object[] { "6425340783cf4abd8a371bdefb283162cd8584eadae4789d422fc49605138230", null, null, "DRATAVO Inc.", "0.0.52" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This writes the same five columns as Up, so it reverses Up's change. Both date
            // columns are set to null here too, so dates that existed before Up ran are not
            // restored.
            migrationBuilder.UpdateData(
                table: "RemoteApplication",
                keyColumn: "Id",
                keyValue: 22,
                columns: new[] { "Checksum", "DatePublished", "LastLiveUpdateDate", "Publisher", "Version" },
                values: new object[] { "d1fb101efddd8adefe082dd49b079d6ce88a1f2c4ebccff57ebb40ccbd64aa7f", null, null, "DRATAVO Corporation", "0.0.16" });
        }
    }
}
