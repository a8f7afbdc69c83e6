using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#pragma warning disable CA1814

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

/// <summary>
/// Recreates the table type used for tracking state updates.
/// </summary>
[DbContext(typeof(ApplicationDbContext))]
[Migration("20241003195723_IOT-21409-cleanup3")]
public partial class IOT21409cleanup3 : Migration
{
    /// <summary>
    /// DROP TYPE fails if the type does not exist, and SQL Server also refuses it while any
    /// procedure or function still references the type. Every column is nullable, so callers may
    /// omit any field per row.
    /// </summary>
    private const string sqlQuery = @"
DROP TYPE [dbo].[TrackingStateUpdates]

CREATE TYPE [dbo].[TrackingStateUpdates] AS TABLE(
	[ActivityId] [uniqueidentifier] NULL,
	[Index] [int] NULL,
	[EndTime] [datetimeoffset](7) NULL,
	[ProgressState] [tinyint] NULL,
	[ResultState] [tinyint] NULL,
	[ResultStateDescription] [nvarchar](450) NULL
)";
    /// <summary>
    /// Implement migration up functionality.
    /// </summary>
    /// <param name="migrationBuilder"></param>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Down is empty, so reverting leaves this recreated type in place.
        migrationBuilder.Sql(sqlQuery);
    }

    /// <summary>
    /// Implement migration down functionality.
    /// </summary>
    /// <param name="migrationBuilder"></param>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
