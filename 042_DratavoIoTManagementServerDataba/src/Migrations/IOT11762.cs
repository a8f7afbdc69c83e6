namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.SqlClient;
    using log4net;

    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]

    public sealed class IOT11762 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(IOT11762));

        private static readonly ILog Log = LogManager.GetLogger("RulesDeviceFlagMigration");

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id => "202108201319076_IOT-11762";

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source => null;

        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            Log.Debug("migrating rulejson from Connect#DeviceFlag to synthetic#device_status");
            var conn = new SqlConnection(Config.ManagementServerConnection);
            conn.Open();
            using (var cmd = new SqlCommand("update rules set RuleJson = replace(rulejson, '\"Connect#DeviceFlag\"', '\"synthetic#device_status\"')  " +
                                "from rules" +
                                " where RuleJson like '%\"Connect#DeviceFlag\"%'"))
            {
                cmd.Connection = conn;
                var rowsaffected = cmd.ExecuteNonQuery();
                Log.Debug($"{rowsaffected} rules affected");
            }
            conn.Close();
        }

        public override void Down()
        {
        }
    }
}
