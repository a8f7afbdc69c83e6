namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT14471DevicesType : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14471DevicesType));
        
        string IMigrationMetadata.Id {
            get { return "202305261643174_IOT-14471-DevicesType"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
