/*
 * Adds a non-nullable NumberOfActions column to ActionConfiguration and fills it from each row's
 * JSON inputs, and Down drops it. The column must exist before the backfill update runs.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240611200039_IOT-18668")]
    public partial class IOT18668 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 lets existing rows meet the non-null rule until the update below
            // overwrites them.
            migrationBuilder.AddColumn<int>(
                name: "NumberOfActions",
                schema: "dbo",
                table: "ActionConfiguration",
                type: "int",
                nullable: false,
                defaultValue: 0);


            // OPENJSON yields one row per array element, so COUNT(*) counts elements whatever
            // their actionId; two input objects give 2.
            migrationBuilder.Sql(@"
            UPDATE [ActionConfiguration]
            SET [NumberOfActions] = (
                Select COUNT(*)
                FROM OPENJSON(ActionConfigurationInputs)
                WITH (Id nvarchar '$.actionId'))
            ", false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards the backfilled counts.
            migrationBuilder.DropColumn(
                name: "NumberOfActions",
                schema: "dbo",
                table: "ActionConfiguration");

        }
    }
}
