/*
 * Adds the dbo.MacroCounterRanges table, whose rows each hold a From and To bound per CounterId,
 * then seeds it from the existing AutoNameIncrementers data; Down removes the table again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20230814192052_MacroCounters")]
public partial class MacroCounters
    : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
#pragma warning disable CA1861 // Avoid constant arrays as arguments
        migrationBuilder.CreateTable(
                name: "MacroCounterRanges",
                schema: "dbo",
                columns: table => new
                {
                    CounterId = table.Column<int>(type: "int", nullable: false),
                    From = table.Column<decimal>(type: "decimal(20,0)", nullable: false),
                    To = table.Column<decimal>(type: "decimal(20,0)", nullable: false)
                },
                constraints: table =>
                {
                    // The key is CounterId alone, so each counter has at most one range row.
                    table.PrimaryKey("PK_MacroCounterRanges", x => x.CounterId);
                });

        // Seeds counter 1 from the highest NextValue with a span of 250, e.g. 1000 gives From
        // 1000, To 1250. If AutoNameIncrementers is empty, no row is inserted.
        var sql = @"
                 if( exists (select 1 from [dbo].[AutoNameIncrementers]))
                 begin
                    insert into [dbo].[MacroCounterRanges]
                    select 1, MAX(NextValue), MAX(NextValue) + 250
                    from [dbo].[AutoNameIncrementers]
                 end";

        // Runs after CreateTable in the same Up, so the target table already exists.
        migrationBuilder.Sql(sql);

#pragma warning restore CA1861 // Avoid constant arrays as arguments
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table discards the seeded range.
        migrationBuilder.DropTable(
            name: "MacroCounterRanges",
            schema: "dbo");
    }
}
