/*
 * Adds a nullable string column ProductVersion with no length limit to
 * dbo.ClusterManagementServers on upgrade, and drops it on downgrade, discarding any stored
 * values.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT13713 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ClusterManagementServers", "ProductVersion", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ClusterManagementServers", "ProductVersion");
        }
    }
}
