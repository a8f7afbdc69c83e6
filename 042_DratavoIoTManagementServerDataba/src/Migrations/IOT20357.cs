using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;


namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// Represents a migration for IOT-20357.
    /// Updates the maxHistoricalDataDBInsertQueueSize config value to '20000'.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240510161354_IOT-20357")]
    public partial class IOT20357 : Migration
    {
        /// <summary>
        /// Updates the database schema by changing the maxHistoricalDataDBInsertQueueSize
        /// configuration value to '20000'.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only an existing row is changed: if no ApplicationConfigs row has this key, the
            // statement affects nothing and adds none. [Key] is bracketed because KEY is a
            // reserved word in SQL Server.
            migrationBuilder.Sql("UPDATE ApplicationConfigs SET Value = '20000' WHERE [Key] = 'maxHistoricalDataDBInsertQueueSize'");
        }


        /// <summary>
        /// Rolling back leaves the value at '20000', because the earlier value is not recorded
        /// anywhere.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No rollback for this migration
        }
    }
}
