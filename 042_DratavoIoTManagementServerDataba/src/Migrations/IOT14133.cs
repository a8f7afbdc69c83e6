namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT14133 : DbMigration, IMigrationMetadata
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT14133));
        
        string IMigrationMetadata.Id
        {
            get { return "202207221811545_IOT-14133"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private static readonly Dictionary<string, string> DuplicatesNames = new Dictionary<string, string>()
        {
            {"Toshiba-PrinterControl-BV400#change-print-control-settings-extended", "Toshiba-PrinterControl-BV400-Extended#change-print-control-settings-extended"},
            {"Temperature-Extended#Temperature", "TemperatureEvent#Temperature"}
        };

        public override void Up()
        {
            foreach (var duplicatesName in DuplicatesNames)
            {
                try
                {
                    UpdateRules(duplicatesName.Key, duplicatesName.Value);
                    UpdateCanvases(duplicatesName.Key, duplicatesName.Value);
                }
                catch (Exception e)
                {
                    Log.Debug($"Failed to edit property: {duplicatesName.Key}: {duplicatesName.Value}. Failed with exception {e}");
                }
            }
        }

        private void UpdateRules(string old, string newString)
        {
            Sql($"Update [dbo].[Rules] set [RuleText] = REPLACE([RuleText], '{old?.Replace("'", "''")}', '{newString?.Replace("'", "''")}')");
            Sql($"Update [dbo].[Rules] set [RuleJson] = REPLACE([RuleJson], '{old?.Replace("'", "''")}', '{newString?.Replace("'", "''")}')");
        }

        private void UpdateCanvases(string old, string newName)
        {
            Sql($"Update [dbo].[Canvas] set [JsonBlob] = REPLACE([JsonBlob], '{old?.Replace("'", "''")}', '{newName?.Replace("'", "''")}')");
        }
    }
}
