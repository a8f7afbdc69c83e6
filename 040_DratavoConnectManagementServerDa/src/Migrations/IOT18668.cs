/*
 * Adds a required integer NumberOfActions column to dbo.ActionConfiguration and fills it from each
 * row's ActionConfigurationInputs JSON; Down removes the column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240611200039_IOT-18668")]
    public partial class IOT18668 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 gives existing rows a value so the non-null column can be added
            // before the backfill runs.
            migrationBuilder.AddColumn<int>(
                name: "NumberOfActions",
                schema: "dbo",
                table: "ActionConfiguration",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // With no WHERE clause every row is updated; OPENJSON yields one row per top-level
            // JSON element, so COUNT(*) stores that element count, e.g. three input objects give
            // 3.
            migrationBuilder.Sql(@"
            UPDATE [ActionConfiguration]
            SET [NumberOfActions] = (
                Select COUNT(*)
                FROM OPENJSON(ActionConfigurationInputs)
                WITH (Id nvarchar '$.actionId'))
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards the stored counts; reapplying Up recomputes them from the JSON.
            migrationBuilder.DropColumn(
                name: "NumberOfActions",
                schema: "dbo",
                table: "ActionConfiguration");
        }
    }
}
