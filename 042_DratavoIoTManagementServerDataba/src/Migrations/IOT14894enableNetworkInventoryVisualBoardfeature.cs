/*
 * Enables the NetworkInventory and VisualBoard feature toggles, creating their FeatureToggles rows
 * if they are absent. Up also sets AccessLevel 15 on the Administrator role's ViewDevices
 * permission. Down sets both toggles back to disabled in the same upsert way. Each enum member is
 * interpolated as its name, which becomes the ToggleName text.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    using Dratavo.IoT.ManagementServer.DataStructures.Settings;

    public partial class IOT14894enableNetworkInventoryVisualBoardfeature : DbMigration
    {
        public override void Up()
        {
            // The existence check makes this an upsert. It updates the row when one exists and
            // inserts it otherwise, so rerunning the script does not duplicate toggle rows.
            Sql($@"if exists (select top(1) id from FeatureToggles where ToggleName = '{FeatureToggleEnum.NetworkInventory}') begin
                    update FeatureToggles set IsEnabled = 1 where ToggleName = '{FeatureToggleEnum.NetworkInventory}';
                end else begin
                    insert FeatureToggles (ToggleName, IsEnabled) values ('{FeatureToggleEnum.NetworkInventory}', 1);
                end");
            // Same upsert pattern as above, applied to VisualBoard.
            Sql($@"if exists (select top(1) id from FeatureToggles where ToggleName = '{FeatureToggleEnum.VisualBoard}') begin
                    update FeatureToggles set IsEnabled = 1 where ToggleName = '{FeatureToggleEnum.VisualBoard}';
                end else begin
                    insert FeatureToggles (ToggleName, IsEnabled) values ('{FeatureToggleEnum.VisualBoard}', 1);
                end");

            // This only updates rows that already exist, so if the Administrator role has no
            // ViewDevices row, nothing changes. The role is matched by its Name text, so only a
            // role named exactly SecurityRoleName.Administrator is affected.
            Sql($@"UPDATE RolePermissions 
            SET RolePermissions.AccessLevel = 15
            FROM SecurityRoles sr
            JOIN RolePermissions rp
			    ON rp.RoleId = sr.Id
            WHERE 
				rp.PermissionType = {(int)DataStructures.Api.PermissionType.ViewDevices} AND 
                sr.Name = '{DataStructures.SecurityUserRoles.SecurityRoleName.Administrator}'");
        }

        public override void Down()
        {
            // Writes IsEnabled 0 rather than deleting, so a missing toggle row is created in the
            // disabled state.
            Sql($@"if exists (select top(1) id from FeatureToggles where ToggleName = '{FeatureToggleEnum.NetworkInventory}') begin
                    update FeatureToggles set IsEnabled = 0 where ToggleName = '{FeatureToggleEnum.NetworkInventory}';
                end else begin
                    insert FeatureToggles (ToggleName, IsEnabled) values ('{FeatureToggleEnum.NetworkInventory}', 0);
                end");
            Sql($@"if exists (select top(1) id from FeatureToggles where ToggleName = '{FeatureToggleEnum.VisualBoard}') begin
                    update FeatureToggles set IsEnabled = 0 where ToggleName = '{FeatureToggleEnum.VisualBoard}';
                end else begin
                    insert FeatureToggles (ToggleName, IsEnabled) values ('{FeatureToggleEnum.VisualBoard}', 0);
                end");
        }
    }
}
