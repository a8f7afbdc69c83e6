namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class IDPSourceMigration : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(IDPSourceMigration));
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "202110261613319_IDPSource"; }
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
            Sql("UPDATE dbo.SecurityUsers SET Source = 'DRATAVO_Identity' WHERE Source = 'identity'");
            Sql("UPDATE dbo.SecurityUsers SET Source = 'Local' WHERE Source = 'local'");
            Sql("UPDATE dbo.SecurityUsers SET Source = 'Saml' WHERE Source = 'saml'");
            Sql("UPDATE dbo.SecurityGroups SET Source = 'DRATAVO_Identity' WHERE Source = 'identity'");
            Sql("UPDATE dbo.SecurityGroups SET Source = 'Local' WHERE Source = 'local'");
            Sql("UPDATE dbo.SecurityGroups SET Source = 'Saml' WHERE Source = 'saml'");
            Sql("update IdentitySettings set type = 'DRATAVO_Identity' where type = 'identity'");
        }
        
        public override void Down()
        {
            Sql("UPDATE dbo.SecurityUsers SET Source = 'identity' WHERE Source = 'DRATAVO_Identity'");
            Sql("UPDATE dbo.SecurityUsers SET Source = 'local' WHERE Source = 'Local'");
            Sql("UPDATE dbo.SecurityUsers SET Source = 'saml' WHERE Source = 'Saml'");
            Sql("UPDATE dbo.SecurityGroups SET Source = 'identity' WHERE Source = 'DRATAVO_Identity'");
            Sql("UPDATE dbo.SecurityGroups SET Source = 'local' WHERE Source = 'Local'");
            Sql("UPDATE dbo.SecurityGroups SET Source = 'saml' WHERE Source = 'Saml'");
        }
    }
}
