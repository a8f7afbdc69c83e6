/*
 * Migration that installs a SQL Server scalar function turning a dotted IPv4 string into a bigint,
 * so addresses compare numerically by octet rather than as text; Down removes it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260622012534_IOT-15318-ipaddr-sorting-fix")]
    public partial class IOT15318ipaddrsortingfix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            string statement = @"CREATE OR ALTER FUNCTION dbo.IpAddressToInt (@ip nvarchar(50))
RETURNS bigint
WITH SCHEMABINDING
AS
BEGIN
    -- IPv4 only. Returns NULL for NULL/empty, non-IPv4 (e.g. IPv6), or malformed input.
    IF @ip IS NULL OR @ip LIKE '%[^0-9.]%' OR @ip NOT LIKE '%.%.%.%'
        RETURN NULL;

    DECLARE @a bigint = TRY_CONVERT(bigint, PARSENAME(@ip, 4));
    DECLARE @b bigint = TRY_CONVERT(bigint, PARSENAME(@ip, 3));
    DECLARE @c bigint = TRY_CONVERT(bigint, PARSENAME(@ip, 2));
    DECLARE @d bigint = TRY_CONVERT(bigint, PARSENAME(@ip, 1));

    IF @a BETWEEN 0 AND 255 AND @b BETWEEN 0 AND 255
       AND @c BETWEEN 0 AND 255 AND @d BETWEEN 0 AND 255
        RETURN (@a * 16777216) + (@b * 65536) + (@c * 256) + @d;
    
    RETURN NULL;
END";
            migrationBuilder.Sql(statement);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // IF EXISTS keeps rollback from failing when the function is already gone.
            migrationBuilder.Sql("DROP FUNCTION IF EXISTS dbo.IpAddressToInt;");
        }
    }
}
