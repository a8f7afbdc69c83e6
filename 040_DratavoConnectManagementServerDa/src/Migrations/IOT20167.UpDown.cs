/*
 * Moves a stored property's device type from a single DeviceTypeId column on StoredProperties into
 * a separate link table, so one property can belong to several device types. Up creates the link
 * table and its indexes, copies each property's current device type into it, and only then removes
 * the old foreign key and column. The copy has to run before the column is dropped, or the
 * existing assignments would be lost. Down reverses these steps and rebuilds the single column
 * from the link rows.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT20167 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row pairs one stored property with one device type. A property gets one row per
            // device type, and the Id comes from an identity that starts at 1 and steps by 1.
            migrationBuilder.CreateTable(
                name: "StoredPropertyDeviceTypes",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    StoredPropertyId = table.Column<int>(type: "int", nullable: false),
                    DeviceTypeId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_dbo.StoredPropertyDeviceTypes", x => x.Id);
                    // Because of the cascade, deleting a device type also deletes its link rows.
                    table.ForeignKey(
                        name: "FK_dbo.StoredPropertyDeviceType_dbo.DeviceTypes_DeviceTypeId",
                        column: x => x.DeviceTypeId,
                        principalSchema: "dbo",
                        principalTable: "DeviceTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a stored property likewise removes all of its link rows.
                    table.ForeignKey(
                        name: "FK_dbo.StoredPropertyDeviceType_dbo.StoredProperties_StoredPropertyId",
                        column: x => x.StoredPropertyId,
                        principalSchema: "dbo",
                        principalTable: "StoredProperties",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index and the next one serve lookups from either side of the link, including
            // the lookups made by the cascade deletes.
            migrationBuilder.CreateIndex(
                name: "IX_StoredPropertyDeviceTypes_DeviceTypeId",
                schema: "dbo",
                table: "StoredPropertyDeviceTypes",
                column: "DeviceTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_StoredPropertyDeviceTypes_StoredPropertyId",
                schema: "dbo",
                table: "StoredPropertyDeviceTypes",
                column: "StoredPropertyId");

            // Copies one link row per existing property. For example, property 7 with DeviceTypeId
            // 3 becomes the row (StoredPropertyId 7, DeviceTypeId 3), and the identity assigns
            // that row's Id.
            migrationBuilder.Sql(@"INSERT INTO [StoredPropertyDeviceTypes] (StoredPropertyId, DeviceTypeId)
              SELECT Id, DeviceTypeId FROM [StoredProperties];");

            // The constraint is dropped before the column because SQL Server will not drop a
            // column that a foreign key still references.
            migrationBuilder.DropForeignKey(
                name: "FK_dbo.StoredProperties_dbo.DeviceTypes_DeviceTypeId",
                schema: "dbo",
                table: "StoredProperties");

            // From here on, a property's device types are held only in the link table.
            migrationBuilder.DropColumn(
                name: "DeviceTypeId",
                schema: "dbo",
                table: "StoredProperties");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows first receive the default 0, and are then
            // given a device type from their link rows. Rows with no link rows keep 0.
            migrationBuilder.AddColumn<int>(
                name: "DeviceTypeId",
                schema: "dbo",
                table: "StoredProperties",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // A property linked to several device types cannot be represented in one column, so it
            // keeps only the lowest device type Id.
            migrationBuilder.Sql(@"UPDATE sp SET DeviceTypeId = l.DeviceTypeId FROM [StoredProperties] sp
              INNER JOIN (SELECT StoredPropertyId, MIN(DeviceTypeId) AS DeviceTypeId FROM [StoredPropertyDeviceTypes]
              GROUP BY StoredPropertyId) l ON l.StoredPropertyId = sp.Id;");

            // Rolling back then discards every link row.
            migrationBuilder.DropTable(
                name: "StoredPropertyDeviceTypes",
                schema: "dbo");

            // No onDelete is given here, so this key uses EF Core's default NoAction instead of
            // the cascade that the link table's keys use.
            migrationBuilder.AddForeignKey(
                name: "FK_dbo.StoredProperties_dbo.DeviceTypes_DeviceTypeId",
                schema: "dbo",
                table: "StoredProperties",
                column: "DeviceTypeId",
                principalSchema: "dbo",
                principalTable: "DeviceTypes",
                principalColumn: "Id");
        }
    }
}
