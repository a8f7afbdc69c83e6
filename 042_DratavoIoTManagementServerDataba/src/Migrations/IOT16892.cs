/*
 * Adds a composite index on DeviceStatusFlagHistories and drops it by name on rollback.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT16892 : DbMigration
    {
        public override void Up()
        {
            // DeviceId comes first, so the index serves lookups by device that are then narrowed
            // or ordered by EditDate.
            CreateIndex("dbo.DeviceStatusFlagHistories", new[] { "DeviceId", "EditDate" }, name: "IX_DeviceIdEditDate");
        }
        
        public override void Down()
        {
            DropIndex("dbo.DeviceStatusFlagHistories", "IX_DeviceIdEditDate");
        }
    }
}
