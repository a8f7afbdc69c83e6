/*
 * Replaces the SQL Server table type TrackingStateUpdates with a six-column, all-nullable
 * definition by running one raw SQL batch when the migration is applied.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT21409cleanup3 : Migration
    {
        /// <summary>
        /// DROP TYPE fails if the type does not exist or another object, such as a stored
        /// procedure, still references it.
        /// </summary>
        private const string sqlQuery =
            @"
DROP TYPE [dbo].[TrackingStateUpdates]

CREATE TYPE [dbo].[TrackingStateUpdates] AS TABLE(
	[ActivityId] [uniqueidentifier] NULL,
	[Index] [int] NULL,
	[EndTime] [datetimeoffset](7) NULL,
	[ProgressState] [tinyint] NULL,
	[ResultState] [tinyint] NULL,
	[ResultStateDescription] [nvarchar](450) NULL
)";

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(sqlQuery);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
