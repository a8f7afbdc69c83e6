/*
 * Entity Framework Core migration that seeds two rows into ApplicationConfigs, ruleRepeatsLimit as
 * 3 and ruleRepeatsQueueSize as 100. Down is empty, so rolling back leaves both rows in place.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
#pragma warning disable SA1601 // always suppress warning for reflection only class
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250404162632_IOT-23183-prevent-loops-in-rules")]
#pragma warning restore SA1601
    public partial class IOT23183preventloopsinrules : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // One INSERT adds both rows together. The values are written as the text '3' and
            // '100', and the embedded CRLFs only lay out the SQL.
            migrationBuilder.Sql("INSERT INTO [ApplicationConfigs]\r\n    ([Key] ,[Value])\r\nVALUES\r\n    ('ruleRepeatsLimit', '3'),\r\n    ('ruleRepeatsQueueSize', '100')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
