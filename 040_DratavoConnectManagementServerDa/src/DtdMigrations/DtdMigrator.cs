/*
 * Runs the DTD data migrations on one new database context, picking each step by whether its
 * static DtdMigrationProperties list is non-empty.
 */
using Serilog;
using Dratavo.Connect.Common.DtdMigrations;
using System;
using System.Reflection;
namespace Dratavo.Connect.ManagementServer.Database.DtdMigrations
{
    public class DtdMigrator
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType!);
        /// <summary>
        /// Steps run in a fixed order: properties, then actions through DtdPropertiesMigrator, then
        /// modified actions and argument removals through DtdActionsMigrator. Because results are
        /// combined with &amp;&amp;, a failed step skips every later one. Only the properties step
        /// gets enableTimeout.
        /// </summary>
        public bool MigrateDtd(bool enableTimeout)
        {
            var success = true;
            try
            {
                var contextFactory = new DbContextFactory();
                var context = contextFactory.Create();
                if (DtdMigrationProperties.Properties.Count > 0)
                {
                    var propertiesMigration = new DtdPropertiesMigrator();
                    success = success && propertiesMigration.EditProperties(context, DtdMigrationProperties.Properties, enableTimeout);
                }
                if (DtdMigrationProperties.Actions.Count > 0)
                {
                    var actionsMigration = new DtdPropertiesMigrator();
                    success = success && actionsMigration.EditActions(context, DtdMigrationProperties.Actions);
                }
                if (DtdMigrationProperties.ActionsToModify.Count > 0 || DtdMigrationProperties.Arguments.Count > 0)
                {
                    var actionsMigration = new DtdActionsMigrator();
                    success = success && actionsMigration.EditActions(context, DtdMigrationProperties.ActionsToModify, DtdMigrationProperties.Arguments);
                }
            }
            catch (Exception e)
            {
                // Exceptions from context creation or from any step end the run with false.
                Log.Error(e, "Failed to migrate DTD");
                return false;
            }
            return success;
        }
    }
}
