/*
 * An Entity Framework Core migration that adds a ResultCode column to the dbo.Activities table and
 * rebuilds the TrackingStateUpdates table type so that it carries a ResultCode field. Up changes
 * the table first and then runs the raw SQL, and Down removes the column.
 */
#region

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#endregion

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250501145925_IOT-23183")]
    public partial class IOT23183 : Migration
    {
        /// <summary>
        /// SQL Server cannot alter a user-defined table type in place, so the type is dropped and
        /// created again with the extra column. The DROP fails while any object still references
        /// the type.
        /// </summary>
        private const string sqlQuery =
            "DROP TYPE [dbo].[TrackingStateUpdates]\r\n\r\nCREATE TYPE [dbo].[TrackingStateUpdates] AS TABLE(\r\n    [ActivityId] [uniqueidentifier] NULL,\r\n    [Index] [int] NULL,\r\n    [StartTime] [datetimeoffset](7) NULL,\r\n    [EndTime] [datetimeoffset](7) NULL,\r\n    [ProgressState] [tinyint] NULL,\r\n    [ResultState] [tinyint] NULL,\r\n    [ResultStateDescription] [nvarchar](450) NULL,\r\n    [ResultCode] [tinyint] NULL\r\n)";

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing rows are filled with the default value
            // 0.
            migrationBuilder.AddColumn<short>(
                name: "ResultCode",
                schema: "dbo",
                table: "Activities",
                type: "smallint",
                nullable: false,
                defaultValue: (short)0);
            
            migrationBuilder.Sql(sqlQuery);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored ResultCode value.
            migrationBuilder.DropColumn(
                name: "ResultCode",
                schema: "dbo",
                table: "Activities");
        }
    }
}
