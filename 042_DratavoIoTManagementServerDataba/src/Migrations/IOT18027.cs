/*
 * Removes one protocol definition, found by its InternalId, along with the
 * ProtocolToProtocolAdapters rows that link it to adapters.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20230829162823_IOT-18027")]
    public partial class IOT18027 : Migration {
        private const string _homeComfortInternalId = "8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112";

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Link rows go first because they find the definition through its Id. If no definition
            // matches, the subquery yields NULL and neither delete removes anything.
            const string upSql = @"Delete From [dbo].[ProtocolToProtocolAdapters] Where ProtocolId = (Select Id From [dbo].[ProtocolDefinitions] Where InternalId = '8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112');
                    Delete From [dbo].[ProtocolDefinitions] Where InternalId = '8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112'";

            migrationBuilder.Sql(upSql);
        }

        /// <summary>
        /// Rolling back does not bring back the deleted rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            
        }
    }
}
