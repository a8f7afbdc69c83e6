/*
 * Runs raw SQL in the Up step of an Entity Framework Core migration to extend two JSON settings
 * stored in the ApplicationConfigs table. Six resource descriptions, each a typeId with a
 * threshold, are appended to the resourceDescriptions array of the resourceMonitor row. Three
 * queue entries, each with an aggregation delay and bucket limit, are appended to the queues array
 * of the actionScheduler row. Down is empty, so rolling back leaves these entries in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250729183256_IOT-21996-messaging-queues")]
    public partial class IOT21996messagingqueues : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // JSON_QUERY wraps each literal so JSON_MODIFY appends it as a JSON object rather than
            // as an escaped string. The doubled quotes in this verbatim string become single
            // quotes in the SQL. The appends run without first checking for existing entries. A
            // key with no matching row updates zero rows.
            migrationBuilder.Sql(@"UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""SlackWorkers"",""threshold"":1}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""SentSlackMessageOperations"",""threshold"":100}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""EmailWorkers"",""threshold"":1}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""SentEmailOperations"",""threshold"":100}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""SmsWorkers"",""threshold"":1}'))
WHERE [Key] = 'resourceMonitor';

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.resourceDescriptions', JSON_QUERY('{""typeId"":""SentSmsMessageOperations"",""threshold"":100}'))
WHERE [Key] = 'resourceMonitor';



UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{""queueId"":""SmsMessagesQueue"", ""AggregationDelayMs"":2000, ""AggregationBucketLimit"":2500}'))
WHERE [Key] = 'actionScheduler'

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{""queueId"":""SlackMessagesQueue"", ""AggregationDelayMs"":2000, ""AggregationBucketLimit"":2500}'))
WHERE [Key] = 'actionScheduler'

UPDATE [dbo].[ApplicationConfigs]
SET [Value] = JSON_MODIFY([Value],'append $.queues', JSON_QUERY('{""queueId"":""EmailsQueue"", ""AggregationDelayMs"":2000, ""AggregationBucketLimit"":2500}'))
WHERE [Key] = 'actionScheduler'");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
