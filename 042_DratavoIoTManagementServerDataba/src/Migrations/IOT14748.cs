/*
 * Creates the stored procedure GetDeviceTypesFromGroupsAndUser. It returns the distinct device
 * type ids of devices inside the requested groups, filtered by the device groups the given user's
 * roles may reach. The table type dbo.IdList must already exist when this runs.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT14748 : DbMigration
    {
        public override void Up()
        {
            // If any of the user's roles has no SecurityRoleDeviceGroups row, the left join yields
            // a null DeviceGroupId and the user counts as unrestricted. In that case only the
            // requested groups limit the devices. Otherwise a device's group must sit under a
            // requested group and, through the closure table, under a group linked to one of the
            // user's roles. A user with no roles at all takes the restricted branch and gets no
            // rows.
            Sql(@"
    CREATE PROCEDURE [dbo].[GetDeviceTypesFromGroupsAndUser]
        @RequestedGroupIds dbo.IdList ReadOnly,
		@UserId int
    AS
    BEGIN
		SET NOCOUNT ON;

		-- no specific role/groups means user has access to all groups
		IF EXISTS (
			select * from 
			SecurityUserRoles SUR left join 
			SecurityRoleDeviceGroups SRDG on SUR.SecurityRoleId = SRDG.SecurityRoleId
			where SUR.SecurityUserId = @UserId and DeviceGroupid is null
		) BEGIN
			-- all group access
			select distinct D.DeviceTypeId from
				DeviceGroupClosure DGC inner join 		
				DeviceInDeviceGroups DIDG on DGC.Id = DIDG.DeviceGroupId
				inner join Devices D on DIDG.DeviceId = D.Id
			where DGC.ParentId in (Select Id from @RequestedGroupIds)
			
		END ELSE BEGIN
			-- restricted groups access
			select distinct D.DeviceTypeId from 		
				SecurityUserRoles SUR inner join 
				SecurityRoleDeviceGroups SRDG on SUR.SecurityRoleId = SRDG.SecurityRoleId inner join
				DeviceGroupClosure PDGC on SRDG.DeviceGroupId = PDGC.ParentId inner join
				DeviceGroupClosure DGC on PDGC.Id = DGC.Id inner join 
				DeviceInDeviceGroups DIDG on DGC.Id = DIDG.DeviceGroupId
				inner join Devices D on DIDG.DeviceId = D.Id
			where DGC.ParentId in (Select Id from @RequestedGroupIds)
			and SUR.SecurityUserId = @UserId
		END    
	END

");
        }
    
        public override void Down()
        {
        }
    }
}
