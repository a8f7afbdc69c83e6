/*
 * Migration that strips "$id" metadata entries from every stored rule JSON, then deletes three
 * named protocol definitions with their adapter links. Up queues both steps as raw SQL, cleanup
 * first, each followed by a log line.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20240214000000_IOT-24037-hotfix")]
public partial class IOT24037Hotfix : Migration
{
    /// <summary>
    /// Captures Serilog's global logger at type initialisation and is shared by both steps.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.Logger;

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        FixRuleJsons(migrationBuilder);
        RemoveUnreleasedProtocols(migrationBuilder);
    }

    private void FixRuleJsons(MigrationBuilder migrationBuilder)
    {
        #region Stored Procedure

        // A temp procedure finds each "$id":" entry, locates its closing quote and also removes a
        // following comma; e.g. {"$id":"1","a":2} becomes {"a":2}. Searching resumes at the same
        // index because the text shrank. A cursor writes each cleaned RuleJson back in place.
        migrationBuilder.Sql(@"IF OBJECT_ID('tempdb..#removeJsonMetadata') IS NOT NULL
	DROP PROCEDURE #removeJsonMetadata
GO

CREATE PROCEDURE #removeJsonMetadata
@JsonText nvarchar(max),
@Result nvarchar(max) OUTPUT
as 
	declare @idBegin int = 0;
	declare @idEnd int = 0;
	select @idBegin = CHARINDEX('""$id"":""', @JsonText, @idBegin)
	WHILE @idBegin > 0
	BEGIN
		select @idEnd = @idBegin +  LEN('""$id"":""')
		select @idEnd = CHARINDEX('""', @JsonText, @idEnd)
		select @idEnd = case when SUBSTRING(@JsonText, @idEnd + 1, 1) = ',' then @idEnd + 2 else @idEnd + 1 end
		select @JsonText = REPLACE(@JsonText, SUBSTRING(@JsonText, @idBegin, @idEnd - @idBegin), '');
		select @idBegin = CHARINDEX('""$id"":""', @JsonText, @idBegin)
	END
	select @Result = @JsonText
RETURN
GO


declare @JsonText nvarchar(max)

DECLARE employee_cursor CURSOR FOR
  SELECT RuleJson
  FROM   [dbo].[Rules]

OPEN employee_cursor;
FETCH NEXT FROM employee_cursor INTO @JsonText
WHILE @@FETCH_STATUS = 0
  BEGIN  
	  exec #removeJsonMetadata @JsonText, @JsonText output
      UPDATE [dbo].[Rules]
      SET    RuleJson = @JsonText
      WHERE  CURRENT OF employee_cursor;

      FETCH NEXT FROM employee_cursor INTO @JsonText
  END;
CLOSE employee_cursor;
DEALLOCATE employee_cursor; ");

        #endregion

        // Sql only queues the operation, so this logs before the script actually runs.
        Log.Information("Applied fix for rule json");
    }

    private void RemoveUnreleasedProtocols(MigrationBuilder migrationBuilder)
    {
        // Link rows go first, selected through the same three names, so no link points at a
        // deleted definition.
        migrationBuilder.Sql(@"DELETE FROM ProtocolToProtocolAdapters WHERE ProtocolId IN (SELECT Id FROM ProtocolDefinitions WHERE Name IN ('DRATAVO-JMRI-Websocket','Wink-Rest-Devices','Sato-Rest-Printer-Unsecure'))
DELETE FROM ProtocolDefinitions WHERE Name IN ('DRATAVO-JMRI-Websocket','Wink-Rest-Devices','Sato-Rest-Printer-Unsecure')", suppressTransaction: false);

        Log.Information("Applied fix for removing unreleased protocol");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }
}
