using Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// This migration was generated from Git Hash: 0c77c6f192b49c5d4f35ff08569e49350e6b13b5.
    /// </summary> 
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT15489 : DbMigration, IMigrationMetadata
    {
        private static readonly Dictionary<string, string> MigratedActions = new Dictionary<string, string>
        {
            { "Sato-Registry-Info#update-auto-enroll", "Sato-Registry-Actions#update-auto-enroll" },
        };

        public override void Up()
        {
            DbContextFactory dbContextFactory = new DbContextFactory();
            ApplicationDbContext context = dbContextFactory.Create();
            var helper = new DuplicatesPropertiesHelper();
            helper.EditActions(context, MigratedActions);
        }
        
        public override void Down()
        {
        }
        string IMigrationMetadata.Id { get { return "202212150217418_IOT-15489"; } }
        string IMigrationMetadata.Source { get { return null; } }
        string IMigrationMetadata.Target { get { return Resources.GetString("Target"); } }

        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT15489));
    }
}
