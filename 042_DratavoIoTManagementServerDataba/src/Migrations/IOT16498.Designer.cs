namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT16498 : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT16498));
        
        string IMigrationMetadata.Id {
            get { return "202304251831477_IOT-16498"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
