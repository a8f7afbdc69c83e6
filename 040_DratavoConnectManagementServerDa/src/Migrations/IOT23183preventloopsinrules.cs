/*
 * Entity Framework Core migration that, when applied, adds two rows to the ApplicationConfigs
 * table: ruleRepeatsLimit set to 3 and ruleRepeatsQueueSize set to 100. Down is empty, so rolling
 * back leaves both rows in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250404162632_IOT-23183-prevent-loops-in-rules")]
    public partial class IOT23183preventloopsinrules : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Raw SQL inserts both keys in one statement, with the numbers stored as the text
            // values '3' and '100'.
            migrationBuilder.Sql(@"INSERT INTO [ApplicationConfigs]
    ([Key] ,[Value])
VALUES
    ('ruleRepeatsLimit', '3'),
    ('ruleRepeatsQueueSize', '100')");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
