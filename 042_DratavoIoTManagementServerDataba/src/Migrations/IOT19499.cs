/*
 * Entity Framework Core migration that creates a SQL Server user-defined table type for group
 * rows; its Down step makes no changes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240415134326_IOT-19499")]
    public partial class IOT19499 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row holds a required integer Id, a GroupName of up to 150 characters and a
            // ParentId, with both of the latter nullable.
            migrationBuilder.Sql("CREATE TYPE [dbo].[GroupsUpdateDataType] AS TABLE ([Id]  INT NOT NULL,[GroupName] NVARCHAR (150) NULL, [ParentId] INT NULL)");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
