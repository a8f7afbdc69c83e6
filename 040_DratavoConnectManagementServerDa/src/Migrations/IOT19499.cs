/*
 * Entity Framework Core migration that adds a SQL Server table type holding an integer id, an
 * optional group name of up to 150 characters and an optional parent id.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240415134326_IOT-19499")]
    public partial class IOT19499 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Passing false leaves transaction suppression off, so the statement runs inside the
            // migration's transaction.
            migrationBuilder.Sql("CREATE TYPE [dbo].[GroupsUpdateDataType] AS TABLE ([Id]  INT NOT NULL,[GroupName] NVARCHAR (150) NULL, [ParentId] INT NULL)", false);
        }

        protected override void Down(MigrationBuilder migrationBuilder) { }
    }
}
