/*
 * Data migration that sets permission type 19 to access level 15 for roles holding type 20 at
 * level 15, then deletes type 20 from Permissions. Down is empty.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT16084 : DbMigration
    {
        public override void Up()
        {
            string cleaningItems = @"Update RolePermissions Set AccessLevel = 15 Where 
            (RoleId in (Select  RoleId From RolePermissions Where (PermissionType = 20 and AccessLevel = 15)) And PermissionType=19)
            DELETE FROM Permissions  WHERE PermissionType = 20";
            Sql(cleaningItems);
        }
        
        public override void Down()
        {
        }
    }
}
