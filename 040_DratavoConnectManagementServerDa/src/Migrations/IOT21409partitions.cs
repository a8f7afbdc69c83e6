/*
 * Entity Framework Core migration whose Up step runs the raw SQL held in sqlQuery; Down is empty,
 * so reverting this migration makes no database changes.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT21409partitions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // suppressTransaction false keeps this SQL inside the migration transaction, so if it
            // fails, its changes roll back with the rest of the migration.
            migrationBuilder.Sql(sqlQuery, suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
