/*
 * Entity Framework Core migration that adds a dbo.MacroCounterRanges table, with one row per
 * counter, and seeds it from existing AutoNameIncrementers data; Down removes the table again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20230814192052_MacroCounters")]
public partial class MacroCounters : Migration
{
    protected override void Up( MigrationBuilder migrationBuilder )
    {
        // MinValue and MaxValue are decimal(20,0), which holds whole numbers of up to 20 digits.
        // CounterId is the primary key, so each counter has at most one range.
        migrationBuilder.CreateTable(
            "MacroCounterRanges",
            table => new
                     {
                         CounterId = table.Column<int>( "int", nullable: false ),
                         MinValue = table.Column<decimal>( "decimal(20,0)" ),
                         MaxValue = table.Column<decimal>( "decimal(20,0)" ),
                     },
            "dbo",
            table => table.PrimaryKey( "PK_MacroCounterRanges", x => x.CounterId ) );

        // Counter 1 is seeded only when AutoNameIncrementers has rows; for example, a highest
        // NextValue of 40 gives the range 40 to 290. An empty source table leaves
        // MacroCounterRanges empty.
        migrationBuilder.Sql(
            """
                 if( exists (select 1 from [dbo].[AutoNameIncrementers]))
                 begin
                    insert into [dbo].[MacroCounterRanges]
                    select 1, MAX(NextValue), MAX(NextValue) + 250
                    from [dbo].[AutoNameIncrementers]
                 end
            """ );
    }

    protected override void Down( MigrationBuilder migrationBuilder )
    {
        // Dropping the table also discards the seeded range; AutoNameIncrementers is left as it
        // was.
        migrationBuilder.DropTable( "MacroCounterRanges", "dbo" );
    }
}
