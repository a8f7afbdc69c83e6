/*
 * Data migration that strips zero-width space text from stored rule JSON and device names, running
 * two separate UPDATE statements in order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20240429140829_IOT-20207")]
public partial class IOT20207 : Migration
{
	/// <inheritdoc />
	protected override void Up(MigrationBuilder migrationBuilder)
	{
		var sql = @"
UPDATE R SET 
[R].RuleJson = REPLACE([R].RuleJson, '\u200B', '')
FROM [dbo].[Rules] [R]
WHERE [R].RuleJson LIKE '%\u200B%'
";

		migrationBuilder.Sql(sql);

		// NCHAR(0x200B) yields the actual zero-width space, since device names store the raw
		// character, not a JSON escape.
		sql = @"
UPDATE [D] SET 
[D].[Name] = REPLACE([D].[Name], NCHAR(0x200B), '')
FROM [dbo].[Devices] [D]
WHERE [D].[Name] LIKE '%' + NCHAR(0x200B) +'%'
";

		migrationBuilder.Sql(sql);
	}

	/// <inheritdoc />
	protected override void Down(MigrationBuilder migrationBuilder)
	{
	}
}
