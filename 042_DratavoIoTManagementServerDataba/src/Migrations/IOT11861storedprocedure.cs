namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT11861storedprocedure : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(IOT11861storedprocedure));
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "202109131034010_IOT-11861-stored-procedure"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            Sql("IF TYPE_ID(N'dbo.IdList') IS NULL CREATE TYPE dbo.IdList AS TABLE (Id Int)");
            Sql(@"
            CREATE PROCEDURE [dbo].[DeviceGroupsGetChildrenIds]
                @GroupIds dbo.IdList ReadOnly
            AS
            BEGIN
            SET NOCOUNT ON;

            DECLARE @inputCount Int;
			SET @inputCount = (SELECT COUNT(*) FROM @GroupIds);
			DECLARE @existCount Int;
			SET @existCount = (SELECT COUNT(Id) FROM dbo.DeviceGroups WHERE Id IN (SELECT * FROM @GroupIds));
			-- Returns empty list if one of the id is invalid
			IF @inputCount <> @existCount
			BEGIN
				SELECT TOP 0 NULL;
				RETURN;
			END;

            -- Recursive CTE
            WITH cte_groups AS (
                SELECT dg0.Id
                FROM dbo.DeviceGroups dg0
                WHERE dg0.Id IN (SELECT * FROM @GroupIds)
                UNION ALL
                SELECT dg1.Id
                FROM dbo.DeviceGroups dg1
                INNER JOIN cte_groups cte
                ON cte.Id = dg1.ParentId
                )
            SELECT * FROM cte_groups;
            END");
        }
        
        public override void Down()
        {
            Sql("DROP PROCEDURE dbo.DeviceGroupsGetChildrenIds");
            Sql("IF TYPE_ID(N'dbo.IdList') IS NOT NULL DROP TYPE dbo.IdList");
        }
    }
}
