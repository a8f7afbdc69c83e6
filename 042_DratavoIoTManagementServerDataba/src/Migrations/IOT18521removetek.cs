/*
 * An EF Core migration whose upgrade deletes any DataEncryptionKeys row named MS_TEK, while its
 * downgrade does nothing.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;



#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20231030161229_IOT-18521-remove-tek")]
public partial class IOT18521removetek : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // With suppressTransaction false, the delete runs inside the migration's transaction; if
        // no such row exists, it changes nothing.
        migrationBuilder.Sql(@"
                IF EXISTS (SELECT * FROM DataEncryptionKeys WHERE [Name] = 'MS_TEK') BEGIN
	                DELETE FROM DataEncryptionKeys WHERE [Name] = 'MS_TEK';
                END", suppressTransaction: false);
    }

    /// <summary>
    /// This method is empty, so rolling back does not restore the deleted rows.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {

    }
}
