using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
using System.Data.SqlClient;
using System.Reflection;
using log4net;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <summary>
    /// This migration was generated from Git Hash: Temporary Fix.
    /// </summary> 
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT15379 : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            var tableBuilder = new SqlConnection(Config.ManagementServerConnection);
            tableBuilder.Open();

            var alterDeviceTypeDeactivatedSql = "Alter Table [dbo].[DeviceTypes] Add DeactivatedByUser Bit;";
            ExecuteQuery(alterDeviceTypeDeactivatedSql, tableBuilder);

            var updateQuery = $"UPDATE [dbo].[DeviceTypes] SET [DeactivatedByUser] = Deactivated;";
            ExecuteQuery(updateQuery, tableBuilder);
        }

        public override void Down()
        {
            DropColumn("dbo.DeviceTypes", "DeactivatedByUser");
        }

        private void ExecuteQuery(string query, SqlConnection connection)
        {
            var sqlCommand = new SqlCommand(query, connection);
            try
            {
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to edit Device Properties: {ex}");
            }
        }

        string IMigrationMetadata.Id { get { return "202212072203002_IOT-15379"; } }
        string IMigrationMetadata.Source { get { return null; } }
        string IMigrationMetadata.Target { get { return Resources.GetString("Target"); } }

        private readonly ResourceManager Resources = new ResourceManager(typeof(IOT15379));
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
