namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT12254addcertfilename : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(IOT12254addcertfilename));
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202111011942209_IOT-12254-add-cert-filename"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return ((global::System.Resources.ResourceManager)Resources).GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.IdentitySettings", "IDPSigningCertificateFilename", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.IdentitySettings", "IDPSigningCertificateFilename");
        }
    }
}
