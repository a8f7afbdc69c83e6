/*
 * Entity Framework Core migration that appends a queue entry with queueId DbOperations to the
 * queues array in the JSON Value of the actionScheduler config row.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250623174258_IOT-23146")]
    public partial class IOT23146 : Migration
    {
        /// <summary>
        /// JSON_QUERY makes the append add an object instead of a quoted string; running it again
        /// adds a duplicate.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Adding another queue option at the end 
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{\"queueId\":\"DbOperations\"}'))\r\nWHERE [Key] = 'actionScheduler'");
        }

        /// <summary>
        /// Rolling back leaves the appended queue entry in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {            
        }
    }
}
