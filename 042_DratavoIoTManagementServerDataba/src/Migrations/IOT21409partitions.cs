/*
 * Migration that runs the raw SQL in sqlQuery when applied; its Down step is empty, so rolling
 * back leaves the database unchanged.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT21409partitions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Passing false keeps this SQL inside the migration's transaction.
            migrationBuilder.Sql(sqlQuery, false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
