namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
  using System.CodeDom.Compiler;
  using System.Data.Entity.Migrations;
  using System.Data.Entity.Migrations.Infrastructure;
  using System.Resources;
  
  [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
  public sealed class IOT7075c : DbMigration, IMigrationMetadata
  {
    private readonly ResourceManager Resources = new ResourceManager(typeof(IOT7075c));

    string IMigrationMetadata.Id
    {
      get { return "202003261306370_IOT-7075c"; }
    }

    string IMigrationMetadata.Source
    {
      get { return null; }
    }

    string IMigrationMetadata.Target
    {
      get { return Resources.GetString("Target"); }
    }

    public override void Up()
    {
      DropColumn("dbo.Devices", "StateBytes");
    }
    
    public override void Down()
    {
    }
  }
}
