/*
 * Entity Framework Core migration that uses raw SQL to set one stored application setting to
 * 20000; its Down step is empty, so rolling back leaves the new value in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.Database;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
	[DbContext(typeof(ApplicationDbContext))]
	[Migration("20240510161354_IOT-20357")]
	public partial class IOT20357 : Migration
	{
		/// <inheritdoc />
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// The update only changes an existing row and inserts none if the key is absent; the
			// brackets are needed because Key is a reserved word in SQL Server.
			migrationBuilder.Sql("UPDATE ApplicationConfigs SET Value = '20000' WHERE [Key] = 'maxHistoricalDataDBInsertQueueSize'");
		}

		/// <inheritdoc />
		protected override void Down(MigrationBuilder migrationBuilder)
		{

		}
	}
}
