/*
 * Passes one ActionsToModify entry, mapping the change-wireless-settings action id to
 * change-wifi-settings with its Wireless LAN Username argument, to DtdActionsMigrator.EditActions.
 * Up builds its own context through DbContextFactory and removes no arguments. A false result is
 * only logged, so the migration still completes.
 */
using log4net;
using Dratavo.Connect.ManagementServer.Database.DtdMigrations;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Reflection;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    public sealed partial class IOT15066 : DbMigration
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Args maps the argument name to the same name, so the argument keeps its key across the
        /// change.
        /// </summary>
        private ActionsToModify actionsToModify = new ActionsToModify()
        {
            ToActionId = "Zebra-Wifi#change-wifi-settings",
            FromActionId = "Zebra-Wifi#change-wireless-settings",
            Args = new Dictionary<string, string>()
            {
                {"Wireless LAN Username", "Wireless LAN Username"}
            }
        };
        public override void Up()
        {
            var factory = new DbContextFactory();
            var context = factory.Create();

            var actionModificationHelper = new DtdActionsMigrator();
            var actions = new List<ActionsToModify>
            {
                actionsToModify
            };
            // An empty list rather than null, so no arguments are marked for removal.
            var argumentsToRemove = Enumerable.Empty<ArgumentsToRemove>().ToList();
            if (!actionModificationHelper.EditActions(context, actions, argumentsToRemove))
            {
                // Logged as an error but not thrown, so the migration is still recorded as
                // applied.
                Log.Error("Could not migrate properly. Continuing with update");
            }
        }

        public override void Down()
        {
        }
    }
}
