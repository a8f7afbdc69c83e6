/*
 * Adds storage for custom attributes at tenant-group level and fills it from existing device data.
 * Up adds a nullable CustomAttributes column to TenantGroups, links each CustomAttributeValues row
 * to its CustomAttributes definition through a new KeyId, and creates GroupCustomAttributeValues
 * tied to TenantGroups. Raw SQL then backfills KeyId and copies the resolved keys of grouped
 * devices into the new table. Down removes these schema changes, and with them the backfilled
 * data.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20250514184448_IOT-24660-Group-Level-Custom-Attributes")]
public partial class IOT24660GroupLevelCustomAttributes : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<string>(
            name: "CustomAttributes",
            table: "TenantGroups",
            type: "nvarchar(max)",
            nullable: true);

        // Nullable so existing rows can take the column before the backfill runs; values with no
        // matching definition stay NULL.
        migrationBuilder.AddColumn<int>(
            name: "KeyId",
            table: "CustomAttributeValues",
            type: "int",
            nullable: true);

        // Only TenantGroupId gets a foreign key here; KeyId and KeyName are plain columns. With
        // NoAction, deleting a group is rejected while rows here still reference it.
        migrationBuilder.CreateTable(
            name: "GroupCustomAttributeValues",
            columns: table => new
            {
                Id = table.Column<int>(type: "int", nullable: false)
                    .Annotation("SqlServer:Identity", "1, 1"),
                TenantGroupId = table.Column<int>(type: "int", nullable: false),
                KeyId = table.Column<int>(type: "int", nullable: false),
                KeyName = table.Column<string>(type: "nvarchar(450)", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_GroupCustomAttributeValues", x => x.Id);
                table.ForeignKey(
                    name: "FK_GroupCustomAttributeValues_TenantGroups_TenantGroupId",
                    column: x => x.TenantGroupId,
                    principalTable: "TenantGroups",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.NoAction);
            });

        // The filter limits uniqueness to definitions with no DevicePropertyId and a non-null
        // PseudoGroupField; other rows may repeat the same column combination.
        migrationBuilder.CreateIndex(
            name: "IX_CustomAttributes_TenantId_KeyName_KeyDataType_DevicePropertyI~",
            table: "CustomAttributes",
            columns: new[] { "TenantId", "KeyName", "KeyDataType", "DevicePropertyId", "PseudoGroupField" },
            unique: true,
            filter: "([DevicePropertyId] IS NULL AND [PseudoGroupField] IS NOT NULL)");

        migrationBuilder.CreateIndex(
            name: "IX_CustomAttributeValues_KeyId",
            table: "CustomAttributeValues",
            column: "KeyId");

        migrationBuilder.CreateIndex(
            name: "IX_GroupCustomAttributeValues_TenantGroupId",
            table: "GroupCustomAttributeValues",
            column: "TenantGroupId");

        // Created before the backfill; the SQL only writes CustomAttributes.Id values into KeyId,
        // so those values satisfy this key.
        migrationBuilder.AddForeignKey(
            name: "FK_CustomAttributeValues_CustomAttributes_KeyId",
            table: "CustomAttributeValues",
            column: "KeyId",
            principalTable: "CustomAttributes",
            principalColumn: "Id",
            onDelete: ReferentialAction.NoAction);

        // NULL = NULL is not true in SQL, so DevicePropertyId needs the explicit both-NULL branch.
        // For example, a value with no device property matches a definition with the same KeyName,
        // the same KeyDataType and a NULL DevicePropertyId. In the INSERT, DISTINCT collapses
        // repeats: two devices in group 5 that both carry KeyId 7 yield one row (5, 7, name).
        migrationBuilder.Sql(@"UPDATE CustomAttributeValues
                              SET KeyId = CA.Id
                              FROM CustomAttributes AS CA
                              WHERE CustomAttributeValues.KeyId is NULL
                                    AND ((CustomAttributeValues.[KeyName] = CA.[KeyName]
                                    AND CustomAttributeValues.[KeyDataType] = CA.[KeyDataType]
                                    AND ((CustomAttributeValues.[DevicePropertyId] = CA.[DevicePropertyId])
                                    OR (CustomAttributeValues.[DevicePropertyId] IS NULL AND CA.[DevicePropertyId] IS NULL))));


                              INSERT INTO GroupCustomAttributeValues(TenantGroupId, KeyId, KeyName)
                              SELECT DISTINCT ge.TenantGroupId, cav.KeyId, cav.KeyName
                              FROM GroupElements ge
                              JOIN CustomAttributeValues cav ON ge.DeviceId = cav.DeviceId
                              WHERE cav.KeyId IS NOT NULL;"
                              );
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The foreign key goes first, because the KeyId index and column it depends on are dropped
        // below.
        migrationBuilder.DropForeignKey(
            name: "FK_CustomAttributeValues_CustomAttributes_KeyId",
            table: "CustomAttributeValues");

        // Dropping the table also removes its own foreign key and index.
        migrationBuilder.DropTable(
            name: "GroupCustomAttributeValues");

        migrationBuilder.DropIndex(
            name: "IX_CustomAttributes_TenantId_KeyName_KeyDataType_DevicePropertyI~",
            table: "CustomAttributes");

        migrationBuilder.DropIndex(
            name: "IX_CustomAttributeValues_KeyId",
            table: "CustomAttributeValues");

        // Any group attribute data in this column is lost.
        migrationBuilder.DropColumn(
            name: "CustomAttributes",
            table: "TenantGroups");

        migrationBuilder.DropColumn(
            name: "KeyId",
            table: "CustomAttributeValues");
    }
}
