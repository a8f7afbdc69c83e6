/*
 * Repoints saved report queries sorted by 'time_header' to sort by '_id'; downgrading leaves the
 * rewritten rows unchanged.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT7691 : DbMigration
    {
        public override void Up()
        {
            Sql("update SavedReportQueries set SortProperty = '_id' where SortProperty = 'time_header'");
        }
        
        public override void Down()
        {

        }
    }
}
