/*
 * Migration that queues two SQL batches: the first rewrites every row's RuleJson in Rules to strip
 * its "$id" entries, and the second deletes three named protocol definitions along with their
 * adapter links. Down is empty, so rolling back restores neither.
 */
using System.Security.Principal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Serilog;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// Database migration that cleans rule JSON metadata and removes unreleased protocols.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240214000000_IOT-24037-hotfix")]
    public partial class IOT24037Hotfix : Migration
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(IOT24037Hotfix));

        /// <inheritdoc/>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            FixRuleJsons(migrationBuilder);
            RemoveUnreleasedProtocols(migrationBuilder);
        }

        private void FixRuleJsons(MigrationBuilder migrationBuilder)
        {
            // The temporary procedure finds each "$id":" marker and the closing quote of its
            // value, and also takes a trailing comma if one follows. REPLACE then removes every
            // copy of that text, and the search runs again from the same position. For example,
            // {"$id":"1","a":2} becomes {"a":2}. The cursor passes each row through the procedure
            // and writes the result back with WHERE CURRENT OF.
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
DEALLOCATE employee_cursor; ", suppressTransaction: false);
            // MigrationBuilder.Sql only records the operation, so this message is logged while the
            // migration is being built, not after the SQL has run.
            Log.Information("Applied fix for rule json");
        }


        private void RemoveUnreleasedProtocols(MigrationBuilder migrationBuilder)
        {
            // Link rows are deleted first so that none is left pointing at a definition that the
            // second statement removes.
            migrationBuilder.Sql(@"DELETE FROM ProtocolToProtocolAdapters WHERE ProtocolId IN (SELECT Id FROM ProtocolDefinitions WHERE Name IN ('DRATAVO-JMRI-Websocket','Wink-Rest-Devices','Sato-Rest-Printer-Unsecure'))
DELETE FROM ProtocolDefinitions WHERE Name IN ('DRATAVO-JMRI-Websocket','Wink-Rest-Devices','Sato-Rest-Printer-Unsecure')", suppressTransaction: false);
            Log.Information("Applied fix for removing unreleased protocol");
        }

        /// <inheritdoc/>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
