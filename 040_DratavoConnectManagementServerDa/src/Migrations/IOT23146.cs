/*
 * Appends a queue entry with queueId DbOperations to the queues array in the actionScheduler
 * configuration JSON; the rollback leaves that entry in place.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.Json;
using Dratavo.Connect.ManagementServer.Database;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250623174258_IOT-23146")]
    public partial class IOT23146 : Migration
    {

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // JSON_QUERY makes the object be appended as JSON rather than as an escaped string.
            // The false argument keeps it inside the migration transaction.
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{\"queueId\":\"DbOperations\"}'))\r\nWHERE [Key] = 'actionScheduler'", false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
