/*
 * Runs the DTD migration steps against one database context: property edits, then action edits
 * through DtdPropertiesMigrator, then action moves and argument removals through
 * DtdActionsMigrator. Each step runs only when its list in DtdMigrationProperties is non-empty.
 * Because results are combined with &&, a failed step skips all later ones. Any exception,
 * including one from creating the context, is logged and returns false.
 */
using Serilog;
using Dratavo.IoT.Common.DtdMigrations;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Database.DtdMigrations
{
    public class DtdMigrator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// timeoutEnabled is passed only to the property step.
        /// </summary>
        public bool MigrateDtd(bool timeoutEnabled)
        {
            bool result = true;

            try
            {
                DbContextFactory factory = new DbContextFactory();
                ApplicationDbContext context = factory.Create();
                if (DtdMigrationProperties.Properties.Count > 0)
                {
                    var propertiesEditor = new DtdPropertiesMigrator();
                    result = result && propertiesEditor.EditProperties(context, DtdMigrationProperties.Properties, timeoutEnabled);
                }

                if (DtdMigrationProperties.Actions.Count > 0)
                {
                    var propertiesEditor = new DtdPropertiesMigrator();
                    result = result && propertiesEditor.EditActions(context, DtdMigrationProperties.Actions);
                }

                if (DtdMigrationProperties.ActionsToModify.Count > 0 || DtdMigrationProperties.Arguments.Count > 0)
                {
                    var actionsEditor = new DtdActionsMigrator();
                    result = result && actionsEditor.EditActions(context, DtdMigrationProperties.ActionsToModify, DtdMigrationProperties.Arguments);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to migrate DTD");
                return false;
            }
            return result;
        }
    }
}
