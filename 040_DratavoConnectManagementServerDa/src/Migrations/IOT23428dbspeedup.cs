/*
 * Adds a composite index on DeviceStateValues through raw SQL, keyed by DeviceId then PropertyId.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;


namespace Dratavo.Connect.ManagementServer.Database.Migrations;


[DbContext(typeof(ApplicationDbContext))]
[Migration("20250214182210_IOT-23428-db-speedup")]
public partial class IOT23428dbspeedup : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Column order matters: the index can serve lookups filtering on DeviceId alone or on
        // DeviceId with PropertyId, but not on PropertyId alone.
        migrationBuilder.Sql("CREATE INDEX IX_DeviceId_PropertyId ON DeviceStateValues (DeviceId, PropertyId)");
    }

    /// <summary>
    /// Reverting this migration leaves the index in place.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
