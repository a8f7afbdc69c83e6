namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
  using System;
  using System.CodeDom.Compiler;
  using System.Data.Entity.Migrations;
  using System.Data.Entity.Migrations.Infrastructure;
  using System.Resources;
  
  [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
  public sealed class IOT7086 : DbMigration, IMigrationMetadata
  {
    private readonly ResourceManager Resources = new ResourceManager(typeof(IOT7086));

    string IMigrationMetadata.Id
    {
      get { return "202004071917529_IOT-7086"; }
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
        AddColumn("dbo.ConnectCertificates", "RootCertificateThumbprint", c => c.String());
        Sql("UPDATE dbo.ConnectCertificates SET RootCertificateThumbprint = Thumbprint");
    }
    
    public override void Down()
    {
      DropColumn("dbo.ConnectCertificates", "RootCertificateThumbprint");
    }
  }
}
