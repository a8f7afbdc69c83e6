/*
 * Installs the stored procedure RebuildIndex, which defragments indexes in the current database
 * and returns a log of the statements it ran. Downgrading leaves the procedure in place.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class IOT8252 : DbMigration
    {
        public override void Up()
        {
            // The procedure picks index partitions (heaps excluded) with more than 10%
            // fragmentation and more than 25 pages, skipping tables whose names start with
            // DeviceStat. It reorganizes those below 30% and rebuilds those at 30% or more, and
            // adds PARTITION=n only when the index has more than one partition. Example: 18% on a
            // single-partition index gives ALTER INDEX ... REORGANIZE, while 45% on partition 2 of
            // a four-partition index gives ... REBUILD PARTITION=2. Each executed command is
            // collected in a table variable and returned as one result set.
            string createSp = @"
/****** Object:  StoredProcedure [dbo].[RebuildIndex]    Script Date: 7/17/2020 5:35:58 PM ******/
CREATE procedure [dbo].[RebuildIndex]
/* exec RebuildIndex  */
AS
begin
	SET NOCOUNT ON;
	DECLARE @objectid int;
	DECLARE @indexid int;
	DECLARE @partitioncount bigint;
	DECLARE @schemaname nvarchar(130);
	DECLARE @objectname nvarchar(130);
	DECLARE @indexname nvarchar(130);
	DECLARE @partitionnum bigint;
	DECLARE @partitions bigint;
	DECLARE @frag float;
	DECLARE @command nvarchar(4000);
	DECLARE @dbid smallint;
	SET @dbid = DB_ID();

	SELECT
		[object_id] AS objectid,
		index_id AS indexid,
		partition_number AS partitionnum,
		avg_fragmentation_in_percent AS frag, page_count
	INTO #work_to_do
	FROM sys.dm_db_index_physical_stats (@dbid, NULL, NULL , NULL, N'LIMITED')
	WHERE avg_fragmentation_in_percent > 10.0
		AND index_id > 0 -- Ignore heaps
		AND page_count > 25 -- Ignore small tables
		AND object_name(object_Id) not like 'DeviceStat%';

	DECLARE partitions CURSOR FOR 
	SELECT objectid,indexid, partitionnum,frag FROM #work_to_do;
	OPEN partitions;

	Declare @outputlogs table (info nvarchar(1000))	-- pass info back to app
	
	WHILE (1=1)	BEGIN
		FETCH NEXT FROM partitions
		INTO @objectid, @indexid, @partitionnum, @frag;

		IF @@FETCH_STATUS < 0 BREAK;
	
		SELECT @objectname = QUOTENAME(o.name), @schemaname = QUOTENAME(s.name)
		FROM sys.objects AS o
		JOIN sys.schemas as s ON s.schema_id = o.schema_id
		WHERE o.object_id = @objectid;

		SELECT @indexname = QUOTENAME(name)
		FROM sys.indexes
		WHERE object_id = @objectid AND index_id = @indexid;

		SELECT @partitioncount = count (*)
		FROM sys.partitions
		WHERE object_id = @objectid AND index_id = @indexid;
	
		IF @frag < 30.0
			SET @command = N'ALTER INDEX ' + @indexname + N' ON ' + @schemaname + N'.' + @objectname + N' REORGANIZE';
		IF @frag >= 30.0
			SET @command = N'ALTER INDEX ' + @indexname + N' ON ' + @schemaname + N'.' + @objectname + N' REBUILD';
		IF @partitioncount > 1
			SET @command = @command + N' PARTITION=' + CAST(@partitionnum AS nvarchar(10));
		EXEC (@command);
		insert into @outputlogs values (N'Executed: ' + @command);
	END
	CLOSE partitions;
	DEALLOCATE partitions;

	DROP TABLE #work_to_do;

	select * from @outputlogs
END

";
            // This only creates the procedure and does not run it. CREATE fails if RebuildIndex
            // already exists.
            Sql(createSp);
        }
        
        public override void Down()
        {
        }
    }
}
