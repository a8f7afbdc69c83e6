/*
 * Rolls back this Entity Framework Core migration by removing the dbo.SetPerformanceProfile stored
 * procedure.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT27473PerformanceProfileConfig : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS lets the rollback succeed even when the procedure is already absent.
            migrationBuilder.Sql("DROP PROCEDURE IF EXISTS [dbo].[SetPerformanceProfile]");
        }
    }
}
