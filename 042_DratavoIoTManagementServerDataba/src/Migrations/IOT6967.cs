namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
  using System;
  using System.CodeDom.Compiler;
  using System.Data.Entity.Migrations;
  using System.Data.Entity.Migrations.Infrastructure;
  using System.Resources;
  
  [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
  public sealed class IOT6967 : DbMigration, IMigrationMetadata
  {
    private readonly ResourceManager Resources = new ResourceManager(typeof(IOT6967));

    string IMigrationMetadata.Id
    {
      get { return "202003210520371_IOT-6967"; }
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
        AddColumn("dbo.ConnectCertificates", "UploadedTimeStamp", c => c.DateTimeOffset(nullable: false, precision: 7));
        AddColumn("dbo.ConnectCertificates", "Thumbprint", c => c.String());
        AddColumn("dbo.ConnectCertificates", "IsActive", c => c.Boolean(nullable: false));
        AddColumn("dbo.ConnectCertificates", "ExpiryDate", c => c.DateTimeOffset(nullable: false, precision: 7));
        AddColumn("dbo.ConnectCertificates", "Label", c => c.String());
        AddColumn("dbo.ConnectCertificates", "Protocol", c => c.String());
        AddColumn("dbo.ConnectCertificates", "Component", c => c.String());
        AddColumn("dbo.ConnectCertificates", "IsDeployed", c => c.Boolean(nullable: false));
    }
    
    public override void Down()
    {
      DropColumn("dbo.ConnectCertificates", "IsDeployed");
      DropColumn("dbo.ConnectCertificates", "Component");
      DropColumn("dbo.ConnectCertificates", "Protocol");
      DropColumn("dbo.ConnectCertificates", "Label");
      DropColumn("dbo.ConnectCertificates", "Thumbprint");
      DropColumn("dbo.ConnectCertificates", "ExpiryDate");
      DropColumn("dbo.ConnectCertificates", "IsActive");
      DropColumn("dbo.ConnectCertificates", "UploadedTimeStamp");
    }
  }
}
