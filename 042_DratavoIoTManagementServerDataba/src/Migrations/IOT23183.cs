/*
 * Adds a non-nullable ResultCode column to dbo.Activities, then replaces the TrackingStateUpdates
 * table type with a definition that includes a ResultCode field. Down removes only the column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20250501145925_IOT-23183")]
public partial class IOT23183 : Migration
{
    /// <summary>
    /// SQL Server table types cannot be altered, so the type is dropped and recreated. The drop
    /// fails while another object still references the type.
    /// </summary>
    private const string sqlQuery = @"DROP TYPE [dbo].[TrackingStateUpdates]

CREATE TYPE [dbo].[TrackingStateUpdates] AS TABLE(
    [ActivityId] [uniqueidentifier] NULL,
    [Index] [int] NULL,
    [StartTime] [datetimeoffset](7) NULL,
    [EndTime] [datetimeoffset](7) NULL,
    [ProgressState] [tinyint] NULL,
    [ResultState] [tinyint] NULL,
    [ResultStateDescription] [nvarchar](450) NULL,
    [ResultCode] [tinyint] NULL
)";

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {

        // Existing rows receive 0, because the column is NOT NULL.
        migrationBuilder.AddColumn<short>(
            name: "ResultCode",
            schema: "dbo",
            table: "Activities",
            type: "smallint",
            nullable: false,
            defaultValue: (short)0);

        // Runs inside the migration's transaction, so a failed drop or create rolls back together
        // with the column.
        migrationBuilder.Sql(sqlQuery, suppressTransaction: false);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropColumn(
            name: "ResultCode",
            schema: "dbo",
            table: "Activities");
    }
}
