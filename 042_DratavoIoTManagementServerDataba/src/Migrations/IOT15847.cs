/*
 * Data migration that renames stored action identifiers by passing an old-to-new map to a helper,
 * along with a newly created database context. Down is empty, so reverting this migration does not
 * undo the rename.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Collections.Generic;
    using Dratavo.IoT.ManagementServer.Database;
    using Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper;

    public partial class IOT15847 : DbMigration
    {
        /// <summary>
        /// Keys are the existing action identifiers and values are their replacements.
        /// </summary>
        static readonly Dictionary<string, string> MigratedActions = new()
        {
            { "Sato-CLNX-only#change-settings-network_advanced", "Sato-CLNX-Advanced-Network-Settings#change-settings-network_advanced" },
        };
        public override void Up()
        {
            var dbContextFactory = new DbContextFactory();
            var context = dbContextFactory.Create();
            var editor = new DuplicatesPropertiesHelper();
            editor.EditActions(context,MigratedActions);
           
        }

        public override void Down()
        {
          
        }
    }
}
