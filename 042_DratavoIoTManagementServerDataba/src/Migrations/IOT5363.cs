/*
 * Adds a string column SearchParametersJson to AutoEnrollmentSchedules on upgrade and drops it
 * again on downgrade.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IOT5363 : DbMigration
    {
        public override void Up()
        {
            // Left nullable and unbounded, so existing schedules start with no stored parameters.
            AddColumn("dbo.AutoEnrollmentSchedules", "SearchParametersJson", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.AutoEnrollmentSchedules", "SearchParametersJson");
        }
    }
}
