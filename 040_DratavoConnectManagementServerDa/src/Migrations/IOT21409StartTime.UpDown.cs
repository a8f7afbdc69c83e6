/*
 * Entity Framework Core migration that lets ActivityActions.StartTime hold null. Up relaxes the
 * column, then runs raw SQL that drops and recreates the TrackingStateUpdates table type, in which
 * every column, StartTime included, is nullable. Down makes the column non-nullable again.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <summary>
    /// Makes StartTime nullable on ActivityActions and recreates the TrackingStateUpdates table type
    /// </summary>
    public partial class IOT21409StartTime : Migration
    {
        /// <summary>
        /// SQL Server cannot alter a table type in place, so the type is dropped and recreated.
        /// DROP TYPE fails while any object still references the type.
        /// </summary>
        private const string sqlQuery = "\r\nDROP TYPE [dbo].[TrackingStateUpdates]\r\n\r\nCREATE TYPE [dbo].[TrackingStateUpdates] AS TABLE(\r\n\t[ActivityId] [uniqueidentifier] NULL,\r\n\t[Index] [int] NULL,\r\n\t[StartTime] [datetimeoffset](7) NULL,\r\n\t[EndTime] [datetimeoffset](7) NULL,\r\n\t[ProgressState] [tinyint] NULL,\r\n\t[ResultState] [tinyint] NULL,\r\n\t[ResultStateDescription] [nvarchar](450) NULL\r\n)";

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // oldClrType and oldType describe the column's previous state so the provider can
            // build the ALTER COLUMN. Existing values are kept.
            migrationBuilder.AlterColumn<DateTimeOffset>(
                name: "StartTime",
                table: "ActivityActions",
                type: "datetimeoffset",
                schema: "dbo",
                nullable: true,
                oldClrType: typeof(DateTimeOffset),
                oldType: "datetimeoffset");

            migrationBuilder.Sql(sqlQuery);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The default is midnight on 1 January of year 1 at offset zero, the earliest
            // DateTimeOffset.
            migrationBuilder.AlterColumn<DateTimeOffset>(
                name: "StartTime",
                table: "ActivityActions",
                type: "datetimeoffset",
                schema: "dbo",
                nullable: false,
                defaultValue: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)),
                oldClrType: typeof(DateTimeOffset),
                oldType: "datetimeoffset",
                oldNullable: true);
        }
    }
}
