/*
 * Repoints the DeviceDataUsages foreign key from DataPlans to PackageStatuses by renaming the
 * existing column and its index in place, so stored values are kept. Down runs the same four steps
 * in reverse, with the names swapped.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231005190335_IOT-18328-1")]
    public partial class IOT183281 : Migration
    {
        protected override void Up(
                MigrationBuilder migrationBuilder
            )
        {
            // Dropped first, because this constraint ties the column's old name to the old
            // principal table.
            migrationBuilder.DropForeignKey(
                    "FK_DeviceDataUsages_DataPlans_ConnectPlanId",
                    "DeviceDataUsages"
                );

            // Renaming keeps the column's existing values, which then serve as PackageStatusId
            // values.
            migrationBuilder.RenameColumn(
                    "ConnectPlanId",
                    "DeviceDataUsages",
                    "PackageStatusId"
                );

            // Keeps the index name matched to the renamed column.
            migrationBuilder.RenameIndex(
                    "IX_DeviceDataUsages_ConnectPlanId",
                    "IX_DeviceDataUsages_PackageStatusId",
                    "DeviceDataUsages"
                );

            // Added only after the rename. Every non-null value in the column must exist as a
            // PackageStatusId in PackageStatuses, or the constraint cannot be created.
            migrationBuilder.AddForeignKey(
                    "FK_DeviceDataUsages_PackageStatuses_PackageStatusId",
                    "DeviceDataUsages",
                    "PackageStatusId",
                    "PackageStatuses",
                    principalColumn: "PackageStatusId"
                );
        }

        protected override void Down(
                MigrationBuilder migrationBuilder
            )
        {
            migrationBuilder.DropForeignKey(
                    "FK_DeviceDataUsages_PackageStatuses_PackageStatusId",
                    "DeviceDataUsages"
                );

            migrationBuilder.RenameColumn(
                    "PackageStatusId",
                    "DeviceDataUsages",
                    "ConnectPlanId"
                );

            migrationBuilder.RenameIndex(
                    "IX_DeviceDataUsages_PackageStatusId",
                    "IX_DeviceDataUsages_ConnectPlanId",
                    "DeviceDataUsages"
                );

            // As in Up, existing values must match ConnectPlanId keys in DataPlans for this
            // constraint to be created.
            migrationBuilder.AddForeignKey(
                    "FK_DeviceDataUsages_DataPlans_ConnectPlanId",
                    "DeviceDataUsages",
                    "ConnectPlanId",
                    "DataPlans",
                    principalColumn: "ConnectPlanId"
                );
        }
    }
}
