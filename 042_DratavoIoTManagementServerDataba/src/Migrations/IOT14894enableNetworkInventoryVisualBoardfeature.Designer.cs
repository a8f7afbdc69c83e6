namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class IOT14894enableNetworkInventoryVisualBoardfeature : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14894enableNetworkInventoryVisualBoardfeature));
        
        string IMigrationMetadata.Id
        {
            get { return "202210071708206_IOT-14894-enable-NetworkInventory-VisualBoard-feature"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
