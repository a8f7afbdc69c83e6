/*
 * Data-only migration that removes U+200B (zero-width space) from stored rule JSON and device
 * names. Up runs two SQL updates, and Down leaves the data unchanged.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#pragma warning disable CS8981 // The type name contains lowercase ASCII characters only.

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240429140829_IOT-20207")]
#pragma warning disable CA1862
public partial class IOT20207 : Migration
{
    /// <inheritdoc />
#pragma warning disable CC0091
    protected override void Up(MigrationBuilder migrationBuilder)
#pragma warning restore CC0091
    {
        // In a verbatim string, SQL sees the six literal characters backslash, u, 2, 0, 0, B, so
        // this strips that escaped text from RuleJson rather than the character itself; WHERE
        // limits the writes to matching rows.
        string sqlUpdateCommand = @"
UPDATE R SET 
[R].RuleJson = REPLACE([R].RuleJson, '\u200B', '')
FROM [dbo].[Rules] [R]
WHERE [R].RuleJson LIKE '%\u200B%'
";
        migrationBuilder.Sql(sqlUpdateCommand);

        // NCHAR(0x200B) yields the actual character, so this matches raw occurrences in device
        // names.
        sqlUpdateCommand = @"
UPDATE [D] SET 
[D].[Name] = REPLACE([D].[Name], NCHAR(0x200B), '')
FROM [dbo].[Devices] [D]
WHERE [D].[Name] LIKE '%' + NCHAR(0x200B) +'%'
";
        migrationBuilder.Sql(sqlUpdateCommand);
    }

    /// <inheritdoc />
#pragma warning disable CC0091
    protected override void Down(MigrationBuilder migrationBuilder)
#pragma warning restore CC0091
    {
    }
}
