/*
 * Adds three remote-control columns to the schema: two on DeviceTypes and one on Devices. Down
 * removes them again in reverse order of Up.
 */
using System.Data.Entity.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    public partial class IOT12659 : DbMigration {
        public override void Up() {
            // Non-nullable int column.
            AddColumn("dbo.DeviceTypes", "RemoteControlCapability", c => c.Int(nullable: false));
            AddColumn("dbo.DeviceTypes", "RemoteControlTemplate", c => c.String());
            // Nullable, so existing device rows need no value.
            AddColumn("dbo.Devices", "RemoteControlPaId", c => c.Int(nullable: true));
        }
        public override void Down() {
            DropColumn("dbo.Devices", "RemoteControlPaId");
            DropColumn("dbo.DeviceTypes", "RemoteControlTemplate");
            DropColumn("dbo.DeviceTypes", "RemoteControlCapability");
        }
    }
}
