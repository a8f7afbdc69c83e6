/*
 * Adds monitoring and queue entries to JSON settings stored in ApplicationConfigs rows, applied
 * once as an Entity Framework Core migration. Up sends a single raw SQL batch to SQL Server. It
 * appends six objects to the resourceDescriptions array of the row keyed 'resourceMonitor', and
 * three objects to the queues array of the row keyed 'actionScheduler'.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250729183256_IOT-21996-messaging-queues")]
    public partial class IOT21996messagingqueues : Migration
    {
        /// <summary>
        /// Other rows and other parts of each JSON document are left unchanged.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The 'append' mode of JSON_MODIFY adds each object at the end of the array, keeping
            // the entries already there. Wrapping the literal in JSON_QUERY makes it go in as a
            // JSON object rather than an escaped string. If no row has the matching Key, that
            // UPDATE changes nothing.
            migrationBuilder.Sql("UPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"SlackWorkers\",\"threshold\":1}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"SentSlackMessageOperations\",\"threshold\":100}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"EmailWorkers\",\"threshold\":1}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"SentEmailOperations\",\"threshold\":100}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"SmsWorkers\",\"threshold\":1}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{\"typeId\":\"SentSmsMessageOperations\",\"threshold\":100}'))\r\nWHERE [Key] = 'resourceMonitor';\r\n\r\n\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{\"queueId\":\"SmsMessagesQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500}'))\r\nWHERE [Key] = 'actionScheduler'\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{\"queueId\":\"SlackMessagesQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500}'))\r\nWHERE [Key] = 'actionScheduler'\r\n\r\nUPDATE [dbo].[ApplicationConfigs]\r\nSET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{\"queueId\":\"EmailsQueue\", \"AggregationDelayMs\":2000, \"AggregationBucketLimit\":2500}'))\r\nWHERE [Key] = 'actionScheduler'");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
