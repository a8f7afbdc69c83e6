namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT14099 : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14099));
        
        string IMigrationMetadata.Id {
            get { return "202211251648195_IOT-14099"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
