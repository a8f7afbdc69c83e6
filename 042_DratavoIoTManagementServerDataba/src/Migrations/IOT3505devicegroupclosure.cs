namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT3505devicegroupclosure : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT3505devicegroupclosure));
        
        string IMigrationMetadata.Id
        {
            get { return "202207141612558_IOT-3505-device-group-closure"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        readonly string TriggerSqlText = @"
CREATE TRIGGER dbo.TR_DeviceGroups_IDU_EnsureClosure
   ON  [dbo].[DeviceGroups]
   AFTER INSERT,DELETE,UPDATE
AS 
BEGIN
	SET NOCOUNT ON;

    IF
    (
        NOT EXISTS( SELECT Id, ParentId FROM inserted EXCEPT SELECT Id, ParentId FROM deleted)
        AND
        NOT EXISTS( SELECT Id, ParentId FROM deleted EXCEPT SELECT Id, ParentId FROM inserted)
    )
        RETURN;

    " + MergeSqlText + @"
END";
        const string MergeSqlText = @"
    ;WITH CTE_Recursive AS (
           SELECT 
                Id,
                ParentId,
                1 as Depth
           FROM dbo.DeviceGroups
    UNION ALL
        SELECT 
            [PREVIOUS].Id,
            [CURRENT].ParentId,
            [PREVIOUS].Depth + 1 as Depth
        FROM dbo.DeviceGroups
            [CURRENT]
        INNER JOIN CTE_Recursive
            [PREVIOUS] ON
            [PREVIOUS].ParentId = [CURRENT].Id
    )
    ,CTE_GroupRelation AS
    (
            SELECT 
                Id, 
                ParentId,
                Depth
            FROM CTE_Recursive
        UNION ALL
            SELECT 
                Id, Id as ParentId, 0 as Depth
            FROM dbo.DeviceGroups
    ) 
    MERGE INTO [dbo].[DeviceGroupClosure] [TARGET]
    USING
    (
        SELECT Id, ISNULL(ParentId,0) ParentId, Depth FROM CTE_GroupRelation
    ) AS [SOURCE] ON [TARGET].Id = [SOURCE].Id AND [TARGET].ParentId = [SOURCE].ParentId
    WHEN MATCHED AND [TARGET].Depth != [SOURCE].Depth THEN UPDATE SET [TARGET].Depth = [SOURCE].Depth
    WHEN NOT MATCHED THEN INSERT (Id, ParentId, Depth) VALUES (Id, ParentId, Depth)
    WHEN NOT MATCHED BY SOURCE THEN DELETE;";
        
        public override void Up()
        {
            CreateTable(
                "dbo.DeviceGroupClosure",
                c => new
                    {
                        Id = c.Int(nullable: false),
                        ParentId = c.Int(nullable: false),
                        Depth = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Id, t.ParentId })
                .Index(t => t.ParentId);
            
            Sql(TriggerSqlText);
            Sql(MergeSqlText);
        }
        
        public override void Down()
        {
            Sql(@"DROP TRIGGER dbo.TR_DeviceGroups_IDU_EnsureClosure");
            DropIndex("dbo.DeviceGroupClosure", new[] { "ParentId" });
            DropTable("dbo.DeviceGroupClosure");
        }
    }
}
