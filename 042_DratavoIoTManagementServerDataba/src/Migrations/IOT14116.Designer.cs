namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    using log4net;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT14116 : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14116));
        
        string IMigrationMetadata.Id {
            get { return "202211210401200_IOT-14116"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
