/*
 * Adds a nullable, unbounded text column SubjectAlternativeNames to Certificates; Down drops the
 * column and any values stored in it.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT10060 : DbMigration {
        public override void Up() {
            AddColumn("dbo.Certificates", "SubjectAlternativeNames", c => c.String());
        }
        
        public override void Down() {
            DropColumn("dbo.Certificates", "SubjectAlternativeNames");
        }
    }
}
