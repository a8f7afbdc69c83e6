/*
 * Up creates a table that maps a device and a protocol instance to an optional API-side device id,
 * indexes it and fills it from the existing Devices rows. It then defines a table-valued type with
 * the same four columns. Down drops the type and then the table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250826151228_IOT-26003")]
    public partial class IOT26003 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is an identity column starting at 1 with step 1, so inserts, including the copy
            // below, supply only the other three columns.
            migrationBuilder.CreateTable(
                name: "DeviceToApiDeviceIds",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DeviceId = table.Column<int>(type: "int", nullable: false),
                    ProtocolInstanceId = table.Column<int>(type: "int", nullable: false),
                    ApiDeviceId = table.Column<string>(type: "nvarchar(100)", maxLength: 100, nullable: true)
                },
                constraints: table =>
                {
                    // The constraint name follows the dbo-prefixed naming pattern rather than the
                    // default PK_TableName form.
                    table.PrimaryKey("PK_dbo.DeviceToApiDeviceIds", x => x.Id);
                    // With cascade delete, removing a device also removes all of its mapping rows.
                    table.ForeignKey(
                        name: "FK_dbo.DeviceToApiDeviceIds_dbo.Devices_DeviceId",
                        column: x => x.DeviceId,
                        principalSchema: "dbo",
                        principalTable: "Devices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Removing a protocol instance likewise deletes every mapping row that points
                    // to it.
                    table.ForeignKey(
                        name: "FK_dbo.DeviceToApiDeviceIds_dbo.ProtocolInstances_ProtocolInstanceId",
                        column: x => x.ProtocolInstanceId,
                        principalSchema: "dbo",
                        principalTable: "ProtocolInstances",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index is not unique, so the same device and protocol instance pair may appear
            // in more than one row.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceId_ProtocolInstanceId",
                schema: "dbo",
                table: "DeviceToApiDeviceIds",
                columns: new[] { "DeviceId", "ProtocolInstanceId" },
                unique: false);

            // The composite index leads with DeviceId, so this separate index serves lookups and
            // cascades by ProtocolInstanceId alone.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceToApiDeviceIds_ProtocolInstanceId",
                schema: "dbo",
                table: "DeviceToApiDeviceIds",
                column: "ProtocolInstanceId",
                unique: false);

            // Each device's InternalId becomes its ApiDeviceId. Devices with a null
            // ProtocolInstanceId are skipped because that column is NOT NULL here.
            migrationBuilder.Sql(
                @"INSERT INTO [dbo].[DeviceToApiDeviceIds]
    ([DeviceId], [ProtocolInstanceId], [ApiDeviceId])
SELECT 
    d.[Id], d.[ProtocolInstanceId], d.[InternalId]
FROM [dbo].[Devices] AS d
WHERE d.[ProtocolInstanceId] IS NOT NULL;"
            );
                        
            migrationBuilder.Sql(
                @"CREATE TYPE [dbo].[DeviceToApiDeviceIdsUpdateDataType] AS TABLE (
    [Id]                       INT                NOT NULL,
    [DeviceId]                 INT                NOT NULL,
    [ProtocolInstanceId]       INT                NOT NULL,
    [ApiDeviceId]              NVARCHAR (100)     NOT NULL);"
            );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and foreign keys.
            migrationBuilder.Sql("DROP TYPE [dbo].[DeviceToApiDeviceIdsUpdateDataType];");

            migrationBuilder.DropTable(
                name: "DeviceToApiDeviceIds",
                schema: "dbo");
        }
    }
}
