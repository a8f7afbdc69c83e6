/*
 * EF Core migration that removes one protocol definition, found by its internal id, together with
 * the adapter link rows that point at it. Down is empty.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20230829162823_IOT-18027")]
    public partial class IOT18027 : Migration
    {
        private const string HomeComfortInternalId = "8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112";

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            //Elimina los ProtocolToProtocolAdapters que esten relacionadas con el protocolo con id 8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112
            //Elimina el Protocolo con id 8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112
            var sqlCommand = @"Delete From [dbo].[ProtocolToProtocolAdapters] Where ProtocolId = (Select Id From [dbo].[ProtocolDefinitions] Where InternalId = '8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112');
                    Delete From [dbo].[ProtocolDefinitions] Where InternalId = '8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112'";
            // Link rows are deleted before the protocol so none are left pointing at it. If no
            // protocol has that internal id, the subquery yields NULL and both deletes remove
            // nothing.
            migrationBuilder.Sql(sqlCommand);
        }

        /// <summary>
        /// Rolling back does not restore the deleted rows.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
