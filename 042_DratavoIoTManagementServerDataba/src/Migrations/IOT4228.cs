/*
 * Creates the AutoEnrollmentSchedules table when applied and drops it when reverted, with no data
 * carried over.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT4228 : DbMigration
    {
        public override void Up()
        {
            // Id is an identity primary key; the other three columns are required, which needs no
            // defaults because the table starts empty.
            CreateTable(
                "dbo.AutoEnrollmentSchedules",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        IterationInMinutes = c.Int(nullable: false),
                        HourOfTheDayItShouldRun = c.Int(nullable: false),
                        LastRun = c.DateTimeOffset(nullable: false, precision: 7),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.AutoEnrollmentSchedules");
        }
    }
}
