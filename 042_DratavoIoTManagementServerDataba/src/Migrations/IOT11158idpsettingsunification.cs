namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IOT11158idpsettingsunification : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(IOT11158idpsettingsunification));
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202110200306429_IOT-11158-idp-settings-unification"; }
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
            AddColumn("dbo.IdentitySettings", "EntityId", c => c.String());
            AddColumn("dbo.IdentitySettings", "SSOLoginUrl", c => c.String());
            AddColumn("dbo.IdentitySettings", "SSOLogoutUrl", c => c.String());
            AddColumn("dbo.IdentitySettings", "IDPSigningCertificateBase64", c => c.String());

            Sql(@"
                update IdentitySettings set
                IdentitySettings.EntityId = ISM.EntityId,
                IdentitySettings.SSOLoginUrl = ISM.SSOLoginUrl,
                IdentitySettings.SSOLogoutUrl = ISM.SSOLogoutUrl,
                IdentitySettings.IDPSigningCertificateBase64 = ISM.IDPSigningCertificateBase64
                from IdentityServerMetadatas ISM");

            DropTable("dbo.IdentityServerMetadatas");
        }
        
        public override void Down()
        {
            CreateTable(
                "dbo.IdentityServerMetadatas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        EntityId = c.String(),
                        SSOLoginUrl = c.String(),
                        SSOLogoutUrl = c.String(),
                        IDPSigningCertificateBase64 = c.String(),
                        Source = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            DropColumn("dbo.IdentitySettings", "IDPSigningCertificateBase64");
            DropColumn("dbo.IdentitySettings", "SSOLogoutUrl");
            DropColumn("dbo.IdentitySettings", "SSOLoginUrl");
            DropColumn("dbo.IdentitySettings", "EntityId");
        }
    }
}
