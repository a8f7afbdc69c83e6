/*
 * Entity Framework migration that edits the JSON stored in the GoogleCloudPubSubConfig row of the
 * Settings table, setting separate printer-event and health-event topic ids and dropping the
 * single topicId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;


#nullable disable
#pragma warning disable CS8981 // The type name only contains lower-cased ascii characters. Such names may become reserved for the language.
#pragma warning disable CA1062
#pragma warning disable CA1707

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260219150940_IOT-29863")]
    public partial class IOT29863 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each UPDATE matches only rows with this Name; if no such row exists, nothing changes
            // and no error is raised.
            migrationBuilder.Sql("UPDATE [dbo].[Settings]\r\nSET [Json] = JSON_MODIFY([Json], '$.printerEventTopicId', 'topic_inbound_zb_printer_events')\r\nWHERE [Name] = 'GoogleCloudPubSubConfig'");
            migrationBuilder.Sql("UPDATE [dbo].[Settings]\r\nSET [Json] = JSON_MODIFY([Json], '$.healthEventTopicId', 'topic_inbound_zb_printer_health_events')\r\nWHERE [Name] = 'GoogleCloudPubSubConfig'");
            // In JSON_MODIFY's default lax mode, a NULL value deletes the topicId property rather
            // than storing null.
            migrationBuilder.Sql("UPDATE [dbo].[Settings]\r\nSET [Json] = JSON_MODIFY([Json], '$.topicId', NULL)\r\nWHERE [Name] = 'GoogleCloudPubSubConfig'");
        }

        /// <summary>
        /// Empty, so reverting keeps the new topic ids and does not restore topicId.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
