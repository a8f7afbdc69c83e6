using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
using System.Reflection;
using log4net;
using Dratavo.IoT.ManagementServer.Database.DuplicatePropertiesHelper;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// This migration was generated from Git Hash: ab98840f2d2493a57858e8c508c28e89ef7569f8.
    /// </summary> 
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT15874 : DbMigration, IMigrationMetadata
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Dictionary<string, string> MigratedDatapoints = new Dictionary<string, string>
        {
            { "Sato-Registry-Info#netLanFqdnEnabled", "Sato-FQDN#enable-lan-fqdn" },
            { "Sato-CLNX-only#netFirewallEnable", "Sato-Firewall-Datapoints#netFirewallEnable" },
            { "Sato-CLNX-only#netWebconfigEnable", "Sato-Firewall-Datapoints#netWebconfigEnable" },
            { "Sato-CLNX-only#netDataportEnable", "Sato-Firewall-Datapoints#netDataportEnable" },
            { "Sato-CLNX-only#netAiotEnable", "Sato-Firewall-Datapoints#netAiotEnable" },
            { "Sato-CLNX-only#netScpEnable", "Sato-Firewall-Datapoints#netScpEnable" },
            { "Sato-CLNX-only#netWebcEnable", "Sato-Firewall-Datapoints#netWebcEnable" },
            { "Sato-CLNX-only#netMailcEnable", "Sato-Firewall-Datapoints#netMailcEnable" },
            { "Sato-CLNX-only#netPingEnable", "Sato-Firewall-Datapoints#netPingEnable" },
            { "Sato-CLNX-only#netSecAllowTcpSrc", "Sato-Firewall-Datapoints#netSecAllowTcpSrc" },
            { "Sato-CLNX-only#netSecAllowTcpDst", "Sato-Firewall-Datapoints#netSecAllowTcpDst" },
            { "Sato-CLNX-only#netSecAllowUdpSrc", "Sato-Firewall-Datapoints#netSecAllowUdpSrc" },
            { "Sato-CLNX-only#netSecAllowUdpDst", "Sato-Firewall-Datapoints#netSecAllowUdpDst" },
            { "Sato-CLNX-only#netSecAllowIcmpType", "Sato-Firewall-Datapoints#netSecAllowIcmpType" },
            { "Sato-CLNX-only#netSecAllowAddTcpSrc", "Sato-Firewall-Datapoints#netSecAllowAddTcpSrc" },
            { "Sato-CLNX-only#netSecAllowAddTcpDst", "Sato-Firewall-Datapoints#netSecAllowAddTcpDst" },
            { "Sato-CLNX-only#netSecAllowAddUdpSrc", "Sato-Firewall-Datapoints#netSecAllowAddUdpSrc" },
            { "Sato-CLNX-only#netSecAllowAddUdpDst", "Sato-Firewall-Datapoints#netSecAllowAddUdpDst" },
            { "Sato-CLNX-only#netSecAllowAddIcmpType", "Sato-Firewall-Datapoints#netSecAllowAddIcmpType" },
        };

        private static readonly Dictionary<string, string> MigratedActions = new Dictionary<string, string>
        {
            { "Sato-CLNX-only#enable-firewall-setting", "Sato-Firewall-Actions#enable-firewall-setting" },
            { "Sato-CLNX-only#change-firewall-settings", "Sato-Firewall-Actions#change-firewall-settings" },
        };

        private static readonly List<ArgumentsToRemove> argumentsToRemove = new List<ArgumentsToRemove>
        {
            new ArgumentsToRemove{
                ActionId = "SatoNetwork2#change-settings-network",
                Args = new List<string> { "Network Active" }
            },
        };

        private static readonly List<ActionsToModify> actionsToModify = new List<ActionsToModify>
        {
            new ActionsToModify{
                ToActionId = "Sato-FQDN#change-lan-fqdn-setting",
                FromActionId = "Sato-Registry-Actions#update-auto-enroll",
                Args = new Dictionary<string, string>
                {
                    {"Update DNS", "Enable LAN FQDN" }
                }
            },
        };

        public override void Up()
        {
            DbContextFactory dbContextFactory = new DbContextFactory();
            ApplicationDbContext context = dbContextFactory.Create();


            var helper = new Dratavo.Connect.ManagementServer.Database.DtdMigrations.DtdActionsMigrator();
            var duplicateHelper = new DuplicatesPropertiesHelper();
            duplicateHelper.EditProperties(context, MigratedDatapoints);
            duplicateHelper.EditActions(context, MigratedActions);

            if (!helper.EditActions(context, actionsToModify, argumentsToRemove))
            {
                Log.Error("Could not migrate properly. Continuing with update");
            }
        }

        public override void Down()
        {

        }

        string IMigrationMetadata.Id { get { return "202302021923529_IOT-15874"; } }
        string IMigrationMetadata.Source { get { return null; } }
        string IMigrationMetadata.Target { get { return Resources.GetString("Target"); } }

        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT15874));
    }
}
