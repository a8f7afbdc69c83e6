/*
 * Moves each action configuration's device type out of a single column on ActionConfiguration into
 * a new link table. The steps run in order: create the table and its index, copy the existing
 * pairs, then drop the old foreign key and column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT18381 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ActionConfigurationDeviceType",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ActionConfigurationId = table.Column<int>(type: "int", nullable: false),
                    DeviceTypeId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ActionConfigurationDeviceType", x => x.Id);
                    // Cascade means deleting an action configuration also deletes its rows in this
                    // table.
                    table.ForeignKey(
                        name: "FK_ActionConfigurationDeviceType_ActionConfiguration_ActionConfigurationId",
                        column: x => x.ActionConfigurationId,
                        principalSchema: "dbo",
                        principalTable: "ActionConfiguration",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_ActionConfigurationDeviceType_ActionConfigurationId",
                schema: "dbo",
                table: "ActionConfigurationDeviceType",
                column: "ActionConfigurationId");

            // With no column list, SQL Server skips the identity Id, so each row's Id and
            // DeviceTypeID fill ActionConfigurationId and DeviceTypeId in that order. This copy
            // must run before DeviceTypeId is dropped below, or the data is lost.
            migrationBuilder.Sql("INSERT INTO ActionConfigurationDeviceType SELECT Id, DeviceTypeID from ActionConfiguration",
                false);

            // The foreign key is removed first because SQL Server will not drop a column that a
            // constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_dbo.ActionConfiguration_dbo.DeviceTypes_DeviceTypeId",
                table: "ActionConfiguration",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "DeviceTypeId",
                table: "ActionConfiguration",
                schema: "dbo");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
