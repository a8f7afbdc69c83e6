/*
 * Adds a nullable text column TransitionStateJson to Rules, and Down removes it again.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT9158 : DbMigration {
        public override void Up() {
            // Existing rules get NULL here.
            AddColumn("dbo.Rules", "TransitionStateJson", c => c.String());
        }
        
        public override void Down() {
            DropColumn("dbo.Rules", "TransitionStateJson");
        }
    }
}
