/*
 * Up and Down both do nothing, so applying or reverting this changes no schema.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT16498 : DbMigration {
        public override void Up() { }

        public override void Down() { }
    }
}
