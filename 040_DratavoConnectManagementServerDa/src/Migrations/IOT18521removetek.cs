/*
 * Entity Framework Core migration that deletes the DataEncryptionKeys row named 'MS_TEK' when
 * applied; Down is empty, so rolling back does not restore it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20231030161229_IOT-18521-remove-tek")]
public partial class IOT18521removetek : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The IF EXISTS guard turns the delete into a no-op when no such row exists;
        // suppressTransaction false keeps it inside the migration's transaction.
        migrationBuilder.Sql(
            @"
                IF EXISTS (SELECT * FROM DataEncryptionKeys WHERE [Name] = 'MS_TEK') BEGIN
	                DELETE FROM DataEncryptionKeys WHERE [Name] = 'MS_TEK';
                END", suppressTransaction: false);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
